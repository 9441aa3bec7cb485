/*
 * Represents one board in the GM boards list as a pooled row that can expand to show that board's
 * bookmarks. ToggleExpand only asks the owning panel, whose OnCategoryExpand decides whether
 * Expand or Collapse runs. Expand hires a bookmark row for each matching marker and appends a
 * delete row. It then arranges the content list and grows the row to fit. The delete and loading
 * rows are kept as hidden children of the item itself and move into the content list only while
 * shown.
 */
using Bounce.ManagedCollections;
using TMPro;
using UnityEngine;

public class UIGmBoardPanelBoardItem : FactoryItemBehaviour
{
    public RectTransform Rect;

    [SerializeField] private TextMeshProUGUI _title;
    [SerializeField] private TextMeshProUGUI _description;
    [SerializeField] private GameObject _defaultCheckmark;
    [SerializeField] private RectTransform _expandIcon;
    [SerializeField] private Transform _content;
    [SerializeField] private GameObject _deleteBoardItem;
    private Transform _deleteBoardItemTransform;
    [SerializeField] private GameObject _loadingBookmarksItem;
    private Transform _loadingBookmarksItemTransform;
    
    public BoardGuid Id => _info.Id;
    public bool IsExpanded { get; private set; }
    
    private UIGmBoardsPanel _panel;
    private BoardInfo _info;
    private const float CLOSED_HEIGHT = 38f;
    
    /// <summary>
    /// Parks the delete and loading rows on the item itself, outside the content list, until they
    /// are needed, then starts collapsed.
    /// </summary>
    private void Awake()
    {
        Rect = GetComponent<RectTransform>();
        _deleteBoardItemTransform = _deleteBoardItem.transform;
        _deleteBoardItemTransform.SetParent(transform);
        _deleteBoardItem.SetActive(false);
        _loadingBookmarksItemTransform = _loadingBookmarksItem.transform;
        _loadingBookmarksItemTransform.SetParent(transform);
        _loadingBookmarksItem.SetActive(false);
        Collapse();
    }

    /// <summary>
    /// Resets the row before it goes back to the pool. Clearing _panel makes ToggleExpand do
    /// nothing until Setup runs again.
    /// </summary>
    protected override void OnReturnToFactory()
    {
        _panel = null;
        _expandIcon.localRotation = Quaternion.Euler(0, 0, 0);
        GetComponent<RectTransform>().SetHeight(CLOSED_HEIGHT);
        IsExpanded = false;
        Collapse();
        base.OnReturnToFactory();
    }

    public void Setup(UIGmBoardsPanel panel, BoardInfo boardInfo, BoardGuid defaultBoardId)
    {
        _panel = panel;
        _info = boardInfo;
        _title.text = boardInfo.BoardName;
        _description.text = boardInfo.Description;
        _defaultCheckmark.SetActive(boardInfo.Id == defaultBoardId);
    }

    /// <summary>
    /// Changes no state itself; the panel receives the opposite of the current expansion and
    /// decides.
    /// </summary>
    public void ToggleExpand()
    {
        if (_panel != null)
        {
            _panel.OnCategoryExpand(this, !IsExpanded);
        }
    }
    
    /// <summary>
    /// With force set, the fill runs again even when the row is already expanded.
    /// </summary>
    internal void Expand(UIGmBoardsPanel.BookmarkFactory factory, bool force = false)
    {
        if (IsExpanded && !force)
        {
            return;
        }

       IsExpanded = true;
        var bookmarks = CampaignSessionManager.Markers;
        
        _expandIcon.localRotation = Quaternion.Euler(0, 0, -90);
        
        // With no marker list yet, a loading row is shown in place of bookmarks.
        if (bookmarks == null)
        {
            //Display a loading item
            AppendLoadingItem();
        }
        else
        {
            var markers = bookmarks.GetBufferUnsafe(out var c);
            for (var i = 0; i < c; i++)
            {
                var bookmark = markers[i];
                // Only markers on this board that are flagged as bookmarks get a row.
                if (bookmark.BoardId != _info.Id || !bookmark.IsBookmark)
                    continue;

                var go = factory.Hire(true);
                go.Setup(in bookmark);
                go.transform.SetParent(_content.transform, false);
            }

            RemoveLoadingItem();
        }
        
        AppendDeleteItem();
        _content.GetComponent<UI_List>().Arrange();
        var rect = GetComponent<RectTransform>();
        // Height is the arranged content height plus the 38-unit header; for example, content of
        // 120 gives 158.
        rect.SetHeight(_content.GetComponent<RectTransform>().GetHeight() + CLOSED_HEIGHT);
    }

    internal void Collapse()
    {
        IsExpanded = false;
        _expandIcon.localRotation = Quaternion.Euler(0, 0, 0);
        var rect = GetComponent<RectTransform>();
        rect.SetHeight(CLOSED_HEIGHT);
        RemoveDeleteItem();
        RemoveLoadingItem();
        _content.GetComponent<UI_List>().Arrange();
    }

    private void AppendDeleteItem()
    {
        _deleteBoardItemTransform.SetParent(_content.transform, false);
        _deleteBoardItem.SetActive(true);
    }

    private void RemoveDeleteItem()
    {
        _deleteBoardItemTransform.SetParent(transform, false);
        _deleteBoardItem.SetActive(false);
    }

    private void AppendLoadingItem()
    {
        _loadingBookmarksItemTransform.SetParent(_content.transform, false);
        _loadingBookmarksItem.SetActive(true);
    }

    private void RemoveLoadingItem()
    {
        _loadingBookmarksItemTransform.SetParent(transform, false);
        _loadingBookmarksItem.SetActive(false);
    }
    
    #region Button callbacks

    public void Join()
    {
        CampaignSessionManager.LoadBoard(_info);
    }

    public void Delete()
    {
        CampaignSessionManager.DeleteBoard(_info);
    }

    public void Default()
    {
        _panel.SetBoardDefault(_info);
    }

    #endregion
}
