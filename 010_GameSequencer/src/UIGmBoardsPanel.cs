/*
 * Lists the campaign's boards for the game master and rebuilds that list from
 * CampaignSessionManager data whenever the server sends a board list, campaign markers change or
 * the search text changes. With search text, each board whose name or whose bookmarks contain the
 * search letters in order gets a search item. Without it, each board gets a board item, and the
 * board that was expanded before the rebuild is expanded again. Bookmark items from every view
 * come from one shared BookmarkFactory that is emptied on each rebuild and each expand. Start
 * creates that factory before it subscribes or populates.
 */
using System;
using System.Collections.Generic;
using Bounce.ManagedCollections;
using TMPro;
using UnityEngine;

public class UIGmBoardsPanel : MonoBehaviour, UIContainerContent.IOnOpen
{
    [SerializeField] private UI_List _boardsList;
    [SerializeField] private UIBoardPanelBookmarkItem _bookmarkItemPrefab;
    [SerializeField] private Transform _bookmarkItemPool;
    private BookmarkFactory _bookmarkItemFactory;
    [SerializeField] private FactoryInspectorSetup<UIGmBoardPanelBoardItem> _boardItemFactory = new FactoryInspectorSetup<UIGmBoardPanelBoardItem>();
    [SerializeField] private FactoryInspectorSetup<UIGmBoardPanelSearchItem> _searchItemFactory = new FactoryInspectorSetup<UIGmBoardPanelSearchItem>();
    [SerializeField] private GameObject _emptyIcon;
    [SerializeField] private GameObject _loadingIcon;
    [SerializeField] private TMP_InputField _importBoardField;
    [SerializeField] private TMP_InputField _searchField;

    /// <summary>
    /// The one board item that currently shows its bookmarks, or null. OnCategoryExpand keeps at
    /// most one board expanded.
    /// </summary>
    private UIGmBoardPanelBoardItem _currentlyExpanded;
    /// <summary>
    /// The default board from the most recent populate. SetBoardDefault uses it to skip a request
    /// for the board that is already default.
    /// </summary>
    private BoardGuid _lastDefaultBoardId;

    /// <summary>
    /// One scratch list reused for every board during a search. FindMatchingBookmarks refills it
    /// per board, and that same instance is handed to each search item's Setup.
    /// </summary>
    private readonly BList<CampaignMarker> _tmpMatchingBookmarks = new BList<CampaignMarker>(10);

    /// <summary>
    /// Wraps a SpawnFactory and records every item it hires, so Clear can return all bookmark items
    /// at once.
    /// </summary>
    internal class BookmarkFactory
    {
        private readonly SpawnFactory<UIBoardPanelBookmarkItem> _factory;
        private readonly Transform _pool;
        private readonly BList<UIBoardPanelBookmarkItem> _bookmarks = new BList<UIBoardPanelBookmarkItem>(10);

        public BookmarkFactory(UIBoardPanelBookmarkItem prefab, Transform pool)
        {
            _factory = new SpawnFactory<UIBoardPanelBookmarkItem>(prefab, null, 10, false, pool);
            _pool = pool;
        }
        public UIBoardPanelBookmarkItem Hire(bool setActive)
        {
            UIBoardPanelBookmarkItem item = _factory.HireItem(setActive);
            _bookmarks.Add(item);
            return item;
        }
        public void Clear()
        {
            // Only the first count entries of the backing buffer are live items.
            UIBoardPanelBookmarkItem[] boardItems = _bookmarks.GetBufferUnsafe(out int count);
            for (int i = 0; i < count; i++)
            {
                UIBoardPanelBookmarkItem boardItem = boardItems[i];
                boardItem.ForceReturnToFactory();
                // Each returned item is moved back under the pool transform, wherever it was
                // shown.
                boardItem.transform.SetParent(_pool);
            }
            // Empties the record so the next Clear does not return the same items twice.
            _bookmarks.Clear();
        }
    }

    protected void Awake()
    {
        _emptyIcon.SetActive(false);
        _loadingIcon.SetActive(false);
    }
    private void Start()
    {
        _bookmarkItemFactory = new BookmarkFactory(_bookmarkItemPrefab, _bookmarkItemPool);
        
        // Removing the handler before adding it keeps it from ever being registered twice.
        CampaignSessionManager.OnBoardListUpdated -= OnBoardListUpdated;
        CampaignSessionManager.OnBoardListUpdated += OnBoardListUpdated;

        CampaignSessionManager.OnCampaignMarkersChanged -= Repopulate;
        CampaignSessionManager.OnCampaignMarkersChanged += Repopulate;
        
        // Fills the list at once from the last board list the manager kept, without waiting for a
        // server reply.
        Repopulate();
    }
    private void OnDestroy()
    {
        CampaignSessionManager.OnBoardListUpdated -= OnBoardListUpdated;
        CampaignSessionManager.OnCampaignMarkersChanged -= Repopulate;
    }

    private void OnBoardListUpdated(CampaignSessionManager.BoardSummaries summaries)
    {
        PopulateWithBoards(summaries.Boards, summaries.DefaultBoard);
    }

    private void Repopulate()
    {
        if (CampaignSessionManager.HasInstance)
        {
            PopulateWithBoards(CampaignSessionManager.MostRecentBoardList, CampaignSessionManager.MostRecentDefaultBoardId);
        }
    }

    public void OnOpen()
    {
        // Opening the panel asks the server for a fresh list. The loading icon stays up until the
        // next PopulateWithBoards.
        RequestUpdateBoardList();
    }

    private void PopulateWithBoards(IReadOnlyList<BoardInfo> boardsInfo, BoardGuid defaultBoardId)
    {
        string searchStr = _searchField.text;

        // Text made only of whitespace counts as no search and gives the normal board view.
        bool hasSearchStr = !string.IsNullOrWhiteSpace(searchStr);

        _lastDefaultBoardId = defaultBoardId;

        _loadingIcon.SetActive(false);

        _boardsList.gameObject.SetActive(true);

        // All three pools are returned before the rebuild, including bookmark items that earlier
        // board or search items showed.
        _boardItemFactory.ClearAll();
        _bookmarkItemFactory.Clear();
        _searchItemFactory.ClearAll();


        int count = boardsInfo.Count;

        if (hasSearchStr)
        {
            // Lower-casing the text lets the case-sensitive character compare in
            // MatchesSearchString work against the stored lower-case names.
            searchStr = searchStr.ToLowerInvariant();
            
            BList<CampaignMarker> markers = CampaignSessionManager.Markers;
            // With no markers loaded, search items get null instead of a bookmark list.
            if(markers == null)
            {
                for (int i = 0; i < count; i++)
                {
                    BoardInfo boardInfo = boardsInfo[i];

                    if(_tmpMatchingBookmarks.Length != 0 || MatchesSearchString(searchStr, boardInfo.BoardNameLowerCase))
                    {
                        UIGmBoardPanelSearchItem searchItem = _searchItemFactory.Hire(false);
                        searchItem.Setup(boardInfo, _bookmarkItemFactory, null);
                        searchItem.gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    BoardInfo boardInfo = boardsInfo[i];
                    // For example, searching "cv" on a board with a bookmark named "cave" puts
                    // that marker in the scratch list. That adds the board even if its own name
                    // does not match.
                    FindMatchingBookmarks(boardInfo.Id, markers, searchStr, _tmpMatchingBookmarks);
                    
                    if(_tmpMatchingBookmarks.Length != 0 || MatchesSearchString(searchStr, boardInfo.BoardNameLowerCase))
                    {
                        UIGmBoardPanelSearchItem searchItem = _searchItemFactory.Hire(false);
                        searchItem.Setup(boardInfo, _bookmarkItemFactory, _tmpMatchingBookmarks);
                        searchItem.gameObject.SetActive(true);
                    }
                }
            }
        }
        else
        {
            // The id is read before _currentlyExpanded is cleared, because the old item was
            // already returned to its factory above.
            BoardGuid currentlyExpandedBoardId = _currentlyExpanded != null ? _currentlyExpanded.Id : default;

            _currentlyExpanded = null;
            for (int i = 0; i < count; i++)
            {
                BoardInfo boardInfo = boardsInfo[i];

                UIGmBoardPanelBoardItem boardItem = _boardItemFactory.Hire(false);
                boardItem.Setup(this, boardInfo, defaultBoardId);
                boardItem.gameObject.SetActive(true);
                
                // Puts the expansion back on the new item for the same board. Without this, every
                // rebuild would collapse the open board.
                if (currentlyExpandedBoardId == boardInfo.Id)
                {
                    boardItem.Expand(_bookmarkItemFactory, false);
                    _currentlyExpanded = boardItem;
                }
            }
        }
        
        _boardsList.Arrange();
        // The empty icon depends on the total board count, not on how many boards matched the
        // search.
        _emptyIcon.SetActive(count == 0);
    }

    private void RequestUpdateBoardList()
    {
        if (CampaignSessionManager.HasInstance)
        {
            // A fetch starts only when a campaign id is set. The list is then hidden behind the
            // loading icon until the reply repopulates it.
            if (CampaignSessionManager.Id != default && _loadingIcon != null && _boardsList != null)
            {
                _loadingIcon.SetActive(true);
                _boardsList.gameObject.SetActive(false);
                CampaignSessionManager.FetchBoardInfoFromServer(0, false, null, null);
            }
        }
    }

    public void ClearSearchField()
    {
        _searchField.text = "";
    }

    public void SearchFieldUpdated(string _)
    {
        // The argument is ignored. PopulateWithBoards reads the search field directly.
        Repopulate();
    }

    /// <summary>
    /// Returns true when every character of searchStr appears in toTestStr in the same order, with
    /// gaps allowed. searchStr must not be empty, since its first character is read at once;
    /// callers ensure this through the whitespace check.
    /// </summary>
    private static bool MatchesSearchString(string searchStr, string toTestStr)
    {
        if (string.IsNullOrEmpty(toTestStr))
        {
            return false;
        }

        int searchIndex = 0;
        int testIndex = 0;

        int searchLength = searchStr.Length;
        int testLength = toTestStr.Length;

        while (true)
        {
            // Trace "ab" against "xab": 'x' differs, so only testIndex moves to 1. Then 'a' and
            // 'b' match, searchIndex reaches 2 and the method returns true.
            if (searchStr[searchIndex] == toTestStr[testIndex])
            {
                // Match
                ++searchIndex;
                ++testIndex;
                
                if (searchIndex == searchLength)
                {
                    return true;
                }

                // The tested text ran out while search characters remain, so there is no match.
                if (testIndex == testLength)
                {
                    return false;
                }
            }
            else
            {
                // Didn't match
                if (++testIndex == testLength)
                {
                    break;
                }
            }
        }

        return false;
    }

    private static void FindMatchingBookmarks(in BoardGuid boardId, BList<CampaignMarker> markersToSearch, string searchStr, BList<CampaignMarker> matchingBookmarks)
    {
        // Cleared first so the list holds only this board's results.
        matchingBookmarks.Clear();

        CampaignMarker[] markers = markersToSearch.GetBufferUnsafe(out int count);
        for (int i = 0; i < count; i++)
        {
            CampaignMarker campaignMarker = markers[i];
            // A marker counts only if it is on this board, is a bookmark and its lower-case name
            // matches.
            if(campaignMarker.BoardId == boardId && campaignMarker.IsBookmark && MatchesSearchString(searchStr, campaignMarker.NameLowerCase))
            {
                matchingBookmarks.Add(campaignMarker);
            }
        }
    }
    
    internal void OnCategoryExpand(UIGmBoardPanelBoardItem item, bool newState)
    {
        // Bookmark items are returned before anything else, since only the newly expanded board
        // shows them.
        _bookmarkItemFactory.Clear();

        // Whichever board was open is collapsed. Calling this with newState false for the open
        // item therefore just closes it.
        if (_currentlyExpanded != null)
        {
            _currentlyExpanded.Collapse();
            _currentlyExpanded = null;
        }

        if (newState)
        {
            _currentlyExpanded = item;
            item.Expand(_bookmarkItemFactory, false);
        }

        // Rearranges the list because the expanded and collapsed items changed.
        _boardsList.Arrange();
    }

    internal void SetBoardDefault(BoardInfo boardInfo)
    {
        if (boardInfo.Id != _lastDefaultBoardId)
        {
            CampaignSessionManager.SetDefaultBoard(boardInfo.Id);
        }
    }

    public void ImportBoard()
    {
        PublishedBoardManager.ImportBoard(_importBoardField.text);
        // The field is emptied once the text has been handed to the import call.
        _importBoardField.text = "";
    }

    public void NewBoard()
    {
        CampaignSessionManager.NewBoard();
    }
}
