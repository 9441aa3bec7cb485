/*
 * Shows the player's list of boards. Unlike the game master's list it has no search, bookmarks or
 * expansion. The list is rebuilt at Start from the manager's most recent board list and again on
 * each board-list update. Opening the panel asks the server for a new list, showing the loading
 * icon until the update arrives.
 */
using System.Collections.Generic;
using TMPro;
using Unity.Entities;
using UnityEngine;

public class UIPlayerBoardsPanel : MonoBehaviour, UIContainerContent.IOnOpen
{
    [SerializeField] private UI_List _boardsList;
    [SerializeField] private FactoryInspectorSetup<UIPlayerBoardPanelBoardItem> _boardItemFactory = new FactoryInspectorSetup<UIPlayerBoardPanelBoardItem>();
    [SerializeField] private GameObject _emptyIcon;
    [SerializeField] private GameObject _loadingIcon;

    protected void Awake()
    {
        _emptyIcon.SetActive(false);
        _loadingIcon.SetActive(false);
    }
    private void Start()
    {
        // Removing the handler before adding it keeps it from being registered twice.
        CampaignSessionManager.OnBoardListUpdated -= OnBoardListUpdated;
        CampaignSessionManager.OnBoardListUpdated += OnBoardListUpdated;

        Repopulate();
    }
    private void OnDestroy()
    {
        CampaignSessionManager.OnBoardListUpdated -= OnBoardListUpdated;
    }

    private void OnBoardListUpdated(CampaignSessionManager.BoardSummaries boardSummaries)
    {
        PopulateWithBoards(boardSummaries.Boards, boardSummaries.DefaultBoard);
    }

    private void Repopulate()
    {
        if(CampaignSessionManager.HasInstance)
        {
            PopulateWithBoards(CampaignSessionManager.MostRecentBoardList, CampaignSessionManager.MostRecentDefaultBoardId);
        }
    }

    public void OnOpen()
    {
        RequestUpdateBoardList();
    }

    private void PopulateWithBoards(IReadOnlyList<BoardInfo> boardsInfo, BoardGuid defaultBoardId)
    {
        _loadingIcon.SetActive(false);
        _boardsList.gameObject.SetActive(true);
        
        // Every item returns to the pool before the rebuild, so boards never appear twice.
        _boardItemFactory.ClearAll();

        int count = boardsInfo.Count;

        for (int i = 0; i < count; i++)
        {
            BoardInfo boardInfo = boardsInfo[i];

            // Each item is hired inactive and activated only after Setup, so it never shows a
            // previous board's text.
            UIPlayerBoardPanelBoardItem boardItem = _boardItemFactory.Hire(false);
            boardItem.Setup(this, boardInfo, defaultBoardId);
            boardItem.gameObject.SetActive(true);
        }
        _boardsList.Arrange();

        // The empty icon shows only when the list has no boards.
        _emptyIcon.SetActive(count == 0);
    }
    
    private void RequestUpdateBoardList()
    {
        if (CampaignSessionManager.HasInstance)
        {
            // A fetch starts only with a campaign id set and both UI references present. The list
            // is hidden until the reply repopulates it.
            if (CampaignSessionManager.Id != default && _loadingIcon != null && _boardsList != null)
            {
                _loadingIcon.SetActive(true);
                _boardsList.gameObject.SetActive(false);
                CampaignSessionManager.FetchBoardInfoFromServer(0, false, null, null);
            }
        }
    }
}
