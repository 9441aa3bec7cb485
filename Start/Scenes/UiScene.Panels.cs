// The UI scene's panels (see UiScene.cs): the atmosphere settings, the initiative strip and its edit panel, the asset
// browser with its search and the inventory, and the cutscene sequencer.
using GameSequencer;
using GameSequencer.FileList;
using GameSequencer.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using static Start.SceneBuild;

namespace Start
{
    public static partial class UiScene
    {
        /// <summary>
        /// The atmosphere panel's controls: volumes, music, the time of day and sun knobs (set as they turn, sent to
        /// the board when let go, unless an edit is on), the day cycle and effect, fog, exposure and effect amount;
        /// while a GM block's atmosphere is edited, the buttons that apply or cancel the edit and go to the block.
        /// </summary>
        static void Atmosphere(UIAtmosphereSettings settings)
        {
            Transform t = settings.transform;
            settings.gameObject.SetActive(false);
            var music = Slider("MusicVolume", t, settings.SetVolume);
            var ambient = Slider("AmbientVolume", t, settings.SetAmbientVolume);
            Set(settings, "_musicVolumeSlider", music);
            Set(settings, "_ambientMusicVolumeSlider", ambient);
            Set(settings, "_musicDropDown", Dropdown<UI_MusicSelectionDropdown>("Music", t, settings));
            var ambientMusic = Dropdown<UI_MusicSelectionDropdown>("AmbientMusic", t, settings);
            Set(ambientMusic, "_type", Bounce.TaleSpire.AssetManagement.MusicData.MusicKind.Ambient);
            Set(settings, "_ambientMusicDropDown", ambientMusic);
            Set(settings, "_daytimeKnob", Knob("TimeOfDay", t, settings.SetDayTime, settings));
            Set(settings, "_sunDirKnob", Knob("SunDirection", t, settings.SetSunDirection, settings));
            Set(settings, "_skyCycleDropdown", Dropdown<UI_AtmosphereSkyDropdown>("DayCycle", t, settings));
            Set(settings, "_effectDropdown", Dropdown<UI_AtmosphereEffectDropdown>("Effect", t, settings));
            Set(settings, "_fogMultiplerSlider", Slider("Fog", t, settings.SetFogMultiplier));
            Set(settings, "_postEffectAmountKnob", Slider("EffectAmount", t, settings.SetPostEffectWeight));
            Set(settings, "_exposureSlider", Slider("Exposure", t, settings.SetExposure).GetComponentInChildren<UI_SliderText>(true));
            GameObject editing = UiObject("Editing", t);
            Add<Button>("ApplyEdits", editing.transform).onClick.AddListener(settings.ApplyEdits);
            Add<Button>("CancelEdits", editing.transform).onClick.AddListener(settings.CancelEdits);
            Add<Button>("GoToBlock", editing.transform).onClick.AddListener(settings.GoToGMBlock);
            On<bool>(settings, "OnEditChange", editing.SetActive);
        }

        /// <summary>The initiative strip (IInit: set up by the GUIManager, its child) with its portraits, and the edit panel of the turn-queue tool.</summary>
        static void Initiative(Transform parent)
        {
            var initiative = Add<UI_InitativeManager>("Initiative", parent);
            Transform t = initiative.transform;
            Set(initiative, "_prefab", Prefab<UI_InitativePortraitItem>("InitiativePortrait", 1, typeof(CanvasGroup)));
            Set(initiative, "_edtitPrefab", Prefab<UI_InitativePortraitItem>("InitiativeEditPortrait", 1, typeof(CanvasGroup)));
            GameObject edit = UiObject("EditPanel", t);
            Set(initiative, "_editPanel", edit);
            Set(initiative, "_itemParent", UiObject("Queue", edit.transform).transform);
            Set(initiative, "_editPanelHolderParent", Pool("EditPool", t));
            GameObject normal = UiObject("NormalPanel", t);
            Set(initiative, "_normalPanel", normal);
            Set(initiative, "_normalItemParent", UiObject("Strip", normal.transform).transform);
            Set(initiative, "_normalItemHolderParent", Pool("StripPool", t));
            Fill(initiative, 0);
        }

        /// <summary>
        /// The asset browser (categories and folders on the left, the grid of assets, the group tag strip) with its
        /// search (tags typed in filter the assets, shown as the search folder) and the inventory panel.
        /// </summary>
        static void AssetBrowser(GUIManager manager, Transform parent)
        {
            var browser = Add<UI_AssetBrowser>("AssetBrowser", parent);
            Transform t = browser.transform;
            Set(browser, "catagoryList", Add<UI_List>("Folders", t));
            var grid = Add<UI_GridList>("Grid", t);
            Set(grid, "viewport", UiObject("Viewport", grid.transform).GetComponent<RectTransform>());
            Set(browser, "gridList", grid);
            Set(browser, "listItemPool", Pool("FolderPool", t));
            Set(browser, "slotItemPool", Pool("SlotPool", t));
            Set(browser, "listItemParent", Field<UI_List>(browser, "catagoryList").GetComponent<RectTransform>());
            Set(browser, "slotItemParent", grid.GetComponent<RectTransform>());
            Set(browser, "folderScroll", UiObject("FolderScroll", UiObject("FolderView", t).transform).GetComponent<RectTransform>());
            Set(browser, "listItemPrefab", Prefab<UIListItemClickEvents>("FolderItem"));
            // A clicked folder stays selected: the browser opens the selected one.
            Set(Field<UIListItemClickEvents>(browser, "listItemPrefab"), "staySelected", true);
            Set(browser, "gridItemPrefab", Prefab<UI_AssetBrowserSlotItem>("SlotItem"));
            // No category names a default folder: each opens on its first (the list may not be empty).
            Set(browser, "defaultFoldersInCategories", new[] { "" });

            var strip = Add<UIGroupTagStrip>("TagStrip", t);
            Set(strip, "rect", strip.GetComponent<RectTransform>());
            Set(strip, "browser", browser);
            Set(strip, "gridParent", grid.GetComponent<RectTransform>());
            Factory(strip, "itemFactory", Prefab<UIGroupTagItem>("TagItem"), strip.transform, Pool("Pool", strip.transform));
            Set(browser, "_tagStrip", strip);

            var search = Add<AssetBrowserSearch>("Search", t);
            Set(search, "_searchTagPrefab", Prefab<SearchTag>("SearchTag"));
            Set(search, "_searchTagContainer", UiObject("Tags", search.transform).transform);
            Set(search, "_searchTagPool", Pool("TagPool", search.transform));
            var field = Add<TMP_InputField>("SearchField", search.transform);
            field.onValueChanged.AddListener(search.TagSearchInputChange);
            field.onEndEdit.AddListener(search.TagSearchInputEnded);
            Set(search, "_assetSearchField", field);
            Set(search, "_tagSuggestion", Text("Suggestion", search.transform));
            On<AssetDb.DbGroup, bool>(search, "OnSeachGroupUpdate", browser.BrowseSearchFolder);
            Set(browser, "_search", search);
            var searchFolder = Add<UIListItemClickEvents>("SearchFolder", t);
            Fill(searchFolder, 0);
            Set(browser, "searchListItem", searchFolder);
            Fill(browser, 0);
            Set(manager, "assetBrowser", browser);

            var inventory = Add<UI_InventoryPanel>("Inventory", parent);
            var slot = Prefab<UI_InventorySlot>("InventorySlot");
            Set(inventory, "_prefab", slot);
            Set(inventory, "_iconPrefab", Prefab<UI_InventoryIcon>("InventoryIcon", 1, typeof(Image)));
            Set(inventory, "_poolParent", Pool("Pool", inventory.transform));
            Set(inventory, "_contentParent", UiObject("Slots", inventory.transform).transform);
            Set(manager, "inventoryPanel", inventory);
        }

        /// <summary>
        /// The sequencer of cutscenes (its lanes, clips and file list) with its manager, and the screenshot key. The
        /// photo mode rig is the board tool manager's (Start/Prefabs/BoardTools.cs): the manager takes it from the
        /// cinema tool when it starts (the builder scene, loaded first, holds the tool manager's instance by then).
        /// </summary>
        static void Cutscenes(Transform parent)
        {
            // The sequencer: lanes (a header and a clip lane each), their clips, the needle and the time, the clip
            // inspector; its manager on it (which sets the lanes up and closes it, and takes the cinema tool's rig
            // when there is one) with the file list, closed once it and its items have woken.
            GameObject sequencerObject = UiObject("Sequencer", null, typeof(Canvas), typeof(CanvasScaler), typeof(UI_GameSequencer), typeof(SequencerManager));
            var sequencer = sequencerObject.GetComponent<UI_GameSequencer>();
            Transform s = sequencerObject.transform;
            Set(sequencer, "canvas", sequencerObject.GetComponent<Canvas>());
            var headers = Add<UI_List>("LaneHeaders", s);
            var lanes = Add<UI_List>("ClipLanes", s);
            Set(sequencer, "laneHeaderList", headers);
            Set(sequencer, "clipLaneList", lanes);
            var header = Prefab<UI_LaneHeader>("LaneHeader");
            Factory(header, "factory", Prefab<UI_ChannelItem>("ChannelItem"), Field<UI_List>(header, "channelList").transform, null);
            Factory(sequencer, "laneHeaderFactory", header, headers.transform, Pool("HeaderPool", s));
            Factory(sequencer, "clipLaneFactory", Prefab<UI_ClipLane>("ClipLane"), lanes.transform, Pool("LanePool", s));
            var clip = Prefab<UI_SequenceClip>("Clip");
            var channel = Prefab<UI_ClipChannel>("ClipChannel");
            Factory(channel, "pinFactory", Prefab<UI_ClipPin>("ChannelPin"), channel.transform, null);
            Factory(clip, "clipChannelFactory", channel, Field<UI_List>(clip, "channelList").transform, null);
            Factory(sequencer, "clipFactory", clip, s, Pool("ClipPool", s));
            var inspector = Add<UI_ClipInspector>("ClipInspector", s);
            Set(inspector, "manager", sequencer);
            Fill(inspector, 0);
            Set(sequencer, "clipInspector", inspector);
            var manager = sequencerObject.GetComponent<SequencerManager>();
            Set(sequencer, "_manager", manager);
            Fill(sequencer, 0);

            Set(manager, "ui", sequencer);
            Set(manager, "timeScale", 1f);
            var files = Add<FileList>("FileList", sequencerObject.transform);
            Set(files, "list", files.gameObject.AddComponent<UI_List>());
            Factory(files, "fileListFactory", Prefab<FileListItem>("FileItem"), files.transform, Pool("Pool", files.transform));
            files.gameObject.AddComponent<ClosedOnceAwake>();
            Set(manager, "fileList", files);

            UiObject("Screenshot", parent, typeof(TakeScreenshot));

            Values(sequencerObject);
            // The one link from this scene into the board tool manager's prefab: the cinema tool opens this sequencer.
            BoardToolManager.Instance.GetComponentInChildren<CinemaBoardTool>(true).sequencer = sequencer;
        }

        // ---- controls

        /// <summary>A slider over its range (0..1 unless given) calling the setter as it moves, with its value text under it.</summary>
        internal static Slider Slider(string name, Transform parent, UnityEngine.Events.UnityAction<float> setter, float min = 0f, float max = 1f)
        {
            var slider = Add<Slider>(name, parent);
            Set(slider, "m_MinValue", min);
            Set(slider, "m_MaxValue", max);
            var text = Add<UI_SliderText>("ValueText", slider.transform);
            Set(text, "_slider", slider);
            Set(text, "text", Text("Text", text.transform));
            slider.onValueChanged.AddListener(setter);
            slider.onValueChanged.AddListener(text.UpdateString);
            return slider;
        }

        /// <summary>A dial calling the setter as it turns; the atmosphere panel sends the atmosphere when it is let go (not while an edit is on).</summary>
        internal static UI_DailKnob Knob(string name, Transform parent, UnityEngine.Events.UnityAction<float> setter, UIAtmosphereSettings settings)
        {
            var knob = Add<UI_DailKnob>(name, parent);
            Fill(knob, 0);
            On(knob, "OnValueChanged", setter);
            if (settings != null) On<float>(knob, "OnValueCompleted", _ => { if (!AtmosphereManager.IsEditing) settings.ForceNetworkUpdate(); });
            return knob;
        }

        /// <summary>A dropdown of the atmosphere's lists: picking calls its SelectIndex (and, on the atmosphere panel, sends the atmosphere unless an edit is on).</summary>
        internal static T Dropdown<T>(string name, Transform parent, UIAtmosphereSettings settings = null) where T : Component
        {
            var dropdown = Add<T>(name, parent);
            var control = dropdown.gameObject.AddComponent<TMP_Dropdown>();
            control.onValueChanged.AddListener((UnityEngine.Events.UnityAction<int>)System.Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction<int>), dropdown, "SelectIndex"));
            if (settings != null) control.onValueChanged.AddListener(_ => { if (!AtmosphereManager.IsEditing) settings.ForceNetworkUpdate(); });
            Set(dropdown, "_dropdown", control);
            return dropdown;
        }
    }
}
