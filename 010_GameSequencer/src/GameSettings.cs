/*
 * Persists settings to a JSON file under the persistent data path and drives the settings panel
 * UI. Named integer settings live in two SettingsCollection lookups. The first query reads the
 * file, caches it and injects its saved pairs; later GetSetting calls add defaults and change
 * callbacks to those pairs. Quality and UI-scale options read their values from the graphics
 * collection at startup. The panel fills its controls from the cached data and spawns rows for
 * custom settings, and any save writes both collections back; display changes go through a timed
 * trial that is cancelled unless kept.
 */
using System;
using System.Collections.Generic;
using DataModel;
using System.IO;
using Unity.Mathematics;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Rendering;

[SingletonResource("Settings/##GAMESETTINGS##")]
public class GameSettings : SingletonBehaviour<GameSettings>
{
    public static event Action<float> OnUIScaleChange;
    public static event Action <int,int> OnScreenResolutionChange;

    /// <summary>
    /// Stays at this default until ResolutionWatch overwrites it with the monitor's resolution
    /// while the game is windowed and that resolution is nonzero.
    /// </summary>
    public static int2 NativeScreenSize = new int2(1280, 720);

    /// <summary>
    /// Combines the screen-height base factor with the chosen scale step; see
    /// UISettings.UIScaleValue.
    /// </summary>
    public static float UIScale
    {
        get { return UISettings.UIScaleValue; }
    }

    private const string _SETTING_FILE_NAME = "TaleSpireSettings.json";
    private const string _KEYBINDING_FILE_NAME = "TaleSpireKeybinding.json";

    // =================== setting manager

    public class SettingsCollection
    {
        /// <summary>
        /// Keyed by setting name. List exposes the held pairs, which SaveDataFile writes out and
        /// OnEnable lays out as rows.
        /// </summary>
        private readonly DictionaryList<string, SettingPair> _lookup = new DictionaryList<string, SettingPair>();

        /// <summary>
        /// Returns the stored value, creating the pair with defaultValue only if neither the file
        /// nor an earlier call supplied it. Loading the file first lets saved values win over
        /// defaults. An existing pair only gains the callback. Passing options turns the pair into
        /// a dropdown and replaces any option labels it already had.
        /// </summary>
        public int GetSetting(string customSetting, int defaultValue, Action<int> callback, string[] options = null)
        {
            // Called for its side effect of injecting saved pairs into both collections; after the
            // first successful read it returns the cache without injecting again.
            GetDataFromFile();
            if (!_lookup.ContainsKey(customSetting))
            {
                _lookup.Add(customSetting, new SettingPair(customSetting, defaultValue, callback));
            }
            else
            {
                _lookup[customSetting].AddToCallbackEvent(callback);
            }

            if (options != null)
            {
                _lookup[customSetting].SetOptions(options);
            }

            return _lookup[customSetting].Value;
        }

        public bool HasSettings(string customSetting)
        {
            GetDataFromFile();
            return _lookup.ContainsKey(customSetting);
        }

        /// <summary>
        /// Booleans are stored as 0/1 ints: a default of true becomes 1, and any stored value other
        /// than 1 reads as false.
        /// </summary>
        public bool GetSetting(string customSetting, bool defaultValue, Action<int> callback)
        {
            return GetSetting(customSetting, defaultValue ? 1 : 0, callback) == 1;
        }

        /// <summary>
        /// Returns null for an unknown key without loading the file, so it only finds pairs that
        /// were already injected or registered.
        /// </summary>
        public SettingPair GetSettingPair(string key)
        {
            if (!_lookup.ContainsKey(key))
            {
                return null;
            }

            return _lookup[key];
        }

        public IReadOnlyList<SettingPair> List => _lookup.List;

        /// <summary>
        /// Merges saved pairs: new names are added as they are, while existing pairs keep their
        /// object and callbacks but take the saved value and option list.
        /// </summary>
        public void InjectData(List<SettingPair> data)
        {
            for (int i = 0; i < data.Count; i++)
            {
                if (!_lookup.ContainsKey(data[i].Name))
                {
                    _lookup.Add(data[i].Name, data[i]);
                }
                else
                {
                    _lookup[data[i].Name].Value = data[i].Value;
                    _lookup[data[i].Name].options = data[i].options;
                }
            }
        }
    }

    /// <summary>
    /// Each GetSetting here reads the stored index and also registers a callback that reapplies the
    /// setting to QualitySettings when the UI changes it. Default index 2 selects the entries
    /// labelled Default.
    /// </summary>
    private static class QualityOptions
    {
        private static string[] _shadowResolutionOptions = new[] { "Bad", "Low", "Normal (Default)", "High" };
        private static string[] _shadowsOptions = new[] { "No Shadows", "Hard Shadows Only", "Hard/Soft Shadows (Default)" };
        private static string[] _textureSizeOptions = new[] { "Quarter Res", "Half Res", "Full Res (Default)" };
        /// <summary>
        /// Maps the texture option index to masterTextureLimit, where a higher limit drops more mip
        /// levels: index 0 (Quarter Res) gives 2, index 2 (Full Res) gives 0.
        /// </summary>
        private static int[] _textureSizeValues = new[] { 2,1,0 };

        /// <summary>
        /// Keeps repeated InitStaticSettings calls from registering the callbacks again.
        /// </summary>
        private static bool _hasSetup = false;

        public static void Setup()
        {
            if (_hasSetup)
            {
                return;
            }
            QualitySettings.shadowResolution = (ShadowResolution)GraphicsCollection.GetSetting("SettingShadowResolution", 2, (i) => QualitySettings.shadowResolution = (ShadowResolution)i, _shadowResolutionOptions);
            QualitySettings.shadows = (ShadowQuality)GraphicsCollection.GetSetting("SettingShadowQuality", 2, (i) => QualitySettings.shadows = (ShadowQuality)i, _shadowsOptions);
            int textureRes = GraphicsCollection.GetSetting("SettingTextureRes", 2, (i) => QualitySettings.masterTextureLimit = _textureSizeValues[i], _textureSizeOptions);
            // Clamped so a stored index outside 0..2 still picks a valid limit.
            QualitySettings.masterTextureLimit = _textureSizeValues[Mathf.Clamp(textureRes, 0, _textureSizeValues.Length - 1)];
            _hasSetup = true;
        }
    }

    private static class UISettings
    {
        private static string[] _uiScaleStrings = new[] { "0.75x", "0.85x", "0.90x", "1.00x", "1.10x", "1.25x", "1.50", "1.75x" };
        /// <summary>
        /// Parallel to _uiScaleStrings: the dropdown index selects the multiplier.
        /// </summary>
        private static float[] _uiScaleValues = new[] { 0.75f, 0.85f, 0.90f, 1f, 1.1f, 1.25f, 1.5f, 1.75f };

        private static bool _hasSetup = false;
        /// <summary>
        /// Index 3 is 1.0x, matching the default passed to GetSetting in Setup.
        /// </summary>
        private static int _uiScaleIndex = 3;

        /// <summary>
        /// Example: at a screen height of 2160 the base is 1.75, and index 5 (1.25) gives 2.1875.
        /// An out-of-range index is clamped to 0..7.
        /// </summary>
        public static float UIScaleValue => GetUIScaleValue() * _uiScaleValues[Mathf.Clamp(_uiScaleIndex,0,_uiScaleValues.Length-1)];

        public static void ModifyScale(int additiveValue)
        {
        }

        public static void Setup()
        {
            if (_hasSetup)
            {
                return;
            }
            // The callback clamps the new index and raises OnUIScaleChange so canvases rescale
            // live. The returned stored value is clamped as well.
            _uiScaleIndex = Mathf.Clamp(GraphicsCollection.GetSetting("SettingUIScaleV2", 3, (i) => {
                _uiScaleIndex = Mathf.Clamp(i, 0, _uiScaleValues.Length - 1);
                OnUIScaleChange?.Invoke(UIScaleValue); 
            }, _uiScaleStrings), 0, _uiScaleValues.Length - 1);
            // Raised once during setup so listeners that are already subscribed pick up the loaded
            // scale.
            OnUIScaleChange?.Invoke(UIScaleValue);
            _hasSetup = true;
        }

        /// <summary>
        /// Base factor from the window height: below 800 px gives 0.75, above 1900 px gives 1.75,
        /// and anything from 800 to 1900 inclusive gives 1.
        /// </summary>
        private static float GetUIScaleValue()
        {
            if (Screen.height < 800)
            {
                return 0.75f;
            }
            if (Screen.height > 1900)
            {
                return 1.75f;
            }
            return 1f;
        }
    }

    public static void SetDefaultShadow()
    {
        QualitySettings.shadowDistance = 150f;
        QualitySettings.shadowProjection = ShadowProjection.StableFit;
    }

    /// <summary>
    /// Both collections are filled from the same file. Custom settings get generated rows in the
    /// panel, while graphics settings are bound by key through UI_GetSettings.
    /// </summary>
    public static readonly SettingsCollection CustomCollection = new SettingsCollection();
    public static readonly SettingsCollection GraphicsCollection = new SettingsCollection();

    public static string SettingFilePath => Path.Combine(Application.persistentDataPath, _SETTING_FILE_NAME);
    public static string KeybindingFilePath => Path.Combine(Application.persistentDataPath, _KEYBINDING_FILE_NAME);

    /// <summary>
    /// Cache of the parsed file. OnEnable assigns this same object to _currentData, so panel edits
    /// change the cache in place.
    /// </summary>
    private static Data _mostRecentDataFromFile = null;

    /// <summary>
    /// Serialized with JsonUtility, so the public fields map directly to JSON keys. WindowMode 1
    /// means windowed; any other value means a full-screen window.
    /// </summary>
    [Serializable]
    public class Data
    {
        public int WindowMode = 0;
        public int Screen_Width = 1280;
        public int Screen_Height = 720;
        public int Screen_Refresh = 59;
        public int VSync = 1;
        public List<SettingPair> GraphicsSettings = new List<SettingPair>();
        public List<SettingPair> CustomSettings = new List<SettingPair>();
        public float MasterVolume = 0.5f;
    }

    /// <summary>
    /// Defaults are taken from the current display state instead of the field initializers, and the
    /// volume is set to 0.75.
    /// </summary>
    private static Data GetNewDefaultData()
    {
        return new Data
        {
            Screen_Width = Screen.currentResolution.width,
            Screen_Height = Screen.currentResolution.height,
            Screen_Refresh = Screen.currentResolution.refreshRate,
            WindowMode = Screen.fullScreenMode == FullScreenMode.Windowed ? 1 : 0,
            VSync = QualitySettings.vSyncCount,
            MasterVolume = 0.75f,
        };
    }

    /// <summary>
    /// Creates the file with defaults when it is missing, then parses it. An empty, whitespace-only
    /// or unparsable file falls back to fresh defaults, which are written back. The cached result
    /// is then merged into both collections.
    /// </summary>
    private static Data GetDataFromFile(bool forceNewRead = false)
    {
        if (_mostRecentDataFromFile != null && !forceNewRead)
        {
            return _mostRecentDataFromFile;
        }

        if (!File.Exists(SettingFilePath))
        {
            // Writing the file first lets the read below follow a single path. SaveDataFile also
            // copies in any pairs already registered in the collections.
            SaveDataFile(GetNewDefaultData());
        }

        string json = File.ReadAllText(SettingFilePath);
        Data data = null;
        if (!string.IsNullOrWhiteSpace(json))
        {
            try
            {
                // JsonUtility throws on malformed JSON. The catch leaves data null, so defaults
                // are rebuilt below.
                data = JsonUtility.FromJson<Data>(json);
            }
            catch (Exception)
            {
                Debug.LogWarning("Settings file was corrupted. Will try to recreate it");
            }
        }

        if (data == null)
        {
            _mostRecentDataFromFile = GetNewDefaultData();
            SaveDataFile(_mostRecentDataFromFile);
        }
        else
        {
            _mostRecentDataFromFile = data;
        }

        // Injection happens only on an actual read; the cached return above skips it.
        CustomCollection.InjectData(_mostRecentDataFromFile.CustomSettings);
        GraphicsCollection.InjectData(_mostRecentDataFromFile.GraphicsSettings);

        return _mostRecentDataFromFile;
    }

    private static GameObject _updateObject;
    /// <summary>
    /// Creates the watcher only once. The null check also catches a destroyed object, because
    /// Unity's == treats destroyed objects as null.
    /// </summary>
    public static void SetupResolutionWatch()
    {
        if (_updateObject == null)
        {
            _updateObject = new GameObject("ResolutionWatch", typeof(ResolutionWatch));
            _updateObject.GetComponent<ResolutionWatch>().Setup(OnResChange);
        }
    }


    /// <summary>
    /// A size change also changes the height-based base of UIScale, so the scale event is raised
    /// with the recomputed value.
    /// </summary>
    private static void OnResChange(int width, int height)
    {
        OnScreenResolutionChange?.Invoke(width,height);
        OnUIScaleChange?.Invoke(UIScale);
    }

    /// <summary>
    /// Shows or hides the singleton panel by flipping its active state, which in turn runs OnEnable
    /// or OnDisable.
    /// </summary>
    public static void ToggleOpen()
    {
        SingletonBehaviour<GameSettings>.Instance.gameObject.SetActive(!SingletonBehaviour<GameSettings>.Instance.gameObject.activeSelf);
    }

    public static void InitStaticSettings()
    {
        QualityOptions.Setup();
        UISettings.Setup();
    }

    /// <summary>
    /// Static settings are initialised before the base setup, then the panel starts hidden. The
    /// resolution watcher is created here only in the editor; elsewhere it exists only if
    /// SetupResolutionWatch is called from another place.
    /// </summary>
    protected override void OnInstanceSetup()
    {
        InitStaticSettings();
        base.OnInstanceSetup();
        SingletonBehaviour<GameSettings>.Instance.gameObject.SetActive(false);
        if (Application.isEditor)
        {
            SetupResolutionWatch();
        }
    }

    /// <summary>
    /// Before writing indented JSON, replaces the data's setting lists with the pairs the
    /// collections currently hold, so the file carries their live values rather than what was
    /// loaded.
    /// </summary>
    private static void SaveDataFile(Data data)
    {
        data.CustomSettings.Clear();
        for (int i = 0; i < CustomCollection.List.Count; i++)
        {
            data.CustomSettings.Add(CustomCollection.List[i]);
        }
        data.GraphicsSettings.Clear();
        for (int i = 0; i < GraphicsCollection.List.Count; i++)
        {
            data.GraphicsSettings.Add(GraphicsCollection.List[i]);
        }

        string json = JsonUtility.ToJson(data, true);

        File.WriteAllText(SettingFilePath, json);
    }

    /// <summary>
    /// Overwrites the keybinding file with the given JSON, creating the file if needed.
    /// </summary>
    public static void SaveKeybindingJson(string json)
    {
        using (StreamWriter writer = new StreamWriter(KeybindingFilePath))
        {
            writer.Write(json);
            Debug.Log("save to location : " + KeybindingFilePath);
        }
    }

    /// <summary>
    /// An empty result means no keybinding file exists.
    /// </summary>
    public static string LoadKeyBindingJson()
    {
        
        Debug.Log("check for KeyBinding File : " + KeybindingFilePath);
        if (File.Exists(KeybindingFilePath))
        {
            return File.ReadAllText(KeybindingFilePath);
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// Applies the stored resolution, window mode, vsync and volume. The frame rate target is fixed
    /// at 60 regardless of the file.
    /// </summary>
    public static void ApplySettingsFromFile()
    {
        var data = GetDataFromFile();
        Screen.SetResolution(data.Screen_Width, data.Screen_Height, data.WindowMode == 1 ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow);
        QualitySettings.vSyncCount = data.VSync;
        Application.targetFrameRate = 60;
        AudioManager.MasterVolume = data.MasterVolume;
    }

    #region Display Settings UI

    /// <summary>
    /// Snapshot of the display state taken before a trial; the Cancel path of
    /// TryApplyDisplaySettings restores it.
    /// </summary>
    private int _tempWidth = Screen.width;
    private int _tempHeight = Screen.height;
    private bool _tempWindowMode = true;
    private int _tempRefreshRate = 60;

    private List<string> _resolutions = new List<string>();
    private List<string> _refreshRates = new List<string>();
    /// <summary>
    /// OnEnable replaces this with the cached file data.
    /// </summary>
    private Data _currentData = new Data();

    [Header("DisplaySettings")]
    [SerializeField] private TMP_Dropdown _resolutionDropDown;
    [SerializeField] private TMP_Dropdown _refreshDropDown;
    [SerializeField] private Transform _tabsParent;
    [SerializeField] private Toggle _windowToggle;
    [SerializeField] private Toggle _vsyncToggle;

    /// <summary>
    /// Index-aligned with the dropdown options that OnEnable builds from these lists.
    /// </summary>
    private List<int2> _availableScreenSizes = new List<int2>();
    private List<int> _availableRefreshRates = new List<int>();

    [Header("SoundSettings")]
    [SerializeField] private UI_SliderText _masterVolumeSlider;
    SystemMessageNormal _displaySettingsMessage;
    Tweening.Tween _displaySettingTween;

    [Header("Custom Settings")]
    [SerializeField] private FactoryItemBehaviour _dropDownPrefab;
    [SerializeField] private FactoryItemBehaviour _toggleButtonPrefab;
    [SerializeField] private Transform _dropdownPool;
    [SerializeField] private Transform _togglePool;
    [SerializeField] private Transform _graphicsSettingsPanel;
    [SerializeField] private Transform _customSettingsPanel;
    [SerializeField] private TMP_Text _userNameText;
    [SerializeField] private Mask _mask;

    private SpawnFactory<FactoryItemBehaviour> _dropdownFactory;
    private SpawnFactory<FactoryItemBehaviour> _toggleFactory;

    /// <summary>
    /// Reads the dropdown indices back through the parallel lists into _currentData. Those indices
    /// must fall inside the lists that OnEnable filled.
    /// </summary>
    private void GetDataFromUI()
    {
        _currentData.Screen_Height = _availableScreenSizes[_resolutionDropDown.value].y;
        _currentData.Screen_Width = _availableScreenSizes[_resolutionDropDown.value].x;
        _currentData.Screen_Refresh = _availableRefreshRates[_refreshDropDown.value];
        _currentData.WindowMode = _windowToggle.isOn ? 1 : 0;
        _currentData.VSync = _vsyncToggle.isOn ? 1 : 0;
        _currentData.MasterVolume = _masterVolumeSlider.Value;
        _currentData.GraphicsSettings.Clear();
        for (int i = 0; i < CustomCollection.List.Count; i++)
        {
            _currentData.GraphicsSettings.Add(CustomCollection.List[i]);
        }
    }

    /// <summary>
    /// Applies the data to the screen, vsync and audio. Saving is optional, so a trial can be
    /// applied and reverted without touching the file.
    /// </summary>
    public void ApplyData(Data data, bool saveToFile)
    {
        Screen.SetResolution(data.Screen_Width, data.Screen_Height, data.WindowMode == 1 ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow, data.Screen_Refresh);
        QualitySettings.vSyncCount = data.VSync;
        AudioManager.MasterVolume = data.MasterVolume;
        if (saveToFile)
        {
            SaveDataFile(data);
        }
    }

    public void CloseButton()
    {
        ToggleOpen();
    }

    /// <summary>
    /// When the chosen size already matches the screen, the data is saved and the panel closes;
    /// otherwise a timed trial starts and saving waits for Keep.
    /// </summary>
    public void ApplyButton()
    {
        GetDataFromUI();
        if (CheckIfDisplaySettingsAreCurrentlyApplied())
        {
            ApplyData(_currentData, true);
            ToggleOpen();
            return;
        }
        TryApplyDisplaySettings();
    }

    /// <summary>
    /// Unsubscribes so a hidden panel neither rescales nor updates the user name.
    /// </summary>
    public void OnDisable()
    {
        OnUIScaleChange -= UIScaleChange;
        BackendManager.OnLocalUserNameUpdated -= LocalUsernameUpdated;
    }

    /// <summary>
    /// Compares only width and height. A change of refresh rate or window mode alone counts as
    /// already applied, so ApplyButton applies and saves it at once without a trial.
    /// </summary>
    private bool CheckIfDisplaySettingsAreCurrentlyApplied()
    {
        return (_currentData.Screen_Width == Screen.width
                && _currentData.Screen_Height == Screen.height);
    }

    /// <summary>
    /// Snapshots the current display, applies the new settings without saving, and shows a
    /// Keep/Cancel message. Keep saves and stops the countdown. Cancel restores the snapshot, stops
    /// the countdown and reruns OnEnable.
    /// </summary>
    public void TryApplyDisplaySettings()
    {
        GetDataFromUI();
        if (CheckIfDisplaySettingsAreCurrentlyApplied())
        {
            return;
        }
        _tempWidth = Screen.width;
        _tempHeight = Screen.height;
        _tempRefreshRate = Screen.currentResolution.refreshRate;
        _tempWindowMode = Screen.fullScreenMode == FullScreenMode.Windowed;

        ApplyData(_currentData, false);
        _displaySettingsMessage = SystemMessage.SendSystemMessage("Apply Display Settings", "We're trying out new display settings",
            "Keep", () =>
            {
                ApplyData(_currentData, true);
                _displaySettingTween?.Destroy();
                _displaySettingTween = null;
                _displaySettingsMessage = null;
            },
            "Cancel", () =>
            {
                _currentData.Screen_Width = _tempWidth;
                _currentData.Screen_Height = _tempHeight;
                _currentData.WindowMode = _tempWindowMode ? 1 : 0;
                _currentData.Screen_Refresh = _tempRefreshRate;
                ApplyData(_currentData, false);
                _displaySettingTween?.Destroy();
                _displaySettingTween = null;
                _displaySettingsMessage = null;
                // Rebuilds the dropdowns and toggles so they show the restored display settings.
                OnEnable();
            }
        );

        // Runs a linear six-second tween and shows its rounded value as the remaining seconds;
        // when the tween completes it presses Cancel, which reverts the trial.
        _displaySettingTween = Tweening.Tween.to(6f, 0f, 6f, Tweening.Tween.EaseType.linear, (tween) => {
            _displaySettingsMessage.UpdateMessageText($"We're trying out new display settings. These settings will automatically cancel in <color=red>{Mathf.RoundToInt((float)tween.Value)} </color>seconds");
        },(tween) => {
            _displaySettingsMessage.PressCancelBtn();
        });
    }

    public void OpenUserNameDialog()
    {
        BackendManager.StartUserRename();
    }

    private void LocalUsernameUpdated()
    {
        if (_userNameText != null)
        {
            _userNameText.text = BackendManager.Username;
        }
    }

    /// <summary>
    /// Needs a CanvasScaler on this object; the scale becomes its scale factor directly.
    /// </summary>
    private void UIScaleChange(float scale)
    {
        GetComponent<CanvasScaler>().scaleFactor = scale;
    }

    /// <summary>
    /// Refreshes the whole panel each time it is shown. Handlers are removed before being added, so
    /// repeated enables, including the Cancel path, never stack them. Tabs are reset to x = 0, the
    /// dropdowns are rebuilt from the supported resolutions, and custom setting rows are spawned
    /// once and then repositioned.
    /// </summary>
    public void OnEnable()
    {
        UIScaleChange(UIScale);

        OnUIScaleChange -= UIScaleChange;
        OnUIScaleChange += UIScaleChange;
        BackendManager.OnLocalUserNameUpdated -= LocalUsernameUpdated;
        BackendManager.OnLocalUserNameUpdated += LocalUsernameUpdated;
        _mask.enabled = true;
        for (int i = 0; i < _tabsParent.childCount; i++)
        {
            RectTransform obj = _tabsParent.GetChild(i).GetComponent<RectTransform>();
            Vector2 temp = obj.anchoredPosition;
            temp.x = 0f;
            obj.anchoredPosition = temp;
        }

        _currentData = GetDataFromFile();
        
        // Screen.resolutions can list the same size at several refresh rates, so sizes and rates
        // are deduplicated into separate lists.
        Resolution[] resolutions = Screen.resolutions;
        _resolutions.Clear();
        _refreshRates.Clear();
        _resolutionDropDown.ClearOptions();
        _refreshDropDown.ClearOptions();
        int currentResIndex = 0;
        int currentRefreshRateIndex = 0;
        
        for (int i = 0; i < resolutions.Length; i++)
        {
            if (!_availableRefreshRates.Contains(resolutions[i].refreshRate))
            {
                _availableRefreshRates.Add(resolutions[i].refreshRate);
            }
            
            int2 resultion = new int2(resolutions[i].width, resolutions[i].height);
            {
                if (!_availableScreenSizes.Contains(resultion))
                {
                    _availableScreenSizes.Add(resultion);
                }
            }
        }
        
        for (int i = 0; i < _availableScreenSizes.Count; i++)
        {
            _resolutions.Add(_availableScreenSizes[i].x + " x " + _availableScreenSizes[i].y);
            // Selects the entry matching the actual window size; if none matches, the first entry
            // stays selected.
            if (_availableScreenSizes[i].x == Screen.width && _availableScreenSizes[i].y == Screen.height)
            {
                currentResIndex = i;
            }
        }

        for (int i = 0; i < _availableRefreshRates.Count; i++)
        {
            _refreshRates.Add(_availableRefreshRates[i].ToString() + " hz");
            // The refresh rate is matched against the saved value, not the live one; if nothing
            // matches, index 0 stays selected.
            if (_availableRefreshRates[i] == _currentData.Screen_Refresh)
            {
                currentRefreshRateIndex = i;
            }
        }

        _resolutionDropDown.AddOptions(_resolutions);
        _refreshDropDown.AddOptions(_refreshRates);
        _resolutionDropDown.SetValueWithoutNotify(currentResIndex);
        _refreshDropDown.SetValueWithoutNotify(currentRefreshRateIndex);
        _windowToggle.SetIsOnWithoutNotify(Screen.fullScreenMode == FullScreenMode.Windowed);
        _vsyncToggle.SetIsOnWithoutNotify(QualitySettings.vSyncCount > 0);
        AudioManager.MasterVolume = _currentData.MasterVolume;
        _masterVolumeSlider.SetValueWithoutNotify(AudioManager.MasterVolume);
        if (_dropdownFactory == null)
        {
            _dropdownFactory = new SpawnFactory<FactoryItemBehaviour>(_dropDownPrefab, _dropdownPool);
        }
        if (_toggleFactory == null)
        {
            _toggleFactory = new SpawnFactory<FactoryItemBehaviour>(_toggleButtonPrefab, _togglePool);
        }

        var list = CustomCollection.List;

        for (int i = 0; i < list.Count; i++)
        {
            // A control is hired only once per pair. Assigning uiController wires the control to
            // the pair through the property setter.
            if (list[i].uiController == null)
            {
                FactoryItemBehaviour controller = null;
                // A pair with no option labels is treated as a boolean and gets a toggle;
                // otherwise it gets a dropdown.
                if (list[i].options == null || list[i].options.Count == 0)
                {
                    controller = _toggleFactory.HireItem();
                }
                else
                {
                    controller = _dropdownFactory.HireItem();                    
                }
                controller.transform.SetParent(_customSettingsPanel, false);
                controller.GetComponent<UI_LabelReference>().SetText(list[i].Name);
                list[i].uiController = controller;
            }
            // Rows stack 28 units apart going down, and dropdowns are shifted 90 units right. For
            // example, the third pair (i = 2) sits at y = -56.
            list[i].uiController.GetComponent<RectTransform>().anchoredPosition = new Vector2((list[i].options == null || list[i].options.Count == 0 ? 0f : 90f), i * -28f);
        }
        _userNameText.text = BackendManager.Username;
    }

    /// <summary>
    /// Shows only the tab at index and resizes the parent to that tab's height. An index outside
    /// the range hides every tab and leaves the height unchanged.
    /// </summary>
    public void SwitchTab(int index)
    {
        for (int i = 0; i < _tabsParent.childCount; i++)
        {
            if (i == index)
            {
                _tabsParent.GetChild(i).gameObject.SetActive(true);
                _tabsParent.GetComponent<RectTransform>().SetHeight(_tabsParent.GetChild(i).GetComponent<RectTransform>().GetHeight());
            }
            else
            {
                _tabsParent.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Applies the volume live and records it in the shared data, but nothing is written to the
    /// file until Apply or Keep saves.
    /// </summary>
    public void OnLiveMasterVolumeChange(float value)
    {
        AudioManager.MasterVolume = value;
        _currentData.MasterVolume = value;
    }


#endregion
    /// <summary>
    /// A named integer setting that JsonUtility serializes by its public fields Name, Value and
    /// options; the callback event and UI controller are not saved. Value is an index for dropdowns
    /// and 0/1 for toggles.
    /// </summary>
    [Serializable]
    public class SettingPair
    {
        public string Name;
        public int Value;

        public SettingPair(string name, int value, Action<int> callback = null)
        {
            Name = name;
            Value = value;
            if (callback != null)
            {
                AddToCallbackEvent(callback);
            }
        }

        /// <summary>
        /// An empty list marks the pair as a toggle; a filled list makes it a dropdown with these
        /// labels.
        /// </summary>
        public List<string> options = new List<string>();
        public void SetOptions(string[] options)
        {
            this.options.Clear();
            for (int i = 0; i < options.Length; i++)
            {
                this.options.Add(options[i]);
            }
        }


        private event Action<int> OnCallback;

        /// <summary>
        /// Removing the delegate first keeps the same delegate from being added twice, so repeated
        /// GetSetting calls with one callback fire it only once.
        /// </summary>
        public void AddToCallbackEvent(Action<int> callback)
        {
            OnCallback -= callback;
            OnCallback += callback;
        }


        private FactoryItemBehaviour _uiController;
        public FactoryItemBehaviour uiController
        {
            get { return _uiController; }
            // Assigning a controller sets it up from the current Value and adds a change listener
            // to it.
            set
            {
                _uiController = value;
                if (options == null || options.Count == 0)
                {
                    SetupBool(_uiController);
                }
                else
                {
                    SetupDropDown(_uiController);
                }
            }
        }

        /// <summary>
        /// Shows a Value of 1 as on without firing the listener.
        /// </summary>
        private void SetupBool(FactoryItemBehaviour controller)
        {
            var comp = controller.GetComponent<Toggle>();
            comp.SetIsOnWithoutNotify(Value == 1);
            comp.onValueChanged.AddListener((a) => ToggleValueChanged(comp));
        }

        /// <summary>
        /// The callback runs before Value is updated, so during the callback the pair still holds
        /// the previous value.
        /// </summary>
        private void ToggleValueChanged(Toggle comp)
        {
            int a = comp.isOn ? 1 : 0;
            OnCallback?.Invoke(a);
            Value = a;
        }

        private void SetupDropDown(FactoryItemBehaviour controller)
        {
            var comp = controller.GetComponent<TMP_Dropdown>();
            comp.ClearOptions();
            comp.AddOptions(options);
            // Value is used directly as the selected index.
            comp.SetValueWithoutNotify(Value);
            comp.onValueChanged.AddListener((a) => DropdownValueChanged(comp));
        }

        private void DropdownValueChanged(TMP_Dropdown comp)
        {
            int a = comp.value;
            OnCallback?.Invoke(a);
            Value = a;
        }

        /// <summary>
        /// Clamps into the option range and applies the index as if it were chosen in the UI,
        /// without moving any dropdown. Example: with three options, an index of 7 becomes 2.
        /// </summary>
        public void ForceTempIndexValueChange(int index)
        {
            index = Mathf.Clamp(index, 0, options.Count - 1);
            OnCallback?.Invoke(index);
            Value = index;
        }
    }
}
