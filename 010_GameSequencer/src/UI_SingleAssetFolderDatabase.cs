/*
 * Shows the groups of one configured asset kind as a tag-filtered list. Start clears the tags and
 * builds the list with ApplyDbGroups, which runs again after each tag change: it clears the old
 * rows and hires a category row for each group that still has entries after filtering. Ending
 * input in the search field adds the closest known tag for the kind as a chip, and Backspace on an
 * empty field or RemoveTag drops one. _activeTags holds the filter that MatchesTags applies.
 */
using System;
using System.Collections.Generic;
using Bounce.ManagedCollections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class UI_SingleAssetFolderDatabase : MonoBehaviour, ISearchTagOwner
{
    [SerializeField] private AssetDb.DbEntry.EntryKind _assetKind;
    [SerializeField] private UI_ListItemCatagory _categoryItemPrefab;
    [SerializeField] private UI_List _itemList;
    [SerializeField] private UI_ListIconItem _iconItemPrefab;
    [SerializeField] private Transform _itemPoolParent;
    

    [Header("Tags")]
    [SerializeField] private SearchTag _searchTagPrefab;
    [SerializeField] private Transform _searchTagContainer;
    [SerializeField] private Transform _searchTagPool;
    [SerializeField] private TMP_InputField _assetSearchField;
    [SerializeField] private TMP_Text _tagSuggestion;
    
    private const int _maxStringDistance = 40;
    /// <summary>
    /// True at start. Update removes a tag only when the field was already empty a frame earlier,
    /// so emptying the field with Backspace keeps the tags.
    /// </summary>
    private bool _wasEmptyLastFrame = true;
    /// <summary>
    /// An entry is listed only if it carries every tag held here.
    /// </summary>
    private readonly HashList<string> _activeTags = new HashList<string>();

    private SpawnFactory<UI_ListItemCatagory> _categoryFactory;
    private SpawnFactory<UI_ListIconItem> _itemFactory;
    private SpawnFactory<SearchTag> _searchTagFactory;

    private void Awake()
    {
        _categoryFactory = new SpawnFactory<UI_ListItemCatagory>(_categoryItemPrefab, _itemPoolParent, 20, false);
        _itemFactory = new SpawnFactory<UI_ListIconItem>(_iconItemPrefab, _itemPoolParent, 20);
        _searchTagFactory = new SpawnFactory<SearchTag>(_searchTagPrefab, _searchTagContainer, 10, false, _searchTagPool);

        // Hides the spare rows parked under the shared pool parent.
        _itemPoolParent.gameObject.SetActive(false);
    }

    private void Start()
    {
        _activeTags.Clear();
        ApplyDbGroups();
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
                // Returns the last chip to its pool before the tag is popped.
                child?.GetComponent<FactoryItemBehaviour>().ForceReturnToFactory();
            }

            string str = _activeTags.Pop();

            // Restores the popped tag as editable text with the caret at its end.
            _assetSearchField.text = str;
            _assetSearchField.MoveTextEnd(true);
            ApplyDbGroups();
        }

        _wasEmptyLastFrame = currentlyEmpty;
    }

    private void ApplyDbGroups()
    {
        // Groups are fetched from AssetDb on every call, so each refilter starts from the full set
        // for _assetKind.
        List<AssetDb.DbGroup> folders = Filter(AssetDb.GetGroupsByKind(_assetKind));

        bool filter = _activeTags.Count > 0;

        // Old rows are pooled when possible and otherwise detached and destroyed. itt bounds the
        // loop at 1000 passes.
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
            Debug.LogError("Couldn't remove all children");
        
        for (int i = 0; i < folders.Count; i++)
        {
            AssetDb.DbGroup group = folders[i];
            UI_ListItemCatagory catagory = _categoryFactory.HireItem();
            // While filtering, a group with 5 matches is titled 'Name  (5  matches)'.
            catagory.SetTitle(filter ? $"{group.Name}  ({group.Entries.Count}  matches)" : group.Name);
            catagory.transform.SetParent(_itemList.transform, false);
            // Collapsed before Setup, then expanded only when tags are active so the matches are
            // visible at once.
            catagory.SetExpand(false);
            catagory.Setup(group, _categoryFactory, _itemFactory);
            catagory.gameObject.SetActive(true);
            if (filter)                
                catagory.SetExpand(true);
        }

        _itemList.Arrange();
    }

    private List<AssetDb.DbGroup> Filter(List<AssetDb.DbGroup> groups)
    {
        List<AssetDb.DbGroup> toRet = new List<AssetDb.DbGroup>();
        // Reducer keeps only the groups that still have entries after tag filtering.
        IReadOnlyMap.Reduce(groups, Reducer, toRet);
        return toRet;
    }

    private AssetDb.DbGroup Filter(AssetDb.DbGroup group)
    {
        // A fresh group receives the matching entries, and nothing is added to the source group's
        // list here.
        AssetDb.DbGroup toRet = new AssetDb.DbGroup(group.Name);
        toRet.Entries.AddRange(group.Entries.FilterList(MatchesTags));
        return toRet;
    }

    private List<AssetDb.DbGroup> Reducer(List<AssetDb.DbGroup> groups, AssetDb.DbGroup folder)
    {
        AssetDb.DbGroup group = Filter(folder);
        if (group.Entries.Count > 0)
        {
            groups.Add(group);
        }
        return groups;
    }

    private bool MatchesTags(AssetDb.DbEntry data)
    {
        // Everything passes when no tags are active, and an entry without tags fails any active
        // filter.
        if (_activeTags.Count > 0)
        {
            var tags = data.Tags;
            return tags != null && tags.ContainsAll(_activeTags);
        }

        return true;
    }


    /// <summary>
    /// Lower is better! int.MaxValue if the partial tag is impossible.
    /// </summary>
    private static int PartialTagScore(string partialTag, string fullTag)
    {
        // For 'bo', 'box' scores (0+1)*(1+1)=2 and 'boat' scores (0+1)*(2+1)=3, so the shorter
        // completion ranks better. The +1 keeps an exact match from scoring 0.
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
        // Suggestions come from the tags AssetDb lists for _assetKind. Without such a list nothing
        // is suggested.
        if (AssetDb.TryGetTagsByKind(_assetKind, out var list))
        {
            return list.FindBestMatch(x => PartialTagScore(wipTag, x), _maxStringDistance);
        }

        return null;
    }

    // Search bar search tags.
    public void TagSearchInputChange(string str)
    {
        // The suggestion is matched against the lower-cased field text.
        string wipTag = _assetSearchField.text.ToLower();
        string bestTag = FindPotentialTag(wipTag);
        _tagSuggestion.text = bestTag ?? "";
    }

    public void TagSearchInputEnded(string str)
    {
        string wipTag = _assetSearchField.text.ToLower();
        // The field is cleared even when no tag matches, which drops the typed text.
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

            // Refilters straight away, since the kind is fixed and no folder has to be chosen
            // first.
            _activeTags.Add(bestTag);
            ApplyDbGroups();
        }
    }

    // Used when enabled.
    private void RecreateTagList()
    {
        // Hidden chips are included, so all of them are returned before one chip is hired for each
        // active tag, in order.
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
        // Updates the filter and rebuilds the list; the chip is not touched here.
        _activeTags.Remove(tagName);
        ApplyDbGroups();
    }
}
