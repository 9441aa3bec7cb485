/*
 * Provides a Unity editor window that lists the signed-in user's mod.io submissions, lets them be
 * searched, paged and selected, and pushes edits to each selected one. The nested static fetcher
 * owns the search filter, the fetched mods and a parallel list of selection flags, and reloads
 * only after something marks it dirty. Each OnGUI pass draws the header, the mod cards and the
 * footer, then moves a per-mod update state machine one step forward based on that mod's upload
 * state. When flags or tags are replaced, each mod's file is downloaded, loaded into the open
 * creature editor, saved to a temp folder and re-uploaded before its profile is sent; otherwise
 * only the profile is sent. The creature editor window must already be open when this window is
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bounce.IO;
using Bounce.Unmanaged;
using ModIO;
using UnityEditor;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class BulkUpdater : EditorWindow
{
    public static GUISkin Skin
    {
        get
        {
            // Loads the skin on first use; if the resource is missing the field stays null and the
            // load is tried again on the next access.
            if (_skin == null) _skin = Resources.Load("Skin/TaleweaverSkin") as GUISkin;
            return _skin;
        }
    }

    /// <summary>
    /// Starts at the enum's default value, and nothing below the dropdown is drawn until mod.io is
    /// chosen.
    /// </summary>
    private Publisher.RemoteDestination _selectedDestination;
    private Vector2 _scrollPos;
    private static GUISkin _skin;
    private CreatureEditorWindow _creatureWindow;

    /// <summary>
    /// The Type dropdown index is cast straight to AvailableAssetTypes, so this order has to follow
    /// the enum's values.
    /// </summary>
    private static readonly string[] ASSET_TYPE_STRINGS = new string[]
    {
        ModIoMod.AvailableAssetTypes.Creature.ToString(), ModIoMod.AvailableAssetTypes.Slab.ToString()
    };

    /// <summary>
    /// Index 0 and 1 here match the values SetSortOption and GetSortOption map to Name and
    /// DateSubmitted.
    /// </summary>
    private static readonly string[] SORT_OPTIONS = new string[] { "Name", "Date" };

    /// <summary>
    /// Cast by index to SelectionOption, so the order must follow that enum.
    /// </summary>
    private static readonly string[] SELECTION_OPTION_TEXTS = new string[]
    {
        "None", "All", "All Without Content Flags", "All Without Tags", "Custom"
    };

    /// <summary>
    /// Copied from the creature editor in InitContentFlags with every state forced to No, so
    /// replacing flags starts from an all-No choice.
    /// </summary>
    private Dictionary<NGuid, (GUIContent flagName, ToolkitStyles.RadioBoolState state)> _contentFlagUiStates = new();
    private bool _flagSelectionOpen = true;
    /// <summary>
    /// Filled by the creature editor's flag UI from the states above; each updated mod and the
    /// scene tools get their own copy of it.
    /// </summary>
    private List<NGuid> _contentFlags = new();

    private string _changelog = "";
    private string _version = "";

    /// <summary>
    /// Shared with the async helpers and the static fetcher so they can repaint and pass the window
    /// to mod calls after awaits.
    /// </summary>
    private static EditorWindow _window;

    private string _searchText = "";
    private bool _addNewFlags = false;
    private bool _addNewTags = false;
    /// <summary>
    /// Set from the flag UI's return value and read by the footer to block a flag replacement while
    /// any flag is unset; it keeps its last value while the foldout is closed.
    /// </summary>
    private bool _hasUnsetFlags;

    private TagQuestionnaire _questionnaire;

    /// <summary>
    /// Idle until the footer button starts a run, Done after the last selected mod, and back to
    /// Idle when a run is cancelled.
    /// </summary>
    private UpdateStatus _updateStatus = UpdateStatus.Idle;
    /// <summary>
    /// Counts failed mods in the current run; not cleared on cancel, only when a new run starts.
    /// </summary>
    private int _errorCount = 0;
    /// <summary>
    /// Counts selected mods already handled, failures included, and is compared with NrSelected to
    /// end the run.
    /// </summary>
    private int _updateCount = 0;
    /// <summary>
    /// Index into the fetcher's Mods and Selection lists of the mod being processed; unselected
    /// entries are stepped over one per pass.
    /// </summary>
    private int _updateIndex = 0;
    /// <summary>
    /// Guards against queueing several delayed advances while OnGUI keeps running during the delay.
    /// </summary>
    private bool _isWaitingForNextMod = false;
    private bool _isWaitingForRefresh = false;
    /// <summary>
    /// Download started in the Idle step and polled in the Downloading step; only one mod is
    /// handled at a time, so one field is enough.
    /// </summary>
    private Task<Stream> _modFileTask;
    private Stream _modFileStream;
    /// <summary>
    /// Makes the Success step send the profile exactly once after a file upload before moving to
    /// the next mod.
    /// </summary>
    private bool _hasUpdatedModProfile = false;
    private ModIoMod.AvailableAssetTypes _selectedAssetType = ModIoMod.AvailableAssetTypes.Creature;
    private int _selectedSortOption = 0;
    private SelectionOption _selectionOption = SelectionOption.None;

    [MenuItem("TaleSpire/Bulk Updater")]
    private static void Init()
    {
        GetWindow<BulkUpdater>("Bulk Updater");
    }

    /// <summary>
    /// Needs an open creature editor; without one it returns early and leaves the editor reference
    /// and questionnaire null, and DrawContent then shows a notice instead of the list.
    /// </summary>
    private void OnEnable()
    {
        _window = this;
        if (!HasOpenInstances<CreatureEditorWindow>()) return;
        _creatureWindow = GetWindow<CreatureEditorWindow>();
        InitContentFlags();
        _questionnaire = new TagQuestionnaire(DbContentKind.Creature);
    }

    private void OnGUI()
    {
        try
        {
            DrawUpdater();
        }
        catch (ExitGUIException)
        {
            // Unity throws this to abort a GUI pass on purpose, so it must pass through rather
            // than be logged.
            throw;
        }
        catch (Exception e)
        {
            // Only an exact ArgumentException is downgraded to a warning; subclasses still go to
            // the error branch because the type is compared, not tested with is.
            if(e.GetType() == typeof(ArgumentException)) Debug.LogWarning("Encountered argument exception in updater: " + e);
            else Debug.LogError("Encountered exception in updater: " + e);
        }
    }

    /// <summary>
    /// The tuples are value types, so each one is read, changed and written back under its key;
    /// changing the local copy alone would leave the dictionary untouched.
    /// </summary>
    private void InitContentFlags()
    {
        _contentFlagUiStates = _creatureWindow.GetContentFlagUiStates();
        for (int i = 0; i < _contentFlagUiStates.Keys.Count; i++)
        {
            NGuid contentFlagId = _contentFlagUiStates.Keys.ElementAt(i);
            var tuple = _contentFlagUiStates[contentFlagId];
            tuple.state = ToolkitStyles.RadioBoolState.No;
            _contentFlagUiStates[contentFlagId] = tuple;
        }
    }

    private void DrawUpdater()
    {
        // Upload destination selector:
        ToolkitStyles.LabelDropdown("Destination", Publisher.UPLOAD_DESTINATION_TEXTS, (int)_selectedDestination,
            obj => { _selectedDestination = (Publisher.RemoteDestination)obj; });

        switch (_selectedDestination)
        {
            case Publisher.RemoteDestination.None:
            {
                break;
            }
            case Publisher.RemoteDestination.ModIo:
            {
                // The user UI returns false until a mod.io session can be used, and nothing else
                // is drawn in that case.
                if (!Publisher.ModIoUserUI(_window)) return;
                if (ModIoUser.User == null) return;
                // Called every pass, but it only builds the filter the first time and marks the
                // fetcher dirty once.
                ModIoFetcher.Init();
                DrawHeader();
                DrawContent();
                DrawFooter();
                break;
            }
        }
    }

    /// <summary>
    /// Applies a bulk choice to every fetched entry; Custom only records the option, since single
    /// toggles in the cards set it.
    /// </summary>
    private void ChangedBulkSelection(object obj)
    {
        _selectionOption = (SelectionOption)obj;
        switch (_selectionOption)
        {
            case SelectionOption.All:
                for (int i = 0; i < ModIoFetcher.Selection.Count; i++)
                {
                    ModIoFetcher.SetSelected(i, true);
                }

                break;
            case SelectionOption.None:
                for (int i = 0; i < ModIoFetcher.Selection.Count; i++)
                {
                    ModIoFetcher.SetSelected(i, false);
                }

                break;
            case SelectionOption.AllWithoutFlags:
                for (int i = 0; i < ModIoFetcher.Selection.Count; i++)
                {
                    // A mod counts as having no flags when its list is empty, so such mods are
                    // selected and all others deselected.
                    bool selected = ModIoFetcher.Mods[i].GetContentFlags().Count == 0;
                    ModIoFetcher.SetSelected(i, selected);
                }

                break;
            case SelectionOption.AllWithoutTags:
                for (int i = 0; i < ModIoFetcher.Selection.Count; i++)
                {
                    ModIoMod mod = ModIoFetcher.Mods[i];
                    // Uses the final tag list built from the mod's stored key-value data and
                    // flags, so a mod with only flag-derived tags is not treated as untagged.
                    bool selected = mod.GetFinalTags(mod.CurrentKvp, mod.GetContentFlags()).Count == 0;
                    ModIoFetcher.SetSelected(i, selected);
                }

                break;
        }

        _window.Repaint();
    }

    /// <summary>
    /// Search, selection and data controls are disabled during an update so the list and settings
    /// cannot change under the running loop.
    /// </summary>
    private void DrawHeader()
    {
        GUI.enabled = _updateStatus != UpdateStatus.Updating;
        SearchToolbox();
        SelectionToolbox();
        DataToolbox();
        // Re-enabled before the page switcher, which sets its own enabled state per button.
        GUI.enabled = true;
        PageSwitcher();
    }

    /// <summary>
    /// Sort, Ascending and Page Size only change the filter; results reload when Find, a page
    /// change or a type change marks the fetcher dirty.
    /// </summary>
    private void SearchToolbox()
    {
        GUILayout.BeginVertical(EditorStyles.helpBox);
        GUILayout.BeginHorizontal();
        ToolkitStyles.SmallLabelDropdown("Sort", SORT_OPTIONS, _selectedSortOption,
            obj =>
            {
                _selectedSortOption = (int)obj;
                ModIoFetcher.SetSortOption(_selectedSortOption);
            });

        GUILayout.Space(10f);
        ModIoFetcher.SetAscending(ToolkitStyles.SmallLabelToggle("Ascending", ModIoFetcher.GetAscending()));

        GUILayout.Space(10f);
        string textBoxSetting = ToolkitStyles.SmallLabelTextField("Page Size", ModIoFetcher.GetPageSize().ToString());
        // Text that is not an integer is ignored and the previous page size is shown again on the
        // next pass.
        if (int.TryParse(textBoxSetting, out int textBoxSettingInt))
        {
            ModIoFetcher.SetPageSize(textBoxSettingInt);
        }

        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        string searchButtonSetting = ToolkitStyles.SmallLabelTextField("Name", _searchText);
        // Only a changed phrase rebuilds the filter's search phrases, so redrawing does not clear
        // and re-add the same phrase each pass.
        if (searchButtonSetting != _searchText)
        {
            ModIoFetcher.SetSearchPhrase(searchButtonSetting);
            _searchText = searchButtonSetting;
        }

        GUILayout.Space(10f);
        ToolkitStyles.SmallLabelDropdown("Type", ASSET_TYPE_STRINGS, (int)_selectedAssetType,
            obj =>
            {
                _selectedAssetType = (ModIoMod.AvailableAssetTypes)obj;
                // Changing type replaces the type tag in the filter and reloads at once, unlike
                // the other fields.
                ModIoFetcher.AddAssetTypeFilter(_selectedAssetType);
                ModIoFetcher.SetDirty();
            });

        GUILayout.Space(10f);
        if (ToolkitStyles.Button("Find", GUILayout.ExpandWidth(false)))
        {
            ModIoFetcher.SetDirty();
        }

        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
    }

    private void SelectionToolbox()
    {
        GUILayout.BeginVertical(EditorStyles.helpBox);
        GUILayout.BeginHorizontal();
        ToolkitStyles.SmallLabelDropdown("Select", SELECTION_OPTION_TEXTS, (int)_selectionOption,
            ChangedBulkSelection);

        GUILayout.Space(10f);
        // Flips each entry through SetSelected so NrSelected stays in step; for example 2 of 5
        // selected becomes 3 of 5.
        if (ToolkitStyles.Button("Invert Selection", GUILayout.ExpandWidth(false)))
        {
            for (int i = 0; i < ModIoFetcher.Selection.Count; i++)
            {
                ModIoFetcher.SetSelected(i, !ModIoFetcher.Selection[i]);
            }
        }

        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
    }

    private void DataToolbox()
    {
        // A zero capability mask means the type supports neither flags nor tags, so the whole data
        // box is left out.
        if (ModIoMod.SupportedCapabilities[_selectedAssetType] == 0) return;

        GUILayout.BeginVertical(EditorStyles.helpBox);

        if (ModIoMod.SupportedCapabilities[_selectedAssetType].HasFlag(ModIoMod.TypeCapabilities.ContentFlags))
        {
            GUILayout.BeginHorizontal();
            _addNewFlags = ToolkitStyles.LabelToggle("Replace Flags", _addNewFlags);

            if (_addNewFlags)
            {
                GUILayout.Space(25f);
                // The assignment stores the foldout state and the flag UI is drawn only while it
                // is open.
                if (_flagSelectionOpen = EditorGUILayout.Foldout(_flagSelectionOpen, "Flag Selection"))
                    _hasUnsetFlags = CreatureEditorWindow.DrawContentFlagsUi(_contentFlagUiStates, _contentFlags);

                GUILayout.FlexibleSpace();
            }

            GUILayout.EndHorizontal();
        }
        else
        {
            // Forces the option off for types without flag support so a stale choice cannot
            // trigger file updates.
            _addNewFlags = false;
        }

        if (ModIoMod.SupportedCapabilities[_selectedAssetType].HasFlag(ModIoMod.TypeCapabilities.ContentFlags))
        {

            GUILayout.BeginHorizontal();
            _addNewTags = ToolkitStyles.LabelToggle("Replace Tags", _addNewTags);

            if (_addNewTags)
            {
                GUILayout.Space(25f);
                GUIContent btnContent = new GUIContent(" Add Tags ");
                bool oldEnabled = GUI.enabled;
                if (HasOpenInstances<QuestionnaireTagWindow>())
                {
                    btnContent.tooltip = "Close existing Questionnaire window first!";
                }

                if (ToolkitStyles.Button(" Add Tags ", GUILayout.ExpandWidth(false)))
                {
                    GetWindow<QuestionnaireTagWindow>("Tag Questionnaire");
                    QuestionnaireTagWindow.Questionnaire = _questionnaire;
                }

                GUI.enabled = oldEnabled;

                GUILayout.Space(25f);

                _questionnaire.DrawAllTags();
            }

            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
        }
        else
        {
            _addNewTags = false;
        }

        // Version and changelog apply to the re-uploaded file, which is only produced when flags
        // or tags are replaced.
        if (_addNewFlags || _addNewTags)
        {
            GUILayout.Space(5f);
            _version = ToolkitStyles.LabelTextField("New Version", _version);
            _changelog = ToolkitStyles.LabelTextField("Changelog", _changelog);
        }

        GUILayout.EndVertical();
    }

    private void PageSwitcher()
    {
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        // First and previous are disabled on page 0; the enabled state is then restored for the
        // page label and later buttons.
        if (ModIoFetcher.GetPageIndex() == 0 || _updateStatus == UpdateStatus.Updating) GUI.enabled = false;
        if (ToolkitStyles.Button("<<")) ModIoFetcher.SetPageIndex(0);
        if (ToolkitStyles.Button("<-")) ModIoFetcher.SetPageIndex(ModIoFetcher.GetPageIndex() - 1);
        GUI.enabled = _updateStatus != UpdateStatus.Updating;

        // Shows a 1-based page number and at least 1 as the total, so an empty result reads 1/1.
        GUILayout.Label((ModIoFetcher.GetPageIndex() + 1) + "/" + Math.Max(1, ModIoFetcher.PageCount), Skin.label);
        // Next and last are disabled on the final page, whose index is PageCount - 1.
        if (ModIoFetcher.GetPageIndex() == ModIoFetcher.PageCount - 1 || _updateStatus == UpdateStatus.Updating)
            GUI.enabled = false;
        if (ToolkitStyles.Button("->")) ModIoFetcher.SetPageIndex(ModIoFetcher.GetPageIndex() + 1);
        if (ToolkitStyles.Button(">>")) ModIoFetcher.SetPageIndex(ModIoFetcher.PageCount - 1);
        GUI.enabled = _updateStatus != UpdateStatus.Updating;

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Draws nothing for asset types without content flag support.
    /// </summary>
    private void DrawFlags(ModIoMod mod)
    {
        if (!ModIoMod.SupportedCapabilities[mod.AssetType].HasFlag(ModIoMod.TypeCapabilities.ContentFlags)) return;
        GUILayout.BeginHorizontal();
        GUILayout.Label("Flags:", ToolkitStyles.skin.label);
        Publisher.DrawStringListAsChips(Publisher.ProcessTagsForDisplay(mod.GetContentFlags()));

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Tags come from the mod's stored key-value data and content flags, and the same data is
    /// passed on for display processing.
    /// </summary>
    private void DrawTags(ModIoMod mod)
    {
        if (!ModIoMod.SupportedCapabilities[mod.AssetType].HasFlag(ModIoMod.TypeCapabilities.Tags)) return;
        GUILayout.BeginHorizontal();
        GUILayout.Label("Tags:", ToolkitStyles.skin.label);
        Publisher.DrawStringListAsChips(
            Publisher.ProcessTagsForDisplay(mod.GetTsTags(mod.CurrentKvp, mod.GetContentFlags()), mod.CurrentKvp));

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// The index ties the card to the matching entry in the fetcher's Selection list.
    /// </summary>
    private void DrawModCard(ModIoMod mod, int index)
    {
        GUILayout.BeginHorizontal(EditorStyles.helpBox);
        GUI.enabled = _updateStatus != UpdateStatus.Updating;
        bool selection = GUILayout.Toggle(ModIoFetcher.Selection[index], "", EditorStyles.toggle);
        // A change made by hand switches the bulk dropdown to Custom so it no longer claims All or
        // None.
        if (selection != ModIoFetcher.Selection[index])
        {
            ModIoFetcher.SetSelected(index, selection);
            _selectionOption = SelectionOption.Custom;
        }

        GUILayout.BeginVertical();

        GUILayout.BeginHorizontal();
        if (ToolkitStyles.Button("Open", GUILayout.ExpandWidth(false)))
        {
            Application.OpenURL(mod.ModUrl);
        }

        // Only selected mods get an editable name; the edit goes straight into the profile that
        // UpdateProfile later sends.
        if (ModIoFetcher.Selection[index])
        {
            mod.ProfileDetails.name = GUILayout.TextField(mod.ProfileDetails.name, Skin.textField);
        }
        else
        {
            GUILayout.Label(mod.ProfileDetails.name, Skin.label);
        }

        GUILayout.Space(10f);
        GUILayout.Label(
            String.IsNullOrWhiteSpace(mod.ModFile.version) ? "" : "Version: " + mod.ModFile.version, Skin.label);

        // Find returns a default entry when no key matches, whose blank value hides the label.
        string originalVersion = mod.CurrentKvp.Find(k => k.Key == "_twl_version").Value;
        GUILayout.Label(
            String.IsNullOrWhiteSpace(originalVersion)
                ? new GUIContent("")
                : new GUIContent("TW Version: " + originalVersion,
                    "Which version of TaleWeaver Lite was used to upload this"), Skin.label);

        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.Space(5f);

        GUILayout.BeginHorizontal();
        // The remaining profile fields are editable only for selected mods.
        GUI.enabled = selection;

        mod.ProfileDetails.homepage_url = ToolkitStyles.SmallLabelTextField("Website", mod.ProfileDetails.homepage_url,
            GUILayout.MinWidth(70f), GUILayout.MaxWidth(450f));
        mod.ProfileDetails.visible = ToolkitStyles.SmallLabelToggle("Public", mod.ProfileDetails.visible ?? false);
        // An unset option set is shown as allowing collection additions; the toggle result sets or
        // clears that one bit.
        if (ToolkitStyles.LabelToggle("Allow in Collections",
                !mod.ProfileDetails.communityOptions.HasValue ||
                mod.ProfileDetails.communityOptions.Value.HasFlag(
                    ModIO.CommunityOptions.AllowUserCollectionAdditions)))
        {
            mod.ProfileDetails.communityOptions |= CommunityOptions.AllowUserCollectionAdditions;
        }
        else
        {
            mod.ProfileDetails.communityOptions &= ~CommunityOptions.AllowUserCollectionAdditions;
        }
        GUILayout.EndHorizontal();

        DrawFlags(mod);
        DrawTags(mod);

        GUI.enabled = true;
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Called every pass, but the fetch returns at once unless the fetcher is dirty and not already
    /// loading.
    /// </summary>
    private void DrawContent()
    {
        if (_creatureWindow == null)
        {
            ToolkitStyles.InfoLabel(
                "Creature Editor Panel has to be open for bulk updater to work! Open it and then re-open the bulk updater.");
            return;
        }

        ModIoFetcher.FetchMods();

        _scrollPos = GUILayout.BeginScrollView(_scrollPos, false, false);
        // Mods and Selection are filled together in FetchMods, so index i is valid in both.
        for (int i = 0; i < ModIoFetcher.Mods.Count(); i++)
        {
            DrawModCard(ModIoFetcher.Mods[i], i);
        }

        GUILayout.EndScrollView();
    }

    /// <summary>
    /// The one button both starts and cancels a run, and the text under it reports progress or the
    /// outcome.
    /// </summary>
    private void DrawFooter()
    {
        GUILayout.BeginHorizontal();
        string updateButtonText = "Update Selected Profiles";
        string updateButtonMessage = "";
        if (_updateStatus == UpdateStatus.Updating)
        {
            updateButtonText = "Cancel Updating";
        }
        else if (_addNewFlags)
        {
            updateButtonText = "Update Selected Profiles & Files";
            if (_hasUnsetFlags)
            {
                GUI.enabled = false;
                updateButtonMessage = "All flags need to be set to replace flags!";
            }
        }

        // With nothing selected the button is disabled whatever else applies, and this message
        // replaces any earlier one.
        if (ModIoFetcher.NrSelected == 0)
        {
            GUI.enabled = false;
            updateButtonMessage = "Select at least one submission from the list!";
        }

        if (ToolkitStyles.Button(new GUIContent(updateButtonText, updateButtonMessage)))
        {
            // Cancel resets the position and handled count but keeps the error count; starting
            // resets all three.
            if (_updateStatus == UpdateStatus.Updating)
            {
                _updateStatus = UpdateStatus.Idle;
                _updateIndex = 0;
                _updateCount = 0;
            }
            else
            {
                _updateStatus = UpdateStatus.Updating;
                _updateIndex = 0;
                _updateCount = 0;
                _errorCount = 0;
            }
        }

        GUI.enabled = true;

        GUILayout.Label("Selected " + ModIoFetcher.NrSelected, Skin.label);
        GUILayout.EndHorizontal();

        GUILayout.BeginVertical();

        string messageText = "";
        switch (_updateStatus)
        {
            case UpdateStatus.Updating:
                // The count shown is one-based; with 3 selected and 1 handled it reads "Updating 2
                // of 3".
                if (_updateIndex < ModIoFetcher.Mods.Count)
                {
                    messageText = "Updating " + (_updateCount + 1) + " of " + ModIoFetcher.NrSelected + ": " +
                                  ModIoFetcher.Mods[_updateIndex].UploadProgressMessage;
                }

                break;
            case UpdateStatus.Done:
                if (_errorCount > 0)
                {
                    messageText = "Done updating " + _updateCount + " submissions. Encountered " + _errorCount +
                                  " errors. Some changes may need a bit to apply.";
                }
                else
                {
                    messageText = "Done updating " + _updateCount + " submissions. Some changes may need a bit to apply.";
                }

                break;
        }

        GUILayout.Label(messageText, Skin.label);
        GUILayout.EndVertical();
        // Runs after drawing on every OnGUI call, so the update loop advances one step per call
        // with no timer of its own.
        UpdateLogic();
    }

    /// <summary>
    /// Waits 2 seconds, then moves to the next index and counts the current mod as handled, and
    /// repaints so the next step runs.
    /// </summary>
    private async Task SelectNextModForUpdate()
    {
        // Repeated calls during the delay return here, so one mod advances the index only once.
        if (_isWaitingForNextMod) return;
        _isWaitingForNextMod = true;
        await Task.Delay(2000);
        _updateIndex++;
        _updateCount++;
        _hasUpdatedModProfile = false;
        _isWaitingForNextMod = false;
        _window.Repaint();
    }

    /// <summary>
    /// Waits a second, then forces a reload of the current page; reloading clears every selection
    /// and resets NrSelected.
    /// </summary>
    private async Task EnqueueListRefresh()
    {
        if (_isWaitingForRefresh) return;
        _isWaitingForRefresh = true;
        await Task.Delay(1000);
        ModIoFetcher.SetDirty();
        ModIoFetcher.FetchMods();
        _isWaitingForRefresh = false;
        _window.Repaint();
    }

    /// <summary>
    /// Drives one step for the mod at _updateIndex by reading its upload state; this method itself
    /// only sets the two downloading outcomes, and every other state is read, not written, here.
    /// </summary>
    private void UpdateLogic()
    {
        // While a delayed advance is pending nothing runs, so the finished mod is not processed
        // again.
        if (_isWaitingForNextMod) return;

        bool hasNewData = _addNewFlags || _addNewTags;
        if (_updateStatus == UpdateStatus.Updating)
        {
            // Ends when the list is exhausted or every selected mod is handled; for example with
            // selections at indexes 1 and 4 of 6, the count reaches 2 after index 4 and the run
            // stops there.
            if (_updateIndex >= ModIoFetcher.Mods.Count ||
                _updateCount >= ModIoFetcher.NrSelected)
            {
                _updateStatus = UpdateStatus.Done;
                _updateIndex = 0;
                CreatureEditorWindow.ResetCreature(_creatureWindow.GetTools());

                EnqueueListRefresh().ContinueWith(t => Debug.LogError(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                return;
            }

            // Unselected entries move the index but not the handled count, one entry per call.
            if (!ModIoFetcher.Selection[_updateIndex])
            {
                _updateIndex++;
                return;
            }
            
            // Uploading has no work here; the loop waits until the state changes.
            var uploadState = ModIoFetcher.Mods[_updateIndex].CurrentUploadState;
            switch (uploadState)
            {
                case ModIoMod.UploadState.Uploading: break;
                case ModIoMod.UploadState.Idle:
                {
                    if (_addNewFlags)
                    {
                        // Each mod gets its own copy of the chosen flags, which are then parsed
                        // into tag names and a maturity value that overwrite the profile's tags
                        // and maturity.
                        ModIoFetcher.Mods[_updateIndex].ContentFlags = new List<NGuid>(_contentFlags);
                        ModIoFetcher.Mods[_updateIndex]
                            .ParseContentFlags(out List<string> flagTagNames, out var maturityOptions);
                        ModIoFetcher.Mods[_updateIndex].ProfileDetails.tags = flagTagNames.ToArray();
                        ModIoFetcher.Mods[_updateIndex].ProfileDetails.maturityOptions = (ModIO.MaturityOptions)maturityOptions;
                    }

                    if (_addNewTags)
                    {
                        ModIoFetcher.Mods[_updateIndex].TsTags = _questionnaire.FinalTags;
                        ModIoFetcher.Mods[_updateIndex].CustomTags = _questionnaire.CustomTags;

                        // re-apply flags, just in case some were removed by TagList based on Tags
                        ModIoFetcher.Mods[_updateIndex].ContentFlags = ModIoFetcher.Mods[_updateIndex].GetContentFlags();
                    }

                    // New flags or tags need a new file, so the mod's file is downloaded;
                    // otherwise only the profile edits from the card are sent.
                    if (hasNewData)
                    {
                        ModIoFetcher.Mods[_updateIndex].AssetType = ModIoFetcher.AssetType;
                        _modFileTask = ModIoFetcher.Mods[_updateIndex].DownloadModfile(_window);
                    }
                    else
                    {
                        ModIoFetcher.Mods[_updateIndex].UpdateProfile(_window)
                            .ContinueWith(t => Debug.LogError(t.Exception),
                                TaskContinuationOptions.OnlyOnFaulted);
                    }

                    break;
                }
                case ModIoMod.UploadState.Downloading:
                    // The download task is polled each pass; a task still running leaves the state
                    // unchanged and the repaint brings the next poll.
                    if (_modFileTask.IsCompletedSuccessfully)
                    {
                        ModIoFetcher.Mods[_updateIndex]
                            .SwitchUploadState(ModIoMod.UploadState.DownloadingSuccess);
                        _modFileStream = _modFileTask.Result;
                    }
                    else if (_modFileTask.IsFaulted || _modFileTask.IsCanceled)
                    {
                        Debug.LogWarning("Failed to download mod file: " + _modFileTask.Status);
                        ModIoFetcher.Mods[_updateIndex]
                            .SwitchUploadState(ModIoMod.UploadState.DownloadingFailed);
                    }

                    _window.Repaint();

                    break;
                case ModIoMod.UploadState.DownloadingSuccess:
                {
                    // A completed task with no stream is treated as a failed download.
                    if (_modFileStream == null)
                    {
                        Debug.LogWarning("Data stream is empty");
                        ModIoFetcher.Mods[_updateIndex]
                            .SwitchUploadState(ModIoMod.UploadState.DownloadingFailed);
                        break;
                    }

                    // Rewinds the stream so the creature editor reads the file from its start.
                    _modFileStream.Position = 0;

                    // The downloaded creature replaces what the editor holds; the new data is
                    // applied to it next and it is saved from there.
                    CreatureEditorWindow.LoadCreatureFromStream(_creatureWindow.GetTools(), _modFileStream);

                    UpdateCreatureData(_updateIndex);
                    string dataPath = PrepareModFiles();

                    ModIoFetcher.Mods[_updateIndex].UpdateMod(_window, dataPath)
                        .ContinueWith(t => Debug.LogError(t.Exception),
                            TaskContinuationOptions.OnlyOnFaulted);

                    _window.Repaint();
                    break;
                }
                // After a file upload the first Success sends the profile and sets the guard; the
                // next Success, or the first when only profiles change, moves to the next mod.
                case ModIoMod.UploadState.Success:
                {
                    if (hasNewData && !_hasUpdatedModProfile)
                    {
                        _hasUpdatedModProfile = true;
                        ModIoFetcher.Mods[_updateIndex].UpdateProfile(_window)
                            .ContinueWith(t => Debug.LogError(t.Exception),
                                TaskContinuationOptions.OnlyOnFaulted);
                    }
                    else
                    {
                        // skip to next mod
                        SelectNextModForUpdate().ContinueWith(t => Debug.LogError(t.Exception),
                            TaskContinuationOptions.OnlyOnFaulted);
                    }

                    break;
                }
                // Both failure states count one error and still advance, so one bad mod does not
                // stop the run.
                case ModIoMod.UploadState.DownloadingFailed:
                case ModIoMod.UploadState.Failed:
                {
                    string name = ModIoFetcher.Mods[_updateIndex].ProfileDetails.name;
                    string msg = ModIoFetcher.Mods[_updateIndex].UploadProgressMessage;
                    Debug.LogWarning("Encountered error while updating " + name + ": " + msg);
                    _errorCount++;

                    // skip to next mod
                    SelectNextModForUpdate().ContinueWith(t => Debug.LogError(t.Exception),
                        TaskContinuationOptions.OnlyOnFaulted);

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Writes the replacement data into the editor's scene tools so the saved file carries it, then
    /// stamps the mod file's changelog and version, even when those fields are blank.
    /// </summary>
    private void UpdateCreatureData(int index)
    {
        CreatureModSceneTools tools = _creatureWindow.GetTools();
        if (_addNewFlags)
        {
            tools.ContentFlags = new List<NGuid>(_contentFlags);
        }

        if (_addNewTags)
        {
            tools.QuestionnaireAnswers = _questionnaire.SerializeQuestions();
            tools.QuestionnaireExcludedTags = _questionnaire.ExcludedTags;
            tools.QuestionnaireManualTags = _questionnaire.ManualTags;
            tools.CustomTags = _questionnaire.CustomTags;
        }

        ModIoFetcher.Mods[index].ModFile.changelog = _changelog;
        ModIoFetcher.Mods[index].ModFile.version = _version;
        // Records the link between the local creature id and the mod's id for the mod.io
        // destination.
        RemoteIdCache.AddOrUpdateRelation(tools.Id, Publisher.RemoteDestination.ModIo,
            ModIoFetcher.Mods[index].ModFile.modId.ToString());
    }

    /// <summary>
    /// Saves the loaded creature to a temp folder and returns that folder for upload, or null when
    /// the temp folder could not be obtained.
    /// </summary>
    private string PrepareModFiles()
    {
        switch (FileUtilities.TryGetTempDir(out string tempPath))
        {
            case FileUtilities.GetTempDirResult.Success:
            {
                string filePath = Path.Combine(tempPath, "root.tsMod");
                CreatureEditorWindow.SaveBoardAsset(_creatureWindow.GetTools(), filePath, false);

                // Builds the image path from the file's base name, here root.png, and removes that
                // image so it is not in the folder.
                string photoPath = Path.Combine(tempPath,
                    Path.GetFileNameWithoutExtension("root.tsMod") + ".png");
                if (File.Exists(photoPath))
                {
                    File.Delete(photoPath);
                }
                else
                {
                    Debug.Log("Tried deleting photo next to mod, but couldn't find it?");
                }

                // The folder, not the file, is returned because the upload is given a directory.
                return Path.GetDirectoryName(filePath);
            }
            // Results other than the listed ones throw rather than return a path.
            default:
                throw new ArgumentOutOfRangeException();
            case FileUtilities.GetTempDirResult.DeviceError:
            case FileUtilities.GetTempDirResult.CheckCancelled:
                return null;
        }
    }

    private enum UpdateStatus
    {
        Idle,
        Updating,
        Done
    }

    private enum SelectionOption
    {
        None,
        All,
        AllWithoutFlags,
        AllWithoutTags,
        Custom
    }


    /// <summary>
    /// Shared static state, so the fetched page, filter and selection outlive a single draw pass
    /// and are used by every method of the window.
    /// </summary>
    private static class ModIoFetcher
    {
        private enum State
        {
            Uninitialized,
            Loading,
            Idle,
        }

        /// <summary>
        /// Loading blocks overlapping fetches; Uninitialized makes Init build the filter once.
        /// </summary>
        private static State _currentState = State.Uninitialized;
        /// <summary>
        /// Set by filter changes and page moves and cleared after each fetch, whether it succeeded
        /// or not.
        /// </summary>
        private static bool _dirty = false;
        private static SearchFilter _filter;
        public static int PageCount { get; private set; }
        public static ModIoMod.AvailableAssetTypes AssetType { get; private set; }
        /// <summary>
        /// One flag per entry in Mods, in the same order.
        /// </summary>
        public static List<bool> Selection { get; private set; }
        public static List<ModIoMod> Mods { get; private set; }
        /// <summary>
        /// Kept in step with Selection by SetSelected and reset to 0 when the lists are refilled.
        /// </summary>
        public static int NrSelected;

        public static void SetDirty()
        {
            _dirty = true;
        }

        public static void SetSelected(int index, bool selected)
        {
            // Setting a value it already has returns early, so the counter is never changed twice
            // for one entry.
            if (Selection[index] == selected) return;

            Selection[index] = selected;
            if (selected)
            {
                NrSelected++;
            }
            else
            {
                NrSelected--;
            }
        }

        public static int GetPageSize()
        {
            return _filter.GetPageSize();
        }

        public static void SetPageSize(int pageSize)
        {
            if (_filter.GetPageSize() == pageSize) return;
            _filter.SetPageSize(pageSize);
            // A new page size starts again from the first page, since the old index may be past
            // the new last page.
            _filter.SetPageIndex(0);
        }

        public static int GetPageIndex()
        {
            return _filter.GetPageIndex();
        }

        public static void SetPageIndex(int pageIndex)
        {
            // The index is clamped to the page range and the call does nothing if the filter
            // already sits on the requested or the clamped index; for example on page 0, a request
            // for -1 clamps to 0 and is ignored.
            int previousIndex = Math.Clamp(pageIndex, 0, PageCount - 1);
            if (_filter.GetPageIndex() == pageIndex || _filter.GetPageIndex() == previousIndex) return;
            _filter.SetPageIndex(pageIndex);
            _dirty = true;
        }

        public static bool GetAscending()
        {
            return _filter.GetIsAscending();
        }

        public static void SetAscending(bool ascending)
        {
            if (_filter.GetIsAscending() == ascending) return;
            _filter.SetToAscending(ascending);
        }

        /// <summary>
        /// Maps the filter's sort field back to a dropdown index; any other field logs a warning
        /// and reads as Name.
        /// </summary>
        public static int GetSortOption()
        {
            switch (_filter.SortBy)
            {
                case SortModsBy.Name: return 0;
                case SortModsBy.DateSubmitted: return 1;
            }

            Debug.LogWarning("Filter is set to unknown sort option: " + _filter.SortBy);
            return 0;
        }

        public static void SetSortOption(int sortBy)
        {
            switch (sortBy)
            {
                case 0:
                    _filter.SetSortBy(SortModsBy.Name);
                    break;
                case 1:
                    _filter.SetSortBy(SortModsBy.DateSubmitted);
                    break;
                default:
                    Debug.LogWarning("Encountered unknown sort option: " + sortBy);
                    break;
            }
        }

        /// <summary>
        /// Tags are cleared first so the filter holds a single type tag at a time.
        /// </summary>
        public static void AddAssetTypeFilter(ModIoMod.AvailableAssetTypes type)
        {
            AssetType = type;
            _filter.ClearTags();
            switch (type)
            {
                case ModIoMod.AvailableAssetTypes.Creature:
                    _filter.AddTag("Creature");
                    break;
                case ModIoMod.AvailableAssetTypes.Slab:
                    _filter.AddTag("Slab");
                    break;
                default:
                    Debug.LogWarning("Type filter not implemented yet: " + type);
                    break;
            }
        }

        public static void SetSearchPhrase(string phrase)
        {
            _filter.ClearSearchPhrases();
            _filter.AddSearchPhrase(phrase, FilterType.FullTextSearch);
        }

        /// <summary>
        /// Does nothing after the first call; it sets page 0 with 50 entries, mature content shown
        /// and the Creature type, then marks the fetcher dirty so the first draw loads.
        /// </summary>
        public static void Init()
        {
            if (_currentState == State.Uninitialized)
            {
                Debug.Log("Init Fetcher");
                Mods = new List<ModIoMod>();
                Selection = new List<bool>();
                _filter = new SearchFilter(0, 100);
                _filter.SetPageIndex(0);
                _filter.SetPageSize(50);
                _filter.ShowMatureContent(true);
                AddAssetTypeFilter(ModIoMod.AvailableAssetTypes.Creature);
                // A user id in the admin list adds that user to the filter.
                if (ModIoUser.ADMIN_IDS.Contains(ModIoUser.User.Value.userId))
                {
                    _filter.AddUser(ModIoUser.User.Value.userId);
                }

                _currentState = State.Idle;
                _dirty = true;
            }
        }

        /// <summary>
        /// Returns at once unless dirty and not loading, so calling it every draw pass is cheap.
        /// </summary>
        public static async void FetchMods()
        {
            if (_currentState == State.Loading || !_dirty) return;
            _currentState = State.Loading;

            ResultAnd<ModPage> pageResult;
            // Admin ids use a general mod search with the filter; every other user gets only their
            // own creations.
            if (ModIoUser.ADMIN_IDS.Contains(ModIoUser.User.Value.userId))
            {
                pageResult = await ModIOUnityAsync.GetMods(_filter);
            }
            else
            {
                pageResult = await ModIOUnityAsync.GetCurrentUserCreations(_filter);
            }

            // The lists are emptied before the result is checked, so a failed fetch shows an empty
            // list.
            Mods.Clear();
            Selection.Clear();
            NrSelected = 0;
            if (pageResult.result.Succeeded())
            {
                // Rounds the page count up; 120 results at 50 per page gives (120 + 49) / 50 = 3
                // pages.
                PageCount = (int)(pageResult.value.totalSearchResultsFound + _filter.GetPageSize() - 1) / _filter.GetPageSize();

                foreach (ModProfile profile in pageResult.value.modProfiles)
                {
                    // Deleted profiles are skipped, so a page can show fewer entries than the page
                    // size.
                    if (profile.status == ModStatus.Deleted) continue;
                    Mods.Add(new ModIoMod(profile, _window));
                    Selection.Add(false);
                }
            }

            // On failure the list stays empty and _dirty is cleared, so the next fetch waits for
            // another dirtying action.
            _currentState = State.Idle;
            _dirty = false;
        }
    }
}
