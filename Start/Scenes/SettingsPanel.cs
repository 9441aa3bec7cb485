// The settings panel prefab (Resources "Settings/##GAMESETTINGS##", the GameSettings singleton that the UI scene's settings
// button opens): on a canvas of its own (its scaler follows the UI scale), with its tabs: display (resolution and refresh
// lists it fills, window and vsync toggles), sound (master volume), graphics (a row a graphics setting, bound by key),
// custom settings (the list it fills from its row prefabs), and the key binding panel (a row an action of the game's
// keyboard map, rebound with a click; the panel saves the bindings when it closes). Nothing is drawn.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneBuild;

namespace Start
{
    public static class SettingsPanel
    {
        public const string Path = "Settings/##GAMESETTINGS##";

        /// <summary>The graphics settings the panel shows, by key, and whether each is a list of options.</summary>
        static readonly (string key, bool options)[] s_Graphics =
        {
            ("SettingShadowResolution", true), ("SettingShadowQuality", true), ("SettingTextureRes", true),
            ("SettingUIScaleV2", true), ("SetAntiAliasingMode", true), ("DepthOfFieldEnabled", false),
            ("AmbientOcclusionEnabled", false), ("ChromaticAberrationEnabled", false), ("ScreenspaceReflectionsEnabled", false),
        };

        /// <summary>The actions of the game's keyboard map (GameInput's InGameMap) that the key binding panel lists.</summary>
        static readonly string[] s_Actions =
        {
            "KbCameraMove", "KbCameraRotate", "KbCameraVertical", "ElevationObjectModifier", "RotateObjectModifier",
            "SelectionModifier", "SlideObjectModifier", "SnapObjectModifier", "GMOverview", "ExpandUI", "RenameSelected",
            "GotoBoardCenter", "OpenAssetBrowser", "Rotate90Degrees", "Copy", "Paste", "Cut", "Delete", "Undo", "Redo",
            "AddFogToSelectedRegion", "RemoveFogFromSelectedRegion", "SampleGridHeight", "ToggleFlyingOnSelected",
            "ToggleHideCreature", "TeleportCreature", "CreatureMovementModifier", "SampleAssetForLibrary", "ToggleFlashLight",
            "PlayAsPlayer", "PlayAsGM", "OpenChatInput", "QuickTool1", "QuickTool2", "QuickTool3", "QuickTool4",
            "ToggleBuildingMode",
        };

        public static GameObject Build()
        {
            GameObject root = UiObject("##GAMESETTINGS##", null, typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster), typeof(GameSettings));
            var settings = root.GetComponent<GameSettings>();
            Transform prefabs = Object("Prefabs", root.transform).transform;
            prefabs.gameObject.SetActive(false);
            Set(settings, "_mask", UiObject("Mask", root.transform, typeof(Mask)).GetComponent<Mask>());
            Set(settings, "_userNameText", Text("UserName", root.transform));
            Transform tabs = UiObject("Tabs", root.transform).transform;
            Set(settings, "_tabsParent", tabs);

            Transform display = UiObject("Display", tabs).transform;
            Set(settings, "_resolutionDropDown", UiObject("Resolution", display, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>());
            Set(settings, "_refreshDropDown", UiObject("Refresh", display, typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>());
            Set(settings, "_windowToggle", UiObject("Windowed", display, typeof(Toggle)).GetComponent<Toggle>());
            Set(settings, "_vsyncToggle", UiObject("VSync", display, typeof(Toggle)).GetComponent<Toggle>());

            Transform sound = UiObject("Sound", tabs).transform;
            var volume = UiObject("MasterVolume", sound, typeof(Slider)).GetComponent<Slider>();
            var volumeText = UiObject("ValueText", volume.transform, typeof(UI_SliderText)).GetComponent<UI_SliderText>();
            Set(volumeText, "_slider", volume);
            Set(volumeText, "text", Text("Text", volumeText.transform));
            volume.onValueChanged.AddListener(settings.OnLiveMasterVolumeChange);
            volume.onValueChanged.AddListener(volumeText.UpdateString);
            Set(settings, "_masterVolumeSlider", volumeText);

            Transform graphics = UiObject("Graphics", tabs).transform;
            Set(settings, "_graphicsSettingsPanel", graphics);
            foreach ((string key, bool options) in s_Graphics)
                Set(Row(key, graphics, options, typeof(UI_GetSettings)).GetComponent<UI_GetSettings>(), "settingsKey", key);

            Transform custom = UiObject("Custom", tabs).transform;
            Set(settings, "_customSettingsPanel", custom);
            Set(settings, "_dropDownPrefab", Row("DropdownSetting", prefabs, true));
            Set(settings, "_toggleButtonPrefab", Row("ToggleSetting", prefabs, false));
            Set(settings, "_dropdownPool", UiObject("DropdownPool", root.transform).transform);
            Set(settings, "_togglePool", UiObject("TogglePool", root.transform).transform);

            KeyBindings(UiObject("KeyBindings", tabs).transform);
            UiScene.Values(root);
            return root;
        }

        /// <summary>A settings row: a toggle or a list of options, with its label.</summary>
        static FactoryItemBehaviour Row(string name, Transform parent, bool options, params Type[] components)
        {
            GameObject row = UiObject(name, parent, typeof(FactoryItemBehaviour), options ? typeof(TMP_Dropdown) : typeof(Toggle), typeof(UI_LabelReference));
            foreach (Type type in components) row.AddComponent(type);
            Set(row.GetComponent<UI_LabelReference>(), "label", Text("Label", row.transform));
            return row.GetComponent<FactoryItemBehaviour>();
        }

        /// <summary>The key binding panel: one list of rows, each a click that rebinds its action.</summary>
        static void KeyBindings(Transform tab)
        {
            var panel = UiObject("PanelKeybinding", tab, typeof(PanelKeybinding)).GetComponent<PanelKeybinding>();
            var list = UiObject("List", panel.transform, typeof(UI_List)).GetComponent<UI_List>();
            Set(panel, "overallList", list);
            foreach (string action in s_Actions)
            {
                GameObject go = UiObject(action, list.transform, typeof(UIListItemClickEvents), typeof(UIKeybinding));
                var row = go.GetComponent<UIKeybinding>();
                var click = go.GetComponent<UIListItemClickEvents>();
                TextMeshProUGUI name = Text("Name", go.transform);
                Set(click, "text", name);
                Set(click, "textTransform", name.rectTransform);
                Set(click, "image", UiObject("Image", go.transform, typeof(Image)).GetComponent<Image>());
                Set(click, "backgroundImage", UiObject("Background", go.transform, typeof(Image)).GetComponent<Image>());
                Set(row, "click", click);
                Set(row, "bindingNameText", name);
                Set(row, "keyNameText", Text("Key", go.transform));
                var reference = new ActionMapReference();
                Set(reference, "actionName", action);
                Set(reference, "inputMap", "InGameMap");
                Set(row, "actionReference", reference);
                var inputName = new UnityEngine.Localization.LocalizedString();
                Set(inputName, "m_TableEntryReference", action);
                Set(row, "inputName", inputName);
            }
        }

        static TextMeshProUGUI Text(string name, Transform parent)
        {
            var text = UiObject(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            text.text = "";
            return text;
        }
    }
}
