// The creature menu's emotes and colours. The emote timelines, each a prefab of its own (ActionTimelines/NAME: its
// director with an empty timeline, its display and icon names) in the ActionTimelineDatabase beside Attack: two played
// once (Wave, Laugh) and two status emotes a creature keeps until toggled off (Sleeping, Poisoned; persistent, each
// with the id its creature's data lists it by). On the creature menu tool (in _BoardToolManager): its emotes, its
// status emotes and its base colour item (MapMenuCustom_BaseColor with its canvas group and palette of 32 colours (black to white), two
// rows of swatches, each a swatch prefab with its image, and the selector; the palette's click, hover and leave call
// the item's colour change, hover and palette hover), kept under the tool's inactive prefabs.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.LowLevel;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using static Start.SceneBuild;

namespace Start
{
    public static partial class ResourcePrefabs
    {
        static readonly string[] EmoteNames = { "Wave", "Laugh" };
        static readonly (string name, string guid)[] StatusEmoteNames =
            { ("Sleeping", "2c7a4e1b-5d3f-4a6e-8b9c-0d1e2f3a4b5c"), ("Poisoned", "7f3b2a1c-9e8d-4c7b-a6f5-e4d3c2b1a0f9") };

        static void Emotes()
        {
            var actions = Field<List<ActionTimeline>>(Resources.Load<ActionTimelineDatabase>("ActionTimelineDatabase"), "_actions");
            foreach (string name in EmoteNames)
            {
                PlayerLoop.RegisterPrefabBuilder("ActionTimelines/" + name, () => Emote(name, false, null));
                actions.Add(Resources.Load<ActionTimeline>("ActionTimelines/" + name));
            }
            foreach (var (name, guid) in StatusEmoteNames)
            {
                PlayerLoop.RegisterPrefabBuilder("ActionTimelines/" + name, () => Emote(name, true, guid));
                actions.Add(Resources.Load<ActionTimeline>("ActionTimelines/" + name));
            }
        }

        static GameObject Emote(string name, bool persistent, string guid)
        {
            GameObject root = Object(name, null, typeof(PlayableDirector), typeof(ActionTimeline));
            root.GetComponent<PlayableDirector>().playableAsset = ScriptableObject.CreateInstance<TimelineAsset>();
            var timeline = root.GetComponent<ActionTimeline>();
            timeline.DisplayName = name;
            timeline.IconName = name;
            if (persistent)
            {
                Set(timeline, "actionTimelineType", ActionTimeline.ActionType.PERSISTANT);
                timeline.guidString = guid;
            }
            return root;
        }

        static void CreatureMenu(CreatureMenuBoardTool tool)
        {
            var emotes = Field<List<ActionTimeline>>(tool, "_emotes");
            foreach (string name in EmoteNames) emotes.Add(Resources.Load<ActionTimeline>("ActionTimelines/" + name));
            var statusEmotes = Field<List<ActionTimeline>>(tool, "_statusEmotes");
            foreach (var (name, _) in StatusEmoteNames) statusEmotes.Add(Resources.Load<ActionTimeline>("ActionTimelines/" + name));

            GameObject item = UiObject("BaseColor", SceneBuild.Prefabs(tool.transform), typeof(CanvasGroup), typeof(MapMenuCustom_BaseColor));
            var baseColor = item.GetComponent<MapMenuCustom_BaseColor>();
            Set(baseColor, "group", item.GetComponent<CanvasGroup>());
            var palette = UiObject("Palette", item.transform, typeof(UI_PaletteSelector)).GetComponent<UI_PaletteSelector>();
            for (int i = 0; i < 32; i++) palette.PaletteColors.Add(Color.Lerp(Color.black, Color.white, i / 31f));
            GameObject swatch = UiObject("Swatch", SceneBuild.Prefabs(palette.transform), typeof(Image), typeof(UI_PaletteSelectorItem));
            Set(swatch.GetComponent<UI_PaletteSelectorItem>(), "image", swatch.GetComponent<Image>());
            Set(swatch.GetComponent<UI_PaletteSelectorItem>(), "rectTransform", swatch.GetComponent<RectTransform>());
            var items = new FactoryInspectorSetup<UI_PaletteSelectorItem>();
            Set(items, "prefab", swatch.GetComponent<UI_PaletteSelectorItem>());
            Set(items, "parent", palette.transform);
            Set(items, "poolParent", UiObject("Pool", palette.transform).transform);
            Set(palette, "items", items);
            Set(palette, "selector", UiObject("Selector", palette.transform).GetComponent<RectTransform>());
            Event<UnityEvent<int>>(palette, "OnColorChange").AddListener(baseColor.OnColorChange);
            Event<UnityEvent<int, bool>>(palette, "OnColorHover").AddListener(baseColor.OnColorHover);
            Event<UnityEvent<bool>>(palette, "OnPaletteHover").AddListener(baseColor.OnPaletteHover);
            Set(baseColor, "paletteSelector", palette);
            Set(tool, "creatureBaseColorCustomItem", baseColor);
        }

        /// <summary>A serialized event of the component, made if still null.</summary>
        static T Event<T>(Component target, string field) where T : class, new()
        {
            if (Field<T>(target, field) == null) Set(target, field, new T());
            return Field<T>(target, field);
        }
    }
}
