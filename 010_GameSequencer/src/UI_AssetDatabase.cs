/*
 * Builds a browser for the asset groups of the configured entry kinds, with one button per kind
 * and tag-based search. Start creates the kind buttons and opens the first configured kind.
 * ApplyFolder then clears the list rows and hires one category row for each group that still has
 * entries after tag filtering. Typed text is matched to the closest known tag to give a
 * suggestion, ending input adds that tag as a chip and refilters, and Backspace on an empty field
 * or RemoveTag drops a tag. _activeTags is the shared filter state: MatchesTags reads it and the
 * chips under _searchTagContainer mirror it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Bounce.ManagedCollections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class UI_AssetDatabase : MonoBehaviour, ISearchTagOwner
{
    [SerializeField] private AssetDb.DbEntry.EntryKind[] _folderNames;
    [SerializeField] private Transform UI_Rootfolders;
    [SerializeField] private UI_BorderContainerButton _buttonPrefab;
    [SerializeField] private UI_ListItemCatagory _catagoryItemPrefab;
    [SerializeField] private UI_List _itemList;
    [SerializeField] private UI_ListIconItem _iconItemPrefan;
    [SerializeField] private Transform _itemPoolParent;
    [SerializeField] private GameObject _depricatedMessagePrefab;

    [Header("Tags")] 
    [SerializeField] private SearchTag _searchTagPrefab;
    [SerializeField] private Transform _searchTagContainer;
    [SerializeField] private Transform _searchTagPool;
    [SerializeField] private TMP_InputField _assetSearchField;
    [SerializeField] private TMP_Text _tagSuggestion;
    
    private const int _maxStringDistance = 40;
    /// <summary>
    /// Starts true so Backspace works straight away. Because the field must already have been empty
    /// on the previous frame, the Backspace that deletes the last typed letter does not also remove
    /// a tag.
    /// </summary>
    private bool _wasEmptyLastFrame = true;
    /// <summary>
    /// An entry must carry all of these filter tags. Update pops from it, and RecreateTagList
    /// rebuilds one chip for each item of its List.
    /// </summary>
    private readonly HashList<string> _activeTags = new HashList<string>();
    private readonly StringBuilder str = new StringBuilder();
    
    
    /// <summary>
    /// Candidate tags for suggestions, taken in Start from the configured kinds unless the list is
    /// already set.
    /// </summary>
    private List<string> _chosenTags;
    private SpawnFactory<UI_ListItemCatagory> _catagoryFactory;
    private SpawnFactory<UI_ListIconItem> _itemFactory;
    private SpawnFactory<SearchTag> _searchTagFactory;
    /// <summary>
    /// Unfiltered group list of the selected kind. It is null until a kind is chosen, so tag
    /// changes before then only update the tags.
    /// </summary>
    private List<AssetDb.DbGroup> _currentFolder;
    private static bool depricatedMessageDisplayed;

    private void Awake()
    {
        _catagoryFactory = new SpawnFactory<UI_ListItemCatagory>(_catagoryItemPrefab, _itemPoolParent, 20, false);
        _itemFactory = new SpawnFactory<UI_ListIconItem>(_iconItemPrefan, _itemPoolParent, 20);
        _searchTagFactory = new SpawnFactory<SearchTag>(_searchTagPrefab, _searchTagContainer, 10, false, _searchTagPool);
        // All pooled rows share _itemPoolParent, so deactivating it keeps the spare rows hidden.
        _itemPoolParent.gameObject.SetActive(false);
    }

    private void Start()
    {
        SpawnButtons();
        _activeTags.Clear();
        if (_chosenTags == null)
            _chosenTags = AssetDb.GetTagsByKinds(_folderNames);
    }

    private void OnEnable()
    {
        // Recreate tag list on enable to ensure everything's synced up.
        // (Catches the case where one of these objects becomes reused.)
        RecreateTagList();
    }

    private void Update()
    {
        // Delete the last search tag if we back space while the tag is empty.
        bool currentlyEmpty = string.IsNullOrEmpty(_assetSearchField.text);
        if (_wasEmptyLastFrame && Input.GetKeyDown(KeyCode.Backspace) && _activeTags.Count > 0 &&
            _assetSearchField.IsActive() && currentlyEmpty) {
            // REMOVE LAST TAG!
            if (_searchTagContainer.childCount > 0)
            {
                Transform child = _searchTagContainer.GetChild(_searchTagContainer.childCount - 1);
                child?.GetComponent<FactoryItemBehaviour>().ForceReturnToFactory();
            }

            // The removed tag goes back into the field with the caret at its end, so it can be
            // edited instead of lost.
            string str = _activeTags.Pop();

            _assetSearchField.text = str;
            _assetSearchField.MoveTextEnd(true);
            if (_currentFolder != null)
            {
                ApplyFolder(_currentFolder);
            }
        }

        _wasEmptyLastFrame = currentlyEmpty;
    }

    private void SpawnButtons()
    {
        var allGroups = AssetDb.GetAllGroups();
        for (int i = 0; i < allGroups.Length; ++i)
        {
            var group = allGroups[i];
            var kind = group.Item1;
            if (Array.IndexOf(_folderNames, kind) == -1)
                continue;

            // Each button keeps the kind name as OptionalName, which SwitchRootFolders(GameObject)
            // maps back to the kind.
            GameObject go = Instantiate(_buttonPrefab.gameObject);
            UI_BorderContainerButton prefab = go.GetComponent<UI_BorderContainerButton>();
            var kstr = kind.ToString();
            prefab.SetIcon(Icons.GetIconSprite(kstr));
            prefab.SetMouseText(kstr);
            prefab.SetOptionalName(kstr);
            go.transform.SetParent(UI_Rootfolders, false);
        }
        // The first group whose kind is in the folder names is opened.
        for (int i = 0; i < allGroups.Length; ++i)
        {
            if (Array.IndexOf(_folderNames, allGroups[i].Item1) != -1)
            {
                SwitchRootFolders(allGroups[i].Item1);
                break;
            }
        }
    }
    
    public void SwitchRootFolders(GameObject go)
    {
        UI_BorderContainerButton buttonData = go.GetComponent<UI_BorderContainerButton>();
        // The name's position in EntryKindNames is cast to EntryKind, so that list must follow the
        // enum order. An unknown name leaves the view as it is.
        int index = AssetDb.DbEntry.EntryKindNames.IndexOf(buttonData.OptionalName);
        if (index != -1)
        {
            SwitchRootFolders((AssetDb.DbEntry.EntryKind)index);
        }
    }
    
    public void SwitchRootFolders(AssetDb.DbEntry.EntryKind kind)
    {
        var allGroups = AssetDb.GetAllGroups();
        // Only the first group with a matching kind is applied.
        foreach (var datb in allGroups)
        {
            var listKind = datb.Item1;
            if (listKind == kind)
            {
                ApplyFolder(datb.Item2);
                // The unfiltered list is kept so that later tag changes refilter from all entries.
                _currentFolder = datb.Item2;
                return;
            }
        }
    }

    private void ApplyFolder(List<AssetDb.DbGroup> newFolder)
    {
        List<AssetDb.DbGroup> folders = Filter(newFolder);

        bool filter = _activeTags.Count > 0;

        // Children are returned to their pool when possible and otherwise detached and destroyed.
        // itt caps the loop at 1000 passes.
        int itt = 1000;
        while (_itemList.transform.childCount > 0 && itt > 0)
        {
            itt--;
            var child = _itemList.transform.GetChild(0);
            
            FactoryItemBehaviour factoryItem = child.GetComponent<FactoryItemBehaviour>();
            if (factoryItem == null || !factoryItem.ForceReturnToFactory())
            {
                child.SetParent(null);
                Destroy(child.gameObject);
            }
        }

        if (itt < 0)
            Debug.LogError("Couldnt remove all children");
        
        for (int i = 0; i < folders.Count; i++)
        {
            AssetDb.DbGroup group = folders[i];
            UI_ListItemCatagory catagory = _catagoryFactory.HireItem();
            // While tags are active the title carries the match count, so a group with three
            // matches reads 'Name  (3  matches)'.
            if (filter)
            {
                catagory.SetTitle($"{group.Name}  ({group.Entries.Count}  matches)");   
            }
            else
            {
                catagory.SetTitle(group.Name);
            }
            catagory.transform.SetParent(_itemList.transform, false);
            // Rows start collapsed and are expanded after Setup only while filtering, so search
            // results show their entries at once.
            catagory.SetExpand(false);
            catagory.Setup(group, _catagoryFactory, _itemFactory);
            catagory.gameObject.SetActive(true);
            if (filter)                
                catagory.SetExpand(true);
        }

        _itemList.Arrange();
    }

    private List<AssetDb.DbGroup> Filter(List<AssetDb.DbGroup> srcFolder)
    {
        List<AssetDb.DbGroup> toRet = new List<AssetDb.DbGroup>();
        // Reducer folds each group into toRet and leaves out groups that have no matching entries.
        IReadOnlyMap.Reduce(srcFolder, Reducer, toRet);
        return toRet;
    }

    private AssetDb.DbGroup Filter(AssetDb.DbGroup srcFolder)
    {
        // The matches go into a new group, so the source group's entry list is not changed here.
        AssetDb.DbGroup toRet = new AssetDb.DbGroup(srcFolder.Name);
        toRet.Entries.AddRange(srcFolder.Entries.FilterList(MatchesTags));
        return toRet;
    }

    private List<AssetDb.DbGroup> Reducer(List<AssetDb.DbGroup> folders, AssetDb.DbGroup folder)
    {
        AssetDb.DbGroup group = Filter(folder);
        if (group.Entries.Count > 0)
        {
            folders.Add(group);
        }

        return folders;
    }

    private bool MatchesTags(AssetDb.DbEntry data)
    {
        // With no active tags every entry passes. Otherwise an entry without tags fails, and any
        // other entry must carry every active tag.
        if (_activeTags.Count > 0)
        {
            var tags = data.Tags;
            return tags != null && tags.ContainsAll(_activeTags);
        }

        return true;
    }

    /// <summary>
    /// Lower scores are better. Each distance gets +1 so an exact match does not zero the product.
    /// For 'tre', 'tree' scores (0+1)*(1+1)=2 and 'trap' scores (1+1)*(2+1)=6. A different first
    /// letter or an empty string scores int.MaxValue.
    /// </summary>
    private int ParitalTagScore(string partialTag, string fullTag)
    {
        if (string.IsNullOrEmpty(partialTag) || string.IsNullOrEmpty(fullTag) || partialTag[0] != fullTag[0])
        {
            // Crazy huge number, plus if we multiply it with anything else it should still stay huge.
            return int.MaxValue;
        }

        int partialDist = RectTransformExtensions.LevenshteinDistance(partialTag,
            fullTag.Substring(0, Mathf.Min(partialTag.Length, fullTag.Length))) + 1;
        int fullDist = RectTransformExtensions.LevenshteinDistance(partialTag, fullTag) + 1;
        return partialDist * fullDist;
    }

    private string FindPotentialTag(string wipTag)
    {
        // Scores the candidate tags against the typed text with ParitalTagScore, bounded by
        // _maxStringDistance. Callers treat a null result as no match.
        return _chosenTags.FindBestMatch(x => ParitalTagScore(wipTag, x), _maxStringDistance);
    }

    // Search bar search tags.
    public void TagSearchInputChange(string str)
    {
        // Reads the field itself, lower-cased, so suggestions are matched against lower-case text.
        string wipTag = _assetSearchField.text.ToLower();
        string bestTag = FindPotentialTag(wipTag);
        _tagSuggestion.text = bestTag ?? "";
    }

    public void TagSearchInputEnded(string str)
    {
        string wipTag = _assetSearchField.text.ToLower();
        // The field is cleared whether or not a tag matches, so unmatched text is dropped.
        _assetSearchField.text = "";

        if (Input.GetKeyUp(KeyCode.Return))
        {
            // HACK: Currently triggering on submit will cause the text field to lose focus, so wait for return to get pressed then reapply the focus.
            _assetSearchField.ActivateInputField();
        }

        string bestTag = FindPotentialTag(wipTag);
        if (bestTag != null)
        {
            // Make sure we dont make a bunch of search tags with the same name.
            if (!_activeTags.Contains(bestTag))
            {
                // OKAY! Create an activator button
                SearchTag st = _searchTagFactory.HireItem();
                st.gameObject.SetActive(true);
                st.SetText(this, bestTag);
            }

            _activeTags.Add(bestTag);
            // Refilters only once a kind's group list has been chosen.
            if (_currentFolder != null)
            {
                ApplyFolder(_currentFolder);
            }
        }
    }

    public void RecreateTagList()
    {
        // includeInactive is true, so hidden chips are returned too before one chip is hired for
        // each active tag, in list order.
        var tags = _searchTagContainer.GetComponentsInChildren<SearchTag>(true);
        foreach (SearchTag tag in tags)
        {
            tag.ForceReturnToFactory();
        }

        IReadOnlyList<string> list = _activeTags.List;
        int len = list.Count;
        for (int i = 0; i < len; ++i)
        {
            SearchTag st = _searchTagFactory.HireItem();
            st.gameObject.SetActive(true);
            st.SetText(this, list[i]);
        }
    }

    public void RemoveTag(string tagName)
    {
        // Only the filter changes here; the chip itself is not touched.
        _activeTags.Remove(tagName);
        if (_currentFolder != null)
        {
            ApplyFolder(_currentFolder);
        }
    }
}
