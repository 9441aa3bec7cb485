/*
 * Provides a Unity editor window that publishes a creature mod to mod.io, either as a new
 * submission or as an update to one already online. OnEnable creates a fresh ModIoMod filled with
 * ExportTemplate defaults, and PassData then copies the mini's name, screenshot, id, file path and
 * tag lists into it. Each OnGUI pass draws the destination picker and then the mod.io panel. That
 * panel stops at login or terms until the user is authenticated, then draws the new-mod form or
 * the per-section update panels according to ModIoMod.CurrentState. The static helpers for file
 * preparation, login UI, tag chips and tag names need no window instance.
 */
using System;
using System.Threading.Tasks;
using UnityEditor;
using System.Linq;
using ModIO;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using UnityEngine.Networking;
using SysPath = System.IO.Path;


public class Publisher : EditorWindow
{
    /// <summary>
    /// True when the user has chosen a custom logo file instead of the screenshot; LogoSelector
    /// keeps it and the logo texture in step.
    /// </summary>
    bool _showLogoOverride = false;
    /// <summary>
    /// Holds the last picked logo path, so the file field shows it on every later repaint.
    /// </summary>
    string _logoFilePath = "";
    /// <summary>
    /// Text typed into the "Link" field of the new-mod form; it is only read when Load is pressed.
    /// </summary>
    string _existingModLink = "";


    /// <summary>
    /// Replaced on every OnEnable, so edits made in the form do not survive the window being
    /// disabled and enabled again.
    /// </summary>
    private ModIoMod _modIoMod;
    /// <summary>
    /// Kept after PassData so LogoSelector can put the screenshot back when the custom logo is
    /// switched off.
    /// </summary>
    CreatureModSceneTools _tools;

    /// <summary>
    /// Indexed by the RemoteDestination value, so the order must match the enum: index 0 (None) is
    /// a blank entry and index 1 is ModIo.
    /// </summary>
    public static readonly string[] UPLOAD_DESTINATION_TEXTS = new string[] { "", "mod.io" };
    public enum RemoteDestination { None, ModIo }
    RemoteDestination _selectedDestination;

    private Vector2 _scrollPos;

    private static GUISkin _skin;
    /// <summary>
    /// Loads the skin lazily on first use and caches it; if the resource is missing, the field
    /// stays null and the load is tried again on the next access.
    /// </summary>
    public static GUISkin Skin
    {
        get
        {
            if (_skin == null)
            {
                _skin = Resources.Load<GUISkin>("Skin/TaleweaverSkin");
            }

            return _skin;
        }
    }

    /// <summary>
    /// Static reference to the open window, set in OnEnable and used by the upload and login calls
    /// that need a window to work with.
    /// </summary>
    public static EditorWindow Window;

    void OnGUI()
    {
        // The finally block ends the scroll view even if drawing throws, so the layout Begin/End
        // calls stay paired.
        try
        {
            _scrollPos = GUILayout.BeginScrollView(_scrollPos);

            DrawPublisher();
        }
        finally
        {
            GUILayout.EndScrollView();
        }
    }

    void OnEnable()
    {
        // A new ModIoMod starts from the template texts and version; PassData fills in the
        // mini-specific fields afterwards.
        _modIoMod = new ModIoMod();

        _modIoMod.ProfileDetails.description = ExportTemplate.Description;
        _modIoMod.ProfileDetails.homepage_url = ExportTemplate.Homepage;

        _modIoMod.ModFile.version = ExportTemplate.InitialVersion;
        _modIoMod.ModFile.changelog = ExportTemplate.InitialChangelog;

        _selectedDestination = TaleWeaverSettings.DefaultPublishDestination;

        // GetWindow returns the open Publisher window, or creates one if there is none, and stores
        // it in the shared static.
        Window = GetWindow<Publisher>();
    }

    /// <summary>
    /// Must run after OnEnable, because it writes into the _modIoMod created there; the tools are
    /// taken by ref but only the reference is stored.
    /// </summary>
    public void PassData(ref CreatureModSceneTools tools)
    {
        _modIoMod.AssetType = ModIoMod.AvailableAssetTypes.Creature;

        _tools = tools;

        // fill all data into the upload structure
        _modIoMod.ProfileDetails.name = _tools.DisplayName;
        // The screenshot becomes the default logo; LogoSelector can clear it or swap it for a
        // custom file.
        _modIoMod.ProfileDetails.logo = _tools.ScreenshotTexture;

        _modIoMod.LocalContentId = _tools.Id;
        _modIoMod.ModFilePath = _tools.LastFilePath;

        // ContentFlags are in a separate list to categorize logically, then merged for actual upload
        _modIoMod.ContentFlags = _tools.ContentFlags;

        // TSTS base game Tags can be added directly from the Draft Mini
        _modIoMod.TsTags = _tools.Tags;

        _modIoMod.CustomTags = _tools.CustomTags;

        // Runs last so the key/value pairs are built from the content flags, base tags and custom
        // tags set just above.
        _modIoMod.ConvertTagsToKvp();
    }

    /// <summary>
    /// Copies the mod file into a new temp directory as root.tsMod and returns that directory, or
    /// "" when no temp dir can be made or the copy fails.
    /// </summary>
    public static string PrepareModFiles(string filePath)
    {
        // Hard assertion: the source file must exist before anything is copied.
        Bounce.BDebug.AssertHard(File.Exists(filePath));

        Bounce.IO.FileUtilities.GetTempDirResult result = Bounce.IO.FileUtilities.TryGetTempDir(out string modTempDir);
        switch (result)
        {
            case Bounce.IO.FileUtilities.GetTempDirResult.Success:
                string modFile = Path.Combine(modTempDir, "root.tsMod");
                try
                {
                    // File.Copy is called without overwrite, so an existing root.tsMod in the temp
                    // dir throws and is reported through the dialog below.
                    File.Copy(filePath, modFile);
                }
                catch (Exception e)
                {
                    EditorUtility.DisplayDialog("ERROR!", "Failed to copy the mod file to the working directory.\n" + e, "Ok");
                    return "";
                }

                // Returns the directory, not the file path, so the caller gets the folder that
                // holds root.tsMod.
                return SysPath.GetDirectoryName(modFile);
            case Bounce.IO.FileUtilities.GetTempDirResult.ErrorLimitExceeded:
            case Bounce.IO.FileUtilities.GetTempDirResult.ErrorEmptyMaskFilename:
                return "";
            // Any result value not handled above is treated as a programming error rather than a
            // silent failure.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void DrawPublisher()
    {
        // START PICKER
        ToolkitStyles.LabelDropdown("Destination", UPLOAD_DESTINATION_TEXTS, (int)_selectedDestination,
            (obj) => { _selectedDestination = (RemoteDestination)obj; });

        // switch for selected platform
        switch (_selectedDestination)
        {
            case RemoteDestination.None:
                // Falls back to mod.io the first time; the ModIo panel is drawn on the next OnGUI
                // pass, not in this one.
                _selectedDestination = RemoteDestination.ModIo; // Haven't specified the destination yet
                break;
            case RemoteDestination.ModIo:
                ModIoUploadUI();
                break;
        }
    }

    /// <summary>
    /// Returns null when the file does not exist.
    /// </summary>
    public static Texture2D LoadImageIntoTexture(string path)
    {
        if (File.Exists(path))
        {
            // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded image's
            // own dimensions.
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(path));
            return texture;
        }

        return null;
    }

    void ModIoUploadUI()
    {
        // Uses the static window reference for every call that needs a window.
        EditorWindow window = Window;

        // Nothing below is drawn until ModIoUserUI reports an authenticated user; otherwise it has
        // already drawn the terms or login UI.
        if (!ModIoUserUI(window))
            return;

        // With no mod loaded yet, a remote id cached for this mini's local id turns the session
        // into an update of that mod.
        if ((_modIoMod.CurrentState == ModIoMod.State.NewMod ||
             _modIoMod.CurrentState == ModIoMod.State.FailedNewMod) &&
            RemoteIdCache.GetRemoteId(_modIoMod.LocalContentId, RemoteDestination.ModIo,
                out string remoteIdString))
            // if we haven't loaded anything yet (disregarding a failed upload)
        {
            // For example, a cached "12345" loads mod 12345; an empty or non-numeric string fails
            // TryParse and only logs a warning.
            if (long.TryParse(remoteIdString, out long remoteId)) // if the remote id is valid and not empty
            {
                _modIoMod.LoadExistingMod(remoteId, window);
            }
            else
            {
                Debug.LogWarning("Failed to parse the cached remote ID for mod.io: " + remoteIdString);
            }
        }

        switch (_modIoMod.CurrentState)
        {
            case ModIoMod.State.NewMod:
            case ModIoMod.State.FailedNewMod:
            case ModIoMod.State.FailedExistingMod:
                // A failed load of an existing mod lands here too, so the user can retry with a
                // link or upload as new.
                GUILayout.Label("UPDATE EXISTING SUBMISSION", EditorStyles.centeredGreyMiniLabel);
                GUILayout.BeginHorizontal();
                _existingModLink =
                    ToolkitStyles.LabelTextField(
                        new GUIContent("Link ⓘ", "If this mini has already been uploaded, enter the mod.io URL of it here to update the existing submission instead of uploading a new one."),
                        _existingModLink);
                if (ToolkitStyles.Button("Load", GUILayout.ExpandWidth(false)))
                {
                    // The typed link is passed as is, together with the user id; the user id falls
                    // back to 0 when no user profile is loaded.
                    _modIoMod.LoadExistingMod(_existingModLink, ModIoUser.User?.userId ?? 0);
                }
                GUILayout.EndHorizontal();
                
                GUILayout.Space(10);
                
                GUILayout.Label("CREATING NEW MOD", EditorStyles.centeredGreyMiniLabel);

                GUILayout.Space(10);

                BasicInfoSection();

                MediaSection();

                VersionSection();

                GUILayout.BeginHorizontal();
                GUILayout.Label(_modIoMod.UploadProgressMessage);
                // Verification runs every repaint, so the button state and tooltip follow the form
                // as it is edited.
                bool verified = _modIoMod.VerifyRequiredFields(out List<string> missingFields);
                // The Upload button is enabled only while no field is missing and, after the line
                // below, only while CanUpload also allows it.
                GUI.enabled = GUI.enabled && missingFields.Count == 0;
                // The button tooltip lists the gaps; with only the summary missing it would read
                // "Missing data:\n- Summary\n" (field names come from VerifyRequiredFields).
                string missingDataText = verified ? "" : "Missing data:\n";
                foreach (string field in missingFields)
                    missingDataText += $"- {field}\n";
                GUI.enabled = _modIoMod.CanUpload() && GUI.enabled;
                if (ToolkitStyles.Button(new GUIContent("Upload", missingDataText), GUILayout.Width(150)))
                {
                    // Checked again here, so a click cannot start an upload with missing fields
                    // even if enabled state changes between layout and click.
                    if (verified)
                        _modIoMod.Upload();
                }

                // Restores the global GUI state so controls drawn later are not left disabled.
                GUI.enabled = true;
                GUILayout.EndHorizontal();

                if (_modIoMod.CurrentUploadState == ModIoMod.UploadState.Success)
                {
                    // After a successful upload, the mod is reloaded by its id, using ModId(0)
                    // when none is set; faults from the reload are only logged.
                    _modIoMod.LoadExistingMod(_modIoMod.ProfileDetails.modId ?? new ModId(0), ModIoUser.User?.userId ?? 0)
                        .ContinueWith(t =>
                            {
                                Debug.LogError(t.Exception);
                            },
                            TaskContinuationOptions.OnlyOnFaulted);
                }
                else if (_modIoMod.CurrentUploadState == ModIoMod.UploadState.Failed)
                {
                    // After a failed upload, the mod URL is loaded if possible so the user can
                    // check on the website what reached the server.
                    _modIoMod.EnsureModUrlLoaded(Window);
                    if (_modIoMod.ModUrl != null && ToolkitStyles.Button("View on Website"))
                    {
                        Application.OpenURL(_modIoMod.ModUrl);
                    }
                }

                break;
            case ModIoMod.State.LoadingMod:
                GUILayout.Space(20);
                GUILayout.Label("Loading data of existing mod...");
                break;
            case ModIoMod.State.ExistingMod:
                GUILayout.Space(10);
                GUILayout.Label("UPDATING EXISTING MOD", EditorStyles.centeredGreyMiniLabel);

                GUILayout.Space(10);

                // The Website and Refresh buttons appear only once the mod URL is known.
                if (_modIoMod.ModUrl != null)
                {
                    GUILayout.BeginHorizontal();
                    if (ToolkitStyles.Button("View on Website"))
                        Application.OpenURL(_modIoMod.ModUrl);
                    if (ToolkitStyles.Button("Refresh", GUILayout.ExpandWidth(false)))
                    {
                        // Refresh reloads the profile from the server by its current id, which
                        // replaces the locally shown data.
                        _modIoMod.LoadExistingMod(_modIoMod.ProfileDetails.modId ?? new ModId(0), ModIoUser.User?.userId ?? 0)
                            .ContinueWith(t =>
                                {
                                    Debug.LogError(t.Exception);
                                },
                                TaskContinuationOptions.OnlyOnFaulted);
                    }

                    GUILayout.EndHorizontal();
                }

                // Each help box below has its own button and sends only its own section to the
                // server.
                EditorGUILayout.LabelField("Each section is updated independently.");

                GUILayout.BeginVertical(EditorStyles.helpBox);
                BasicInfoSection(false);
                if (ToolkitStyles.Button("Update Info"))
                {
                    // Sends only the basic profile fields; faults are logged to the console rather
                    // than surfaced in the window.
                    _modIoMod.UpdateProfile(window).ContinueWith(t =>
                        {
                            Debug.LogError(t.Exception);
                        },
                        TaskContinuationOptions.OnlyOnFaulted);
                }

                GUILayout.EndVertical();

                GUILayout.Space(15);

                GUILayout.BeginVertical(EditorStyles.helpBox);
                MediaSection(false);
                // Update Media is enabled when a logo update is requested and a logo is set, or
                // when a gallery update is requested; for example, logo update on with no logo
                // chosen and gallery update off disables it.
                if (!_modIoMod.ShouldUpdateLogo || _modIoMod.ProfileDetails.logo == null)
                {
                    if (!_modIoMod.ShouldUpdateMedia)
                        GUI.enabled = false;
                }

                if (ToolkitStyles.Button("Update Media"))
                {
                    // Sends only the logo and gallery changes chosen in MediaSection.
                    _modIoMod.UpdateMedia(window).ContinueWith(t =>
                        {
                            Debug.LogError(t.Exception);
                        },
                        TaskContinuationOptions.OnlyOnFaulted);
                }

                // Re-enables the GUI after the media button, which may have been disabled above.
                GUI.enabled = true;
                GUILayout.EndVertical();

                GUILayout.Space(15);

                GUILayout.BeginVertical(EditorStyles.helpBox);
                // Passing true draws the "VERSION INFO" heading, as in the new-mod form.
                VersionSection(true);
                TagsSection(false);
                if (ToolkitStyles.Button("Update Mod File & Search Tags"))
                {
                    // Uploads the mod file together with the current tag set, passing an empty
                    // string as the second argument.
                    _modIoMod.UpdateMod(window, "").ContinueWith(t =>
                        {
                            Debug.LogError(t.Exception);
                        },
                        TaskContinuationOptions.OnlyOnFaulted);
                }

                GUILayout.EndVertical();
                GUILayout.BeginHorizontal();
                GUILayout.Label(_modIoMod.UploadProgressMessage);
                GUILayout.FlexibleSpace();
                // Shows progress as a whole percent; a Progress of 0.456 becomes 45.6, which
                // rounds to 46 and shows "46%". Nothing is shown while no progress object exists.
                GUILayout.Label(_modIoMod.Progress == null ? "" : (Math.Round(_modIoMod.Progress.Progress * 100)) + "%");
                GUILayout.EndHorizontal();

                break;
        }


        GUILayout.Space(6);
    }

    /// <summary>
    /// Replaces TsTags with two fixed creature tags looked up by text; the lookups throw if either
    /// key is absent from Tags.CreatureTagTexts.
    /// </summary>
    void InsertMockData()
    {
        NGuid[] ar = new NGuid[]
        {
            Tags.CreatureTagTexts["dragonfolk"],
            Tags.CreatureTagTexts["kobold"]
        };

        _modIoMod.TsTags = ar.ToList<NGuid>();
    }

    /// <summary>
    /// initialUpload picks the wording and behaviour: on a new mod, names and summaries are marked
    /// required and collections are always allowed; on an update, the user can toggle collections.
    /// </summary>
    void BasicInfoSection(bool initialUpload = true)
    {
        EditorGUILayout.LabelField("BASIC INFO", EditorStyles.centeredGreyMiniLabel);

        string nameLabel = "Name ⓘ";
        string nameHint = "Required";
        string summaryLabel = "Summary ⓘ";
        string summaryHint = "Required, minimum 10 characters";
        string descriptionLabel = "Description ⓘ";
        string descriptionHint = "HTML formatting allowed, maximum 50k characters";
        string visibilityLabel = "Upload Publicly";
        string communityOptionsLabel = "Allow Collections";
        string communityOptionsHint = "Enabling this allows this submission to be added to collections";
        string homepageLabel = "Homepage URL";
        string homepageHint = "Link to a website for this mod or yourself/your team";
        if (!initialUpload)
        {
            nameLabel = "Name";
            nameHint = "";
            summaryLabel = "Summary ⓘ";
            summaryHint = "Minimum 10 characters";
            visibilityLabel = "Publicly visible";
        }

        _modIoMod.ProfileDetails.name = ToolkitStyles.LabelTextField(new GUIContent(nameLabel, nameHint), _modIoMod.ProfileDetails.name);
        _modIoMod.ProfileDetails.summary = ToolkitStyles.LabelTextField(new GUIContent(summaryLabel, summaryHint), _modIoMod.ProfileDetails.summary);
        _modIoMod.ProfileDetails.description = ToolkitStyles.LabelTextArea(new GUIContent(descriptionLabel, descriptionHint), _modIoMod.ProfileDetails.description,  GUILayout.ExpandHeight(true), GUILayout.MinHeight(60), GUILayout.MaxHeight(500));
        _modIoMod.ProfileDetails.homepage_url = ToolkitStyles.LabelTextField(new GUIContent(homepageLabel, homepageHint), _modIoMod.ProfileDetails.homepage_url);
        // A visibility that was never set is shown and stored as public.
        _modIoMod.ProfileDetails.visible = ToolkitStyles.LabelToggle(visibilityLabel, _modIoMod.ProfileDetails.visible ?? true);
        if (initialUpload)
        {
            // On a first upload the collections flag is always OR-ed in, with no toggle offered.
            _modIoMod.ProfileDetails.communityOptions = _modIoMod.ProfileDetails.communityOptions | CommunityOptions.AllowCollections;
        }
        else
        {
            if (ToolkitStyles.LabelToggle(new GUIContent(communityOptionsLabel, communityOptionsHint),
                    _modIoMod.ProfileDetails.communityOptions?.HasFlag(CommunityOptions.AllowCollections) ?? true))
            {
                _modIoMod.ProfileDetails.communityOptions = _modIoMod.ProfileDetails.communityOptions | CommunityOptions.AllowCollections;
            }
            else
            {
                _modIoMod.ProfileDetails.communityOptions = _modIoMod.ProfileDetails.communityOptions & ~CommunityOptions.AllowCollections;
            }
        }
        
        // Tags are drawn inside basic info only for new mods; the update view draws them next to
        // the mod file section.
        if (initialUpload)
        {
            TagsSection();
        }

        GUILayout.Space(10);
    }

    /// <summary>
    /// Splits into the upload layout (logo plus gallery) and the update layout, where each part is
    /// changed only behind its own toggle.
    /// </summary>
    void MediaSection(bool initialUpload = true)
    {
        EditorGUILayout.LabelField("MEDIA", EditorStyles.centeredGreyMiniLabel);
        if (initialUpload)
        {
            MediaSectionUpload();
        }
        else
        {
            MediaSectionUpdate();
        }

        GUILayout.Space(10);
    }

    /// <summary>
    /// The toggle is shown checked when no override is active; it drives both _showLogoOverride and
    /// the logo texture.
    /// </summary>
    private void LogoSelector()
    {
        bool shouldUseRenderImage = ToolkitStyles.LabelToggle(new GUIContent("Use Photo as Logo ⓘ", "Uses the photo camera image as main image for upload. If not, select a custom image"), !_showLogoOverride);
        // Acts only when the toggle changes, so the logo is not reset on every repaint.
        if (_showLogoOverride != !shouldUseRenderImage)
        {
            _showLogoOverride = !shouldUseRenderImage;
            if (_showLogoOverride)
            {
                // Switching to a custom logo clears the texture, so the required logo stays
                // missing until a file is picked.
                _modIoMod.ProfileDetails.logo = null;
            }
            else
            {
                _modIoMod.ProfileDetails.logo = _tools.ScreenshotTexture;
            }
        }

        if (_showLogoOverride)
        {
            // FileSelector returns true only when a new file was chosen, so the image is read from
            // disk once per pick, not every frame.
            if (FileSelector(new GUIContent("Logo File ⓘ", "Required"), "Select Logo File", "png,jpg,jpeg", ref _logoFilePath))
            {
                _modIoMod.ProfileDetails.logo = LoadImageIntoTexture(_logoFilePath);
            }
        }
    }
    
    /// <summary>
    /// The gallery list is edited in place and assigned back; in update mode, the names of gallery
    /// files already online are listed underneath.
    /// </summary>
    private void ExtraMediaSelector(bool initialUpload = true)
    {
        _modIoMod.NewGalleryFiles = LabelMultiFileSelector(
            "Gallery Media", "Select files to upload as gallery media", "png,jpg,jpeg",
            _modIoMod.NewGalleryFiles);

        if (!initialUpload)
        {
            string currentGalleryText = "None";
            // An empty online gallery is shown as "None" rather than an empty line.
            if (_modIoMod.CurrentGalleryFileNames.Count > 0)
                currentGalleryText = string.Join(", ", _modIoMod.CurrentGalleryFileNames);
            GUILayout.Label("Currently Online: " + currentGalleryText, Skin.label);
        }
    }

    void MediaSectionUpload()
    {
        LogoSelector();
        
        ExtraMediaSelector();
    }

    void MediaSectionUpdate()
    {
        // Each toggle result is stored on the mod so UpdateMedia and the button enabling above
        // know which parts to replace.
        _modIoMod.ShouldUpdateLogo = ToolkitStyles.LabelToggle(
            new GUIContent("Update Logo? ⓘ", "Whether to update the uploaded logo or keep the old"),
            _modIoMod.ShouldUpdateLogo);
        if (_modIoMod.ShouldUpdateLogo)
            LogoSelector();

        // Per its tooltip, turning on media update with no new files removes the online gallery.
        _modIoMod.ShouldUpdateMedia = ToolkitStyles.LabelToggle(
            new GUIContent("Update Media? ⓘ",
                "Whether to update the uploaded extra media or keep the old. Overwrites previously uploaded media with new. If no new files are selected, just deletes old"),
            _modIoMod.ShouldUpdateMedia);
        if (_modIoMod.ShouldUpdateMedia)
            ExtraMediaSelector(false);
    }

    /// <summary>
    /// Only the heading changes with the flag; the version and changelog fields write straight into
    /// the mod file data.
    /// </summary>
    void VersionSection(bool initialUpload = true)
    {
        string versionLabel = "VERSION INFO";
        if (!initialUpload)
            versionLabel = "MOD FILE";
        EditorGUILayout.LabelField(versionLabel, EditorStyles.centeredGreyMiniLabel);
        _modIoMod.ModFile.version = ToolkitStyles.LabelTextField("Version", _modIoMod.ModFile.version);
        _modIoMod.ModFile.changelog = ToolkitStyles.LabelTextArea("Changelog", _modIoMod.ModFile.changelog,  GUILayout.ExpandHeight(true), GUILayout.MinHeight(60), GUILayout.MaxHeight(120));

        GUILayout.Space(10);
    }

    #region Tag drawing methods

    /// <summary>
    /// Open state of the "Flags &amp; Tags" foldout in the update view; it persists while the
    /// window instance lives.
    /// </summary>
    private bool _categoryTagsOpen;

    /// <summary>
    /// Draws custom tags as chips with a "C" prefix; when the list is empty, shouldShowNone decides
    /// between one "None" chip and nothing.
    /// </summary>
    static void DrawCustomTagListAsChips(List<CustomTag> tags, string label, bool shouldShowNone)
    {
        GUIContent prefixCustom = new GUIContent("C", "Custom created Tag");
        List<CustomChip> customChips = new List<CustomChip>();
        for (int i = 0; i < tags.Count; ++i)
        {
            customChips.Add(new CustomChip(tags[i], null, prefixCustom, null));
        }
        if (label != null)
            GUILayout.Label(label, ToolkitStyles.skin.label);
        if (customChips.Count > 0)
        {
            Chip.DrawChipList(customChips);
        }
        else if (shouldShowNone)
        {
            List<StringChip> noneChip = new List<StringChip>();
            noneChip.Add(new StringChip("None", null));
            Chip.DrawChipList(noneChip);
        }
    }

    /// <summary>
    /// The new-mod view shows only what will be sent; the update view shows current server flags
    /// and tags above the new ones so the user can compare before updating.
    /// </summary>
    private void TagsSection(bool initialUpload = true)
    {
        GUILayout.BeginVertical(EditorStyles.helpBox);
        if (initialUpload)
        {
            // A null flag list is drawn as empty, so the "None" chip appears.
            DrawStringListAsChips(ProcessTagsForDisplay(_modIoMod.ContentFlags ?? new List<NGuid>()), "Flags: ", true, 4);
            // TsTags are derived from Kvp with the content flags passed in, so flags shown on the
            // line above do not need to be listed again.
            DrawStringListAsChips(ProcessTagsForDisplay(_modIoMod.GetTsTags(_modIoMod.Kvp, _modIoMod.ContentFlags)),
                "Tags: ",
                true, 4);
            DrawStringListAsChips(_modIoMod.CustomTags.ConvertAll(x => x.Text), null, false, 4,
                new GUIContent("C", "Custom created Tag"));
        }
        else
        {
            _categoryTagsOpen = EditorGUILayout.Foldout(_categoryTagsOpen, "Flags & Tags");
            if (_categoryTagsOpen)
            {
                // Don't show the current flags if they don't even exist
                if (_modIoMod.ProfileDetails.tags != null)
                    DrawStringListAsChips(ProcessTagsForDisplay(_modIoMod.GetContentFlags()),
                        "Current Flags: ", true, 4);
                DrawStringListAsChips(ProcessTagsForDisplay(_modIoMod.ContentFlags ?? new List<NGuid>()), "New Flags: ", true, 4);

                GUILayout.Space(10);
                
                DrawStringListAsChips(ProcessTagsForDisplay(_modIoMod.GetTsTags(_modIoMod.CurrentKvp, _modIoMod.GetContentFlags())),
                    "Current Tags: ", true, 4);
                // Custom tags online are read back from CurrentKvp entries with the key
                // "customTag".
                DrawStringListAsChips(_modIoMod.CurrentKvp.FindAll(x => x.Key == "customTag").ConvertAll(x => x.Value), null, false, 4,
                    new GUIContent("C", "Custom created Tag"));
                DrawStringListAsChips(ProcessTagsForDisplay(_modIoMod.GetTsTags(_modIoMod.Kvp, _modIoMod.ContentFlags)),
                    "New Tags: ", true, 4);

                // New custom tags come from the local CustomTag list rather than from Kvp.
                DrawCustomTagListAsChips(_modIoMod.CustomTags, null, false);
            }
        }
        
        GUILayout.EndVertical();
    }

    #endregion

    #region mod.io UI code

    static void ModIoTerms(EditorWindow window)
    {
        GUILayout.BeginVertical(EditorStyles.helpBox);

        EditorGUILayout.LabelField("Terms of Use", EditorStyles.centeredGreyMiniLabel);

        GUILayout.Label("We use mod.io to support user generated content in-game. By clicking \"I agree\" you agree to mod.io Terms of Use. Please see the mod.io Privacy Policy on how mod.io processes your personal data." ,EditorStyles.wordWrappedLabel);
        GUILayout.BeginHorizontal();
        if (ToolkitStyles.Button("Terms of Use"))
        {
            Application.OpenURL("https://mod.io/terms");
        }

        if (ToolkitStyles.Button("Privacy Policy"))
        {
            Application.OpenURL("https://mod.io/privacy");
        }

        GUILayout.EndHorizontal();
        if (ToolkitStyles.Button("I agree"))
        {
            ModIoUser.SwitchState(ModIoUser.State.TermsAccepted, window);
        }

        GUILayout.EndVertical();
    }

    /// <summary>
    /// An empty AuthCode means the code has not arrived yet, so only a loading text is shown;
    /// Cancel drops back to NoAuth, which shows the terms again.
    /// </summary>
    static void ModIoLoginUI(EditorWindow window)
    {
        GUILayout.BeginVertical(EditorStyles.helpBox);

        EditorGUILayout.LabelField("Please visit the mod.io connection page by pressing the button below and, in the browser window that opens, enter the following code.", EditorStyles.wordWrappedLabel);
        if (ModIoUser.AuthCode == "")
        {
            GUILayout.Label("Loading Authentication Data...", Skin.label);
        }
        else
        {
            if (ToolkitStyles.Button("Open Link"))
            {
                Application.OpenURL(ModIoUser.AuthUrl);
            }

            GUILayout.BeginHorizontal();
            GUILayout.Label("Code: " + ModIoUser.AuthCode, Skin.label);
            if (ToolkitStyles.Button("Copy Code", GUILayout.ExpandWidth(false)))
            {
                GUIUtility.systemCopyBuffer = ModIoUser.AuthCode;
            }

            GUILayout.EndHorizontal();
        }

        if (ToolkitStyles.Button("Cancel"))
        {
            ModIoUser.SwitchState(ModIoUser.State.NoAuth, window);
        }

        GUILayout.EndVertical();
    }

    /// <summary>
    /// Ensures the user session is set up, then returns true only in the Authenticated state;
    /// otherwise it draws the terms or login step and returns false so callers stop drawing.
    /// </summary>
    public static bool ModIoUserUI(EditorWindow window)
    {
        ModIoUser.EnsureInit(window);

        GUILayout.Space(4);
        if (ModIoUser.CurrentState == ModIoUser.State.Authenticated)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label("Logged in as:", Publisher.Skin.label);
            // if loading the UserProfile fails, the username would be null and the profile unloaded.
            // In that case just show loading to know it is still loading
            GUILayout.Label(ModIoUser.User?.username ?? "Loading...", Publisher.Skin.label);
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }
        else
        {
            GUILayout.Label("Not logged in! Log in with existing mod.io account:");
            // Any state other than TermsAccepted, including NoAuth, shows the terms first.
            if (ModIoUser.CurrentState != ModIoUser.State.TermsAccepted)
            {
                ModIoTerms(window);
            }
            else
            {
                ModIoLoginUI(window);
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Wraps a text area and, when the hint is non-empty, draws it indented by 100 pixels under the
    /// field.
    /// </summary>
    private string LabelTextAreaHinted(string label, string hint, string text, params GUILayoutOption[] options)
    {
        GUILayout.BeginVertical();
        string textArea = ToolkitStyles.LabelTextArea(label, text, options);
        if (!string.IsNullOrEmpty(hint))
        {
            GUILayout.BeginHorizontal();
            GUILayout.Space(100);
            GUILayout.Label(hint, Skin.label, GUILayout.ExpandWidth(true));
            GUILayout.EndHorizontal();
        }

        GUILayout.EndVertical();
        return textArea;
    }

    /// <summary>
    /// Returns the newly picked path, or the old one when the panel is cancelled; the horizontal
    /// group is closed before the early return to keep layout calls paired.
    /// </summary>
    private string LabelFileSelector(string label, string selectorTitle, string allowedExtensions, string path)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label, Skin.label, GUILayout.Width(100));
        GUILayout.TextField(path, EditorStyles.helpBox);
        if (GUILayout.Button("...", GUILayout.ExpandWidth(false)))
        {
            string newPath = EditorUtility.OpenFilePanel(selectorTitle, "", allowedExtensions);

            if (!string.IsNullOrEmpty(newPath))
            {
                Repaint();
                GUILayout.EndHorizontal();
                return newPath;
            }
        }

        GUILayout.EndHorizontal();
        return path;
    }

    /// <summary>
    /// Mutates and returns the same list; OpenFilePanel returns "" on cancel, which is skipped, as
    /// is a path already present.
    /// </summary>
    private List<string> LabelMultiFileSelector(string label, string selectorTitle,
        string allowedExtensions, List<string> paths)
    {
        GUILayout.BeginVertical(EditorStyles.helpBox);
        GUILayout.BeginHorizontal();
        GUILayout.Label(label, Skin.label, GUILayout.Width(100));
        if (ToolkitStyles.Button("Add File", GUILayout.ExpandWidth(false)))
        {
            string newPath = EditorUtility.OpenFilePanel(selectorTitle, "", allowedExtensions);
            if (!paths.Contains(newPath) && newPath != "")
                paths.Add(newPath);
        }

        GUILayout.EndHorizontal();
        GUILayout.Space(3);

        // Removals are collected and applied after the loop, because removing from a List while
        // iterating it with foreach throws.
        List<string> toRemove = new List<string>();
        foreach (string path in paths)
        {
            GUILayout.BeginHorizontal(EditorStyles.helpBox);
            GUILayout.Label(Path.GetFileName(path), Skin.label);
            if (ToolkitStyles.Button("Remove", GUILayout.ExpandWidth(false)))
            {
                toRemove.Add(path);
            }

            GUILayout.EndHorizontal();
        }

        foreach (string remove in toRemove)
        {
            paths.Remove(remove);
        }

        GUILayout.EndVertical();
        return paths;
    }

    /// <summary>
    /// Writes the new path through ref and returns true only when a file was actually chosen; the
    /// horizontal group is closed before the early return.
    /// </summary>
    private bool FileSelector(GUIContent content, string selectorTitle,
        string allowedExtensions, ref string path)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(content, Skin.label, GUILayout.Width(100));
        GUILayout.TextField(path, EditorStyles.helpBox);
        if (GUILayout.Button("...", GUILayout.ExpandWidth(false)))
        {
            string newPath = EditorUtility.OpenFilePanel(selectorTitle, "", allowedExtensions);

            if (!string.IsNullOrEmpty(newPath))
            {
                path = newPath;
                Repaint();
                GUILayout.EndHorizontal();
                return true;
            }
        }

        GUILayout.EndHorizontal();
        return false;
    }

    /// <summary>
    /// columns defaults to int.MaxValue, so the chip list is not capped to a column count unless
    /// the caller gives one.
    /// </summary>
    public static void DrawStringListAsChips(List<string> strings, string label = null, bool shouldShowNone = false, int columns = int.MaxValue, GUIContent prefix = null)
    {
        List<StringChip> chips = new List<StringChip>();
        for (int i = 0; i < strings.Count; ++i)
        {
            chips.Add(new StringChip(strings[i], null, prefix, null));
        }
        if (label != null)
            GUILayout.Label(label, ToolkitStyles.skin.label);
        if (chips.Count > 0)
        {
            GUILayout.BeginVertical();
            Chip.DrawChipList(chips, columns);
            GUILayout.EndVertical();
        }
        else if (shouldShowNone)
        {
            GUILayout.BeginVertical();
            List<StringChip> noneChip = new List<StringChip>();
            noneChip.Add(new StringChip("None", null));
            Chip.DrawChipList(noneChip, columns);
            GUILayout.EndVertical();
        }
    }

    /// <summary>
    /// Transforms a list of tags into a list of their English langauge keywords (if they exist)
    /// </summary>
    public static List<string> ProcessTagsForDisplay(List<NGuid> tags, List<KeyValuePair<string, string>> kvp)
    {
        // Named tags come first, then the values of all "customTag" entries in kvp, in their list
        // order.
        List<string> sTags = ProcessTagsForDisplay(tags);
        List<KeyValuePair<string, string>> customTags = kvp.FindAll(x => x.Key == "customTag");
        sTags.AddRange(customTags.Select(c => c.Value));
        return sTags;
    }

    /// <summary>
    /// Transforms a list of tags into a list of their English langauge keywords (if they exist)
    /// </summary>
    public static List<string> ProcessTagsForDisplay(List<NGuid> tags)
    {
        List<string> sTags = new List<string>();
        foreach (NGuid tag in tags)
        {
            string displayName;
            // Content flags use their flag text with "mature-" removed and hyphens turned into
            // spaces, for example "mature-strong-language" becomes "strong language"; all other
            // tags go through Tags.GetTagString.
            if (Tags.ContentFlags.TryGetValue(tag, out var flag))
            {
                displayName = flag.Text.Replace("mature-", "").Replace("-", " ");
            }
            else
            {
                displayName = Tags.GetTagString(tag);
            }

            sTags.Add(displayName);
        }

        return sTags;
    }

    #endregion
}
