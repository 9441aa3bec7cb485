/*
 * Shows one board in the search results together with the matching bookmarks the caller passes in.
 * Setup fills in the title and description. It then hires a bookmark row for each matching marker,
 * or shows a loading row when the list is null, and finally arranges the content and sizes the
 * row.
 */
using Bounce.ManagedCollections;
using TMPro;
using UnityEngine;

public class UIGmBoardPanelSearchItem : FactoryItemBehaviour
{
    [SerializeField] private TextMeshProUGUI _title;
    [SerializeField] private TextMeshProUGUI _description;
    [SerializeField] private Transform _content;
    
    [SerializeField] private GameObject _loadingBookmarksItem;
    private Transform _loadingBookmarksItemTransform;
    
    private BoardInfo _info;
    private const float CLOSED_HEIGHT = 38f;
    
    /// <summary>
    /// The loading row is parented to the item itself and hidden, so it enters the content list
    /// only while shown.
    /// </summary>
    private void Awake()
    {
        _loadingBookmarksItemTransform = _loadingBookmarksItem.transform;
        _loadingBookmarksItemTransform.SetParent(transform);
        _loadingBookmarksItem.SetActive(false);
    }

    /// <summary>
    /// Moves the loading row back out of the content list before the item is pooled.
    /// </summary>
    protected override void OnReturnToFactory()
    {
        RemoveLoadingItem();
        base.OnReturnToFactory();
    }
    
    internal void Setup(BoardInfo boardInfo, UIGmBoardsPanel.BookmarkFactory bookmarkFactory, BList<CampaignMarker> matchingBookmarks)
    {
        _info = boardInfo;
        _title.text = boardInfo.BoardName;
        _description.text = boardInfo.Description;

        var hasBookmarks = false;
        
        //Search through campaign session info.
        //If no session info show a loading icon
        //If matching bookmarks instantiate them
        
        if (matchingBookmarks == null)
        {
            //Display a loading item
            AppendLoadingItem();
        }
        else
        {
            var markers = matchingBookmarks.GetBufferUnsafe(out var c);
            for (var i = 0; i < c; i++)
            {
                var bookmark = markers[i];
                var go = bookmarkFactory.Hire(true);
                go.Setup(in bookmark);
                go.transform.SetParent(_content.transform, false);
                // Becomes true once any row is hired, so an empty match list keeps the collapsed
                // height.
                hasBookmarks = true;
            }

            RemoveLoadingItem();
        }
        
        _content.GetComponent<UI_List>().Arrange();
        var rect = GetComponent<RectTransform>();
        // With bookmarks, the height is the content height plus 38. With none, including while
        // loading, it stays 38 even though a loading row was added to the content.
        rect.SetHeight(hasBookmarks ? _content.GetComponent<RectTransform>().GetHeight() + CLOSED_HEIGHT : CLOSED_HEIGHT);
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

    public void GotoBoard()
    {
        CampaignSessionManager.LoadBoard(_info);
    }
}
