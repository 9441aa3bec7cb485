// The UI scene's radial menus and the GM's tools bar. MapMenuManager (the creature, prop, dice, hide volume and GM block
// menus open in it) on the UI canvas: where its menus go, where the free ones wait, the pool of the custom items'
// instances, and its menu prefab (MapMenu: the parent its items are laid out in, the item, stat item and custom item
// prefabs, and their pools, the manager's). The GM tools bar (UI_GMOverlayTools), shown to the GM while the GM overlay is on: its
// switch group of the seven tool buttons (default, edit and create hide volumes, atmosphere, marker and cinematic
// blocks, prop to creature) calling HandleClick with the button's index, the hide volume and GM block button rows, and
// the close button. Items come in from a quarter of the way out, easing in and out over their curve.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneBuild;

namespace Start
{
    public static partial class UiScene
    {
        static void Menus(Transform parent)
        {
            MapMenus(parent);
            GmTools(parent);
        }

        static void MapMenus(Transform parent)
        {
            var manager = Add<MapMenuManager>("MapMenu", parent);
            Transform m = manager.transform;
            Set(manager, "menuParent", UiObject("Menus", m).transform);
            Set(manager, "poolParent", Pool("Pool", m));
            Set(manager, "customItemPool", Pool("CustomItemPool", m));

            var menu = UiObject("MapMenuPrefab", s_Prefabs, typeof(MapMenu)).GetComponent<MapMenu>();
            Transform items = UiObject("Items", menu.transform).transform;
            Set(menu, "_mapTransformParent", items);
            Set(menu, "_prefab", MenuItem<MapMenuItem>("MapMenuItem"));
            // The stat item's current and max inputs and its colour (one a stat; HP, stat -1, has none).
            var stat = MenuItem<MapMenuStatItem>("MapMenuStatItem");
            // Each input's field hands its text to the input when editing ends, and the input its value to the stat's setter.
            foreach ((string field, UnityEngine.Events.UnityAction<float> setter) in new (string, UnityEngine.Events.UnityAction<float>)[] { ("current", stat.UpdateCurrent), ("maxNumber", stat.UpdateMax) })
            {
                var number = Field<UINumberInput>(stat, field);
                On<string>(Field<TMP_InputField>(number, "input"), "onEndEdit", number.OnEndEdit);
                On<float>(number, "OnSetFinalValue", setter);
            }
            Set(stat, "_statColors", new Color[0]);
            Set(menu, "_statPrefab", stat);
            // The menus' items wait in the manager's pools, out of the menus (a menu is filled while it is hidden).
            Set(menu, "_itemPool", Pool("ItemPool", m));
            Set(menu, "_statPool", Pool("StatPool", m));
            Factory(menu, "_customFactory", MenuItem<MapMenuItemCustom>("MapMenuItemCustom"), items, Pool("CustomPool", m));
            Set(manager, "_prefab", menu);
        }

        /// <summary>A menu item prefab: its icon, name, the text in its circle, the highlight and range circles (a stat
        /// item also its inputs and colour).</summary>
        static T MenuItem<T>(string name) where T : MapMenuItem
        {
            var item = Prefab<T>(name, 1);
            Set(item, "_appearCurve", new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f)));
            return item;
        }

        /// <summary>
        /// The GM tools bar: a display item of the GM overlay (the GM's, in every mode, building or not) whose tweener
        /// caller turns the bar's tools on as it shows and off as it hides.
        /// </summary>
        static void GmTools(Transform parent)
        {
            GameObject go = DisplayItem("GMOverlayTools", parent,
                "_gm", "_explorer", "_turnbased", "_cutscene", "_buildingMode", "_notBuildingMode", "_unexpanded", "_expanded", "_gmOverlay");
            var item = go.GetComponent<GUIDisplayItem>();
            Set(item, "_outsideGMOverlay", false);
            Set(item, "_tweener", go.GetComponent<RectTransformTweener>());
            var tools = go.AddComponent<UI_GMOverlayTools>();
            On<bool>(go.GetComponent<RectTransformTweenerCaller>(), "OnShowChange", shown => tools.enabled = shown);

            var group = Add<UI_SwitchButtonGroup>("Tools", go.transform);
            var buttons = Field<System.Collections.Generic.List<Button>>(group, "_buttons");
            foreach (string tool in new[] { "Default", "EditHideVolumes", "CreateHideVolume", "AtmosphereBlock", "MarkerBlock", "CinematicBlock", "PropToCreature" })
            {
                var button = Add<Button>(tool, group.transform);
                button.image = button.gameObject.AddComponent<Image>();
                buttons.Add(button);
            }
            On<int>(group, "onSwitchIndex", tools.HandleClick);
            Set(tools, "_group", group);
            Set(tools, "_HideVolumeButtons", UiObject("HideVolumeButtons", go.transform));
            Set(tools, "_GMBlockButtons", UiObject("GMBlockButtons", go.transform));
            Add<Button>("Close", go.transform).onClick.AddListener(tools.CloseGMOverlay);
        }
    }
}
