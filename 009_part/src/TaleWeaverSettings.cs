/*
 * Holds the tool's editor settings in static fields, edits them through three small editor windows
 * and some menu items, and persists them as one JSON file in the persistent data folder. The file
 * nests string values under an "exporter" section and a "creatureMod" section. Any edit in a
 * window or menu calls StoreSettings, which rebuilds and rewrites the whole file from the current
 * static values, while Init reads it back through LoadSettings. The retry count also feeds helpers
 * that derive wait times and progress text from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEditor;
using UnityEngine;


public class ExportTemplate : EditorWindow
{
    /// <summary>
    /// These are the defaults shown in the template window until LoadSettings replaces them; each
    /// key missing from the file keeps its default here.
    /// </summary>
    public static string Description = "";
    public static string Homepage = "";
    public static string InitialVersion = "1.0.0";
    public static string InitialChangelog = "Initial Upload";
    public static string UpdateVersion = "";
    public static string UpdateChangelog = "";

    /// <summary>
    /// Runs on each GUI event: each field is compared with its static value, and any difference
    /// updates the value and rewrites the settings file in the same call, so every keystroke that
    /// changes a field is saved.
    /// </summary>
    void OnGUI()
    {
        var saveSettings = false;

        GUILayout.Label("Enter custom default values for fields in the Exporter.");
        var newDescription = ToolkitStyles.LabelTextArea("Description", Description, GUILayout.ExpandHeight(true));
        if (newDescription != Description)
        {
            Description = newDescription;
            saveSettings = true;
        }
        var newHomepage = ToolkitStyles.LabelTextField("Homepage", Homepage);
        if (newHomepage != Homepage)
        {
            Homepage = newHomepage;
            saveSettings = true;
        }
        var newInitialVersion = ToolkitStyles.LabelTextField("Initial Version", InitialVersion);
        if (newInitialVersion != InitialVersion)
        {
            InitialVersion = newInitialVersion;
            saveSettings = true;
        }
        var newInitialChangelog = ToolkitStyles.LabelTextArea("Initial Changelog", InitialChangelog, GUILayout.ExpandHeight(true));
        if (newInitialChangelog != InitialChangelog)
        {
            InitialChangelog = newInitialChangelog;
            saveSettings = true;
        }
        var newUpdateVersion = ToolkitStyles.LabelTextField("Update Version", UpdateVersion);
        if (newUpdateVersion != UpdateVersion)
        {
            UpdateVersion = newUpdateVersion;
            saveSettings = true;
        }
        var newUpdateChangelog = ToolkitStyles.LabelTextArea("Update Changelog", UpdateChangelog, GUILayout.ExpandHeight(true));
        if (newUpdateChangelog != UpdateChangelog)
        {
            UpdateChangelog = newUpdateChangelog;
            saveSettings = true;
        }

        if (saveSettings)
        {
            TaleWeaverSettings.StoreSettings();
        }
    }
}

/// <summary>
/// Window for the retry count; the static value it edits is what GetExpDelay and RetryMessage read.
/// </summary>
public class UploadSettings : EditorWindow
{
    /// <summary>
    /// An entered or stored retry count of -1 is turned into this value.
    /// </summary>
    public static readonly int MAX_RETRIES = 50;
    public static int RetryCount = 0;

    void OnGUI()
    {
        var saveSettings = false;

        // Text that does not parse as an integer is ignored, so the field shows RetryCount again
        // on the next redraw.
        var retryStr = ToolkitStyles.LabelTextField("How often to retry failed upload steps?", RetryCount.ToString());
        if (int.TryParse(retryStr, out var retryInt) && retryInt != RetryCount)
        {
            if (retryInt == -1)
            {
                retryInt = MAX_RETRIES;
            }
            RetryCount = retryInt;
            saveSettings = true;
        }

        if (saveSettings)
        {
            TaleWeaverSettings.StoreSettings();
        }
    }

    /// <summary>
    /// Returns the wait in milliseconds before the next attempt: 2^tries − 1 seconds capped at 60,
    /// or 0 once tries reaches RetryCount. With RetryCount 10, tries 0 gives 0, tries 3 gives 7000,
    /// tries 6 gives 63 capped to 60000, and tries 10 gives 0.
    /// </summary>
    public static int GetExpDelay(int tries)
    {
        if (tries >= RetryCount)
        {
            return 0;
        }
        return Math.Min(((int)Math.Pow(2, tries)) - 1, 60) * 1000;
    }

    /// <summary>
    /// Meant to be appended to another message, hence the leading space; tries 0 with RetryCount 5
    /// gives " Retrying 1/5 times".
    /// </summary>
    public static string RetryMessage(int tries)
    {
        return $" Retrying {tries + 1}/{RetryCount} times";
    }
}

public class CreatureModSettings : EditorWindow
{
    /// <summary>
    /// Both are on until a stored value is loaded.
    /// </summary>
    public static bool ModelAutoScale = true;
    public static bool ModelAutoPosition = true;

    void OnGUI()
    {
        var saveSettings = false;

        GUILayout.Label("Select 3D Model import options");

        var autoScale = ToolkitStyles.LabelToggle("Automatically scale on import", ModelAutoScale);
        if (autoScale != ModelAutoScale)
        {
            ModelAutoScale = autoScale;
            saveSettings = true;
        }

        var autoPosition = ToolkitStyles.LabelToggle("Automatically position on import", ModelAutoPosition);
        if (autoPosition != ModelAutoPosition)
        {
            ModelAutoPosition = autoPosition;
            saveSettings = true;
        }

        if (saveSettings)
        {
            TaleWeaverSettings.StoreSettings();
        }
    }
}

public class TaleWeaverSettings : EditorWindow
{
    /// <summary>
    /// Prefix of every menu path below; the radio button helpers repeat the "None" and "mod.io" sub
    /// paths, and these must match the MenuItem attributes for Menu.SetChecked to find the items.
    /// </summary>
    const string ROOT_MENU_PATH = "TaleSpire/";

    static readonly string SETTINGS_PATH = Path.Combine(Application.persistentDataPath, "TaleWeaverSettings.json");
    /// <summary>
    /// Set only at the end of a load that found the file, so while no file exists every call to
    /// LoadSettings checks for it again.
    /// </summary>
    static bool _loaded = false;

    /// <summary>
    /// Stays None when no settings file exists; a file without an accepted stored value leads to
    /// ModIo instead.
    /// </summary>
    public static Publisher.RemoteDestination DefaultPublishDestination = Publisher.RemoteDestination.None;

    public static void Init()
    {
        LoadSettings();
    }

    static void LoadSettings()
    {
        if (_loaded)
        {
            return;
        }

        if (!File.Exists(SETTINGS_PATH))
        {
            return;
        }

        // Every value is a string; numbers and booleans are parsed from text below, matching how
        // StoreSettings writes them.
        var settings = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(SETTINGS_PATH));

        var foundExportMode = false;

        if (settings.TryGetValue("exporter", out var exportSettings))
        {
            if (exportSettings.TryGetValue("defaultPublishDestination", out var exportModeStr))
            {
                // A stored destination is accepted only if it parses and lies between 0 and the
                // largest value defined in the enum.
                var maxExportModeInt = Enum.GetValues(typeof(Publisher.RemoteDestination)).Cast<int>().Max();
                if (int.TryParse(exportModeStr, out var exportModeInt))
                {
                    if (exportModeInt >= 0 && exportModeInt <= maxExportModeInt)
                    {
                        foundExportMode = true;
                        DefaultPublishDestination = (Publisher.RemoteDestination)exportModeInt;
                    }
                }
                else
                {
                    Debug.Log("Failed to parse default export mode, falling back to none!");
                    DefaultPublishDestination = Publisher.RemoteDestination.None;
                }

                UpdateDefaultExportModeButtons(DefaultPublishDestination);
            }

            if (exportSettings.TryGetValue("templateDescription", out var descriptionStr))
            {
                ExportTemplate.Description = descriptionStr;
            }
            if (exportSettings.TryGetValue("templateHomepage", out var homepageStr))
            {
                ExportTemplate.Homepage = homepageStr;
            }
            if (exportSettings.TryGetValue("templateInitialVersion", out var initialVersionStr))
            {
                ExportTemplate.InitialVersion = initialVersionStr;
            }
            if (exportSettings.TryGetValue("templateInitialChangelog", out var initialChangelogStr))
            {
                ExportTemplate.InitialChangelog = initialChangelogStr;
            }
            if (exportSettings.TryGetValue("templateUpdateVersion", out var updateVersionStr))
            {
                ExportTemplate.UpdateVersion = updateVersionStr;
            }
            if (exportSettings.TryGetValue("templateUpdateChangelog", out var updateChangelogStr))
            {
                ExportTemplate.UpdateChangelog = updateChangelogStr;
            }

            if (exportSettings.TryGetValue("retryCount", out var retryCountStr))
            {
                if (int.TryParse(retryCountStr, out var retryInt))
                {
                    // -1 stands for the maximum, as it does in the upload settings window.
                    if (retryInt == -1)
                    {
                        retryInt = UploadSettings.MAX_RETRIES;
                    }
                    UploadSettings.RetryCount = retryInt;
                }
                else
                {
                    Debug.LogWarning("Found non-integer retry count in stored settings!");
                }
            }
        }

        if (settings.TryGetValue("creatureMod", out var creatureModSettings))
        {
            if (creatureModSettings.TryGetValue("modelAutoScale", out var modelAutoScaleStr))
            {
                // StoreSettings writes bool.ToString(), which gives "True" or "False"; anything
                // other than exactly "True" reads as false.
                CreatureModSettings.ModelAutoScale = modelAutoScaleStr == "True";
            }
            if (creatureModSettings.TryGetValue("modelAutoPosition", out var modelAutoPositionStr))
            {
                CreatureModSettings.ModelAutoPosition = modelAutoPositionStr == "True";
            }
        }

        // Falls back to ModIo when the file had no exporter section, no destination key, or no
        // value inside the accepted range.
        if (!foundExportMode)
        {
            DefaultPublishDestination = Publisher.RemoteDestination.ModIo;
        }
        _loaded = true;
    }

    public static void StoreSettings()
    {
        // Built fresh on each call, so afterwards the file holds exactly the keys written here and
        // nothing else from the earlier file survives.
        var settings = new Dictionary<string, Dictionary<string, string>>();

        settings.TryAdd("exporter", new());
        // The destination is stored as its integer value so LoadSettings can range-check it when
        // reading it back.
        if (!settings["exporter"].TryAdd("defaultPublishDestination", ((int)DefaultPublishDestination).ToString()))
        {
            settings["exporter"]["defaultPublishDestination"] = ((int)DefaultPublishDestination).ToString();
        }
        if (!settings["exporter"].TryAdd("templateDescription", ExportTemplate.Description))
        {
            settings["exporter"]["templateDescription"] = ExportTemplate.Description;
        }
        if (!settings["exporter"].TryAdd("templateHomepage", ExportTemplate.Homepage))
        {
            settings["exporter"]["templateHomepage"] = ExportTemplate.Homepage;
        }
        if (!settings["exporter"].TryAdd("templateInitialVersion", ExportTemplate.InitialVersion))
        {
            settings["exporter"]["templateInitialVersion"] = ExportTemplate.InitialVersion;
        }
        if (!settings["exporter"].TryAdd("templateInitialChangelog", ExportTemplate.InitialChangelog))
        {
            settings["exporter"]["templateInitialChangelog"] = ExportTemplate.InitialChangelog;
        }
        if (!settings["exporter"].TryAdd("templateUpdateVersion", ExportTemplate.UpdateVersion))
        {
            settings["exporter"]["templateUpdateVersion"] = ExportTemplate.UpdateVersion;
        }
        if (!settings["exporter"].TryAdd("templateUpdateChangelog", ExportTemplate.UpdateChangelog))
        {
            settings["exporter"]["templateUpdateChangelog"] = ExportTemplate.UpdateChangelog;
        }
        if (!settings["exporter"].TryAdd("retryCount", UploadSettings.RetryCount.ToString()))
        {
            settings["exporter"]["retryCount"] = UploadSettings.RetryCount.ToString();
        }
        settings.TryAdd("creatureMod", new());
        if (!settings["creatureMod"].TryAdd("modelAutoScale", CreatureModSettings.ModelAutoScale.ToString()))
        {
            settings["creatureMod"]["modelAutoScale"] = CreatureModSettings.ModelAutoScale.ToString();
        }
        if (!settings["creatureMod"].TryAdd("modelAutoPosition", CreatureModSettings.ModelAutoPosition.ToString()))
        {
            settings["creatureMod"]["modelAutoPosition"] = CreatureModSettings.ModelAutoPosition.ToString();
        }
        
        var settingsStr = JsonConvert.SerializeObject(settings, Formatting.Indented);
        // Writes synchronously on every call, and each window change and menu pick triggers a
        // call.
        File.WriteAllText(SETTINGS_PATH, settingsStr);
    }

    /// <summary>
    /// The two Default Destination items act as a radio group: each one sets the value, updates the
    /// checkmarks and saves.
    /// </summary>
    [MenuItem(ROOT_MENU_PATH + "Publisher Settings/Default Destination/None")]
    static void SetDefaultModeNone()
    {
        UpdateDefaultExportMode(Publisher.RemoteDestination.None);
    }

    [MenuItem(ROOT_MENU_PATH + "Publisher Settings/Default Destination/mod.io")]
    static void SetDefaultModeModIo()
    {
        UpdateDefaultExportMode(Publisher.RemoteDestination.ModIo);
    }

    /// <summary>
    /// Opens or focuses the single window of that type under the given title.
    /// </summary>
    [MenuItem(ROOT_MENU_PATH + "Publisher Settings/Templates")]
    public static void OpenExporterTemplate()
    {
        GetWindow<ExportTemplate>("Publisher Default Values");
    }

    [MenuItem(ROOT_MENU_PATH + "Publisher Settings/Upload Settings")]
    public static void OpenUploadSettings()
    {
        GetWindow<UploadSettings>("Upload Settings");
    }

    [MenuItem(ROOT_MENU_PATH + "Model Import Settings")]
    public static void OpenCreatureModSettings()
    {
        GetWindow<CreatureModSettings>("Model Import Settings");
    }

    static void UpdateDefaultExportMode(Publisher.RemoteDestination mode)
    {
        DefaultPublishDestination = mode;
        UpdateDefaultExportModeButtons(mode);
        StoreSettings();
    }
    /// <summary>
    /// Clears both checkmarks so the following update leaves at most one item checked.
    /// </summary>
    static void ResetExportModeRadioButtons()
    {
        const string defaultModeMenuPath = ROOT_MENU_PATH + "Publisher Settings/Default Destination/";
        Menu.SetChecked(defaultModeMenuPath + "None", false);
        Menu.SetChecked(defaultModeMenuPath + "mod.io", false);
    }
    static void UpdateDefaultExportModeButtons(Publisher.RemoteDestination mode)
    {
        const string defaultModeMenuPath = ROOT_MENU_PATH + "Publisher Settings/Default Destination/";
        ResetExportModeRadioButtons();
        // A destination other than None or ModIo leaves no item checked.
        switch (mode)
        {
            case Publisher.RemoteDestination.None:
                Menu.SetChecked(defaultModeMenuPath + "None", true);
                break;
            case Publisher.RemoteDestination.ModIo:
                Menu.SetChecked(defaultModeMenuPath + "mod.io", true);
                break;
            default:
                break;
        }
    }
}
