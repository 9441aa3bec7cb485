/*
 * Filters the asset database entries of one kind down to those carrying every active tag, and
 * reports the result through a UnityEvent. Each edit of the text field shows the closest known tag
 * as a suggestion. Ending an edit adds that tag, spawns a pooled SearchTag chip for it and re-runs
 * the filter. Pressing Backspace when the field was already empty pops the last tag back into the
 * field for editing. _activeTags holds the tag state, and RecreateTagList rebuilds the chips from
 * it whenever the component is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bounce.ManagedCollections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class AssetBrowserSearch : MonoBehaviour, ISearchTagOwner
{
    [SerializeField] private AssetDb.DbEntry.EntryKind _assetKind;
    [SerializeField] private DbGroupEvent OnSeachGroupUpdate;

    [Header("Tags")] [SerializeField] private SearchTag _searchTagPrefab;
    [SerializeField] private Transform _searchTagContainer;
    [SerializeField] private Transform _searchTagPool;
    [SerializeField] private TMP_InputField _assetSearchField;

    [SerializeField] private TMP_Text _tagSuggestion;

    /// <summary>
    /// Passed to FindBestMatch as maxDistance, where it is weighed against PartialTagScore products
    /// rather than a single edit distance.
    /// </summary>
    private const int _maxStringDistance = 40;

    /// <summary>
    /// Starts true so an empty field can pop a tag at once. It holds the previous frame's state, so
    /// the Backspace that deletes the last character doesn't also pop a tag.
    /// </summary>
    private bool _wasEmptyLastFrame = true;
    /// <summary>
    /// Insertion order matters: Pop takes the newest tag, and RecreateTagList spawns chips in List
    /// order.
    /// </summary>
    private readonly HashList<string> _activeTags = new HashList<string>();
    private SpawnFactory<SearchTag> _searchTagFactory;

    private void Awake()
    {
        // Built in Awake so it exists before OnEnable calls RecreateTagList, which hires chips
        // from it.
        _searchTagFactory = new SpawnFactory<SearchTag>(_searchTagPrefab, _searchTagContainer, 10, false, _searchTagPool);
    }

    void Start()
    {
        _activeTags.Clear();
        ApplyDbGroups();
    }

    private void OnEnable()
    {
        RecreateTagList();
    }

    void Update()
    {
        bool isEmpty = string.IsNullOrEmpty(_assetSearchField.text);

        // A tag is popped only when the field was empty last frame and is still empty, Backspace
        // was pressed this frame, the field is active and at least one tag exists.
        if (_wasEmptyLastFrame && Input.GetKeyDown(KeyCode.Backspace) && _activeTags.Count > 0 &&
            _assetSearchField.IsActive() && isEmpty)
        {
            if (_searchTagContainer.childCount > 0)
            {
                // Returns the last child chip to the factory, which matches the tag popped below
                // when chips were appended in tag order.
                Transform lastChild = _searchTagContainer.GetChild(_searchTagContainer.childCount - 1);
                if (lastChild != null)
                {
                    lastChild.GetComponent<FactoryItemBehaviour>().ForceReturnToFactory();
                }
            }

            string lastTag = _activeTags.Pop();
            _assetSearchField.text = lastTag;
            _assetSearchField.MoveTextEnd(true);
            ApplyDbGroups();
        }

        _wasEmptyLastFrame = isEmpty;
    }

    public void SwitchAssetKind(AssetDb.DbEntry.EntryKind kind)
    {
        _assetKind = kind;
        ApplyDbGroups();
    }

    private void ApplyDbGroups()
    {
        // Groups left with no matching entries are dropped by the reducer.
        List<AssetDb.DbGroup> searchGroup = Filter(AssetDb.GetGroupsByKind(_assetKind));

        bool isSearching = _activeTags.Count > 0;

        AssetDb.DbGroup searchResults = new AssetDb.DbGroup("Search Results");
        // With no active tags the results group stays empty and is sent with isSearching false.
        // Otherwise every group is flattened into one group, and deprecated entries are skipped.
        if (isSearching)
        {
            for (int i = 0; i < searchGroup.Count; i++)
            {
                AssetDb.DbGroup group = searchGroup[i];
                for (int j = 0; j < group.Entries.Count; j++)
                {
                    AssetDb.DbEntry entry = group.Entries[j];
                    if (!entry.IsDeprecated)
                    {
                        searchResults.Entries.Add(entry);
                    }
                }
            }
        }

        OnSeachGroupUpdate?.Invoke(searchResults, isSearching);
    }
    
    /// <summary>
    /// Folds each group through Reducer into a fresh list, so the database's own groups are never
    /// altered.
    /// </summary>
    private List<AssetDb.DbGroup> Filter(List<AssetDb.DbGroup> groups) =>
        groups.Reduce(Reducer, new List<AssetDb.DbGroup>());

    private AssetDb.DbGroup Filter(AssetDb.DbGroup group)
    {
        AssetDb.DbGroup filteredGroup = new AssetDb.DbGroup(group.Name);
        filteredGroup.Entries.AddRange(group.Entries.FilterList(MatchesTags));

        return filteredGroup;
    }

    private List<AssetDb.DbGroup> Reducer(List<AssetDb.DbGroup> groups, AssetDb.DbGroup folder)
    {
        AssetDb.DbGroup filteredGroup = Filter(folder);
        if (filteredGroup.Entries.Count > 0)
        {
            groups.Add(filteredGroup);
        }

        return groups;
    }

    private bool MatchesTags(AssetDb.DbEntry data)
    {
        // An entry with null Tags fails whenever any tag is active. With no active tags, every
        // entry passes.
        bool hasTags = data.Tags != null;
        if (_activeTags.Count > 0)
        {
            return hasTags && data.Tags.ContainsAll(_activeTags);
        }

        return true;
    }

    private static int PartialTagScore(string partialTag, string fullTag)
    {
        if (string.IsNullOrEmpty(partialTag) || string.IsNullOrEmpty(fullTag) || partialTag[0] != fullTag[0])
        {
            return int.MaxValue;
        }

        // Both distances get +1 so a zero prefix distance can't zero the product. Prefix distance
        // 0 and full distance 1 give a score of 1 * 2 = 2. Empty input or a mismatched first
        // letter yields int.MaxValue.
        int distanceInPartialTag = partialTag.LevenshteinDistance(fullTag.Substring(0, Mathf.Min(partialTag.Length, fullTag.Length))) + 1;
        int distanceInAll = partialTag.LevenshteinDistance(fullTag) + 1;

        return distanceInPartialTag * distanceInAll;
    }

    /// <summary>
    /// Returns null when no tag list exists for the current kind.
    /// </summary>
    private string FindPotentialTag(string wipTag) =>
        AssetDb.TryGetTagsByKind(_assetKind, out IReadOnlyList<string> tags)
            ? tags.FindBestMatch(x => PartialTagScore(wipTag, x), maxDistance: _maxStringDistance)
            : null;

    public void TagSearchInputChange(string _)
    {
        // The event argument is ignored. The field is read directly and lowercased, and an empty
        // string clears the suggestion when no tag matches.
        string potentialTag = _assetSearchField.text.ToLower();
        string foundTag = FindPotentialTag(potentialTag);
        _tagSuggestion.text = foundTag ?? "";
    }

    public void TagSearchInputEnded(string _)
    {
        string potentialTag = _assetSearchField.text.ToLower();
        // The field is cleared before the lookup. Ending with Return or keypad Enter refocuses the
        // field, so the next tag can be typed straight away.
        _assetSearchField.text = "";

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            _assetSearchField.ActivateInputField();
        }

        string foundTag = FindPotentialTag(potentialTag);
        if (foundTag != null)
        {
            // A chip is spawned only for a tag that isn't already active, but Add is called either
            // way.
            if (!_activeTags.Contains(foundTag))
            {
                SearchTag searchTag = _searchTagFactory.HireItem(false);
                searchTag.gameObject.SetActive(true);
                searchTag.SetText(this, foundTag);
            }

            _activeTags.Add(foundTag);
            ApplyDbGroups();
        }
    }

    private void RecreateTagList()
    {
        // Passing true also collects inactive chips, so every existing chip is returned before one
        // chip is spawned per active tag.
        SearchTag[] tagsInEditor = _searchTagContainer.GetComponentsInChildren<SearchTag>(true);
        foreach (SearchTag tag in tagsInEditor)
        {
            tag.ForceReturnToFactory();
        }

        IReadOnlyList<string> allTags = _activeTags.List;
        for (int i = 0, ilen = allTags.Count; i < ilen; i++)
        {
            SearchTag searchTag = _searchTagFactory.HireItem(false);
            searchTag.gameObject.SetActive(true);
            searchTag.SetText(this, allTags[i]);
        }
    }

    public void RemoveTag(string tagName)
    {
        // Only the tag list is changed here; no chip is returned.
        _activeTags.Remove(tagName);
        ApplyDbGroups();
    }

    public void ClearSearch()
    {
        _activeTags.Clear();
        // Tags are cleared first, so the rebuild spawns no chips and the refilter sends an empty
        // group with isSearching false.
        RecreateTagList();
        ApplyDbGroups();
    }

    /// <summary>
    /// Carries the results group and whether any tags are active. It is marked Serializable so
    /// listeners can be wired in the inspector.
    /// </summary>
    [Serializable]
    public class DbGroupEvent : UnityEvent<AssetDb.DbGroup, bool>
    {
    }
}
