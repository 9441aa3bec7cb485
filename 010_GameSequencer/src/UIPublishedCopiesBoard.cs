/*
 * Shows the local player's published board copies as a list. Boards are grouped by group id, and
 * each group becomes a collapsible category whose items are hired only when it expands; only one
 * category stays open at a time. On enable it subscribes to rights and board-list changes, shows a
 * loading state, and then either asks the manager to refresh or rebuilds at once from the cached
 * list. RepopulateUi rebuilds the _groups model from PublishedBoardManager, then RecreateUIList
 * returns every pooled UI object to its factory and hires fresh ones. Item toggles and deletes are
 * forwarded to PublishedBoardManager, and the UI is rebuilt whenever its list-changed event fires.
 */
using System.Collections.Generic;
using Bounce.Unmanaged;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPublishedCopiesBoard : MonoBehaviour
{
    /// <summary>
    /// Shown as the upper figure in the count text, e.g. "All copies 12/500".
    /// </summary>
    public const int _MAX_NUMBER_OF_COPIES = 500;

    [Header("Factories")]
    [SerializeField] private FactoryInspectorSetup<UI_GenericListCatagory> categoryFactory = null;
    [SerializeField] private FactoryInspectorSetup<UIPublishedCopyBoardItem> itemFactory = null;

    [Header("References")]
    [SerializeField] private TextMeshProUGUI boardCount = null;
    [SerializeField] private GameObject loadingIcon = null;
    [SerializeField] private GameObject listIsEmptyObject = null;
    [SerializeField] private UI_List contentList = null;
    [SerializeField] private GameObject publishCopyButton = null;
    /// <summary>
    /// Filled lazily from publishCopyButton on the first OnRightsUpdated call.
    /// </summary>
    private Button _cachedPublishCopyButton;
    private MouseTextOnHover _cachedPublishTooltip;

    /// <summary>
    /// Items hired directly into the list for the current campaign group; every clear returns them
    /// to the factory.
    /// </summary>
    private readonly List<UIPublishedCopyBoardItem> _currentCampaignItems = new List<UIPublishedCopyBoardItem>();
    /// <summary>
    /// Every category hired since the last clear, used both for returning them to the pool and for
    /// closing the others when one expands.
    /// </summary>
    private readonly List<UI_GenericListCatagory> _hiredCategories = new List<UI_GenericListCatagory>();
    /// <summary>
    /// Model rebuilt on each repopulate; a hired category's Index points into this list, so it must
    /// not change between a rebuild and an expand.
    /// </summary>
    private readonly List<Group> _groups = new List<Group>();
    
    private Group _currentCampaignGroup;
    /// <summary>
    /// Group the user last opened, so the same category reopens after a rebuild; default means
    /// none.
    /// </summary>
    private NGuid _previouslyExpandedGroup;

    /// <summary>
    /// One bucket of boards sharing a group id, holding them in the order they were read.
    /// </summary>
    private class Group
    {
        public string GroupName;
        public NGuid Id;
        public List<Item> GroupList = new List<Item>();
    }

    /// <summary>
    /// Snapshot of one board's data, kept so a UI row can be hired for it later when its category
    /// expands.
    /// </summary>
    private class Item
    {
        public bool IsPublished;
        public string CopyName;
        public string CopyURI;
        public NGuid Id;
    }

    private void Awake()
    {
        categoryFactory.Setup(20);
        itemFactory.Setup(20);
    }

    private void OnEnable()
    {
        // Removing before adding keeps a single subscription even if OnEnable runs again without a
        // matching OnDisable.
        LocalPlayer.OnRightsUpdated -= OnRightsUpdated;
        LocalPlayer.OnRightsUpdated += OnRightsUpdated;
        
        PublishedBoardManager.OnPublishedBoardListChanged -= RepopulateUi;
        PublishedBoardManager.OnPublishedBoardListChanged += RepopulateUi;

        // Clears old rows and shows the loading icon until a list is available.
        LoadContentUI();

        // With an empty cache a refresh is requested, and the rebuild then arrives through the
        // list-changed event; a non-empty cache is shown immediately.
        if (PublishedBoardManager.OurPublishedBoards.Length == 0)
        {
            PublishedBoardManager.RefreshSharedBoardsList();
        }
        else
        {
            RepopulateUi();
            FinishedLoadingContentUI(true);
        }

        // Sets the publish button for the current rights right away instead of waiting for a
        // rights change.
        OnRightsUpdated();
    }

    private void OnDisable()
    {
        LocalPlayer.OnRightsUpdated -= OnRightsUpdated;
        PublishedBoardManager.OnPublishedBoardListChanged -= RepopulateUi;
    }

    private void RecreateUIList()
    {
        // Every previously hired object goes back to its pool first, so a rebuild neither
        // duplicates nor leaks rows.
        ClearAllCurrentUI();

        // Add hired current campaign copies to the first group
        if (_currentCampaignGroup != null)
        {
            for (int j = 0; j < _currentCampaignGroup.GroupList.Count; j++)
            {
                Item copy = _currentCampaignGroup.GroupList[j];
                var item = HireItem(copy.CopyName, copy.CopyURI, copy.IsPublished, copy.Id);
                item.gameObject.SetActive(true);
                _currentCampaignItems.Add(item);
            }
        }

        // Add all other hired copies to a collapsible category
        for (var i = 0; i < _groups.Count; i++)
        {
            // The current campaign group is shown as flat items above, not as a category.
            if (_groups[i] == _currentCampaignGroup) continue;
            // Passing i lets the category find its group in _groups when it is expanded.
            var cat = HireCategory(_groups[i].GroupName, _groups[i].Id, i);
            cat.gameObject.SetActive(true);
            // Reopens the category the user last expanded, so a rebuild does not collapse it.
            if(_previouslyExpandedGroup != default && cat.Id == _previouslyExpandedGroup)
                cat.SetExpand(true);
        }

        // Layout runs once all rows are active, so positions reflect the new contents.
        contentList.Arrange();
    }

    private void ItemOnOnPublishChanged(UIPublishedCopyBoardItem item, bool isPublished)
    {
        PublishedBoardManager.SetPublishedState(item.Id, isPublished);
    }

    private void ItemOnOnDelete(UIPublishedCopyBoardItem item)
    {
         // The board is deleted only when the typed text matches the confirmation word; on a
         // mismatch a message is shown and the board is kept.
         SystemMessage.AskToConfirmDelete("Delete Board",
            "Are you sure you want to delete this published board?\nType 'DELETE' below to confirm.",
            "OK", "DELETE",
            false,
            textMatches =>
         {
             if (!textMatches)
             {
                 SystemMessage.SendSystemMessage("Incorrect delete confirmation", "Board was not deleted", "OK");
                 return;
             }

             // Deletion goes through the manager; no row is removed here directly.
             PublishedBoardManager.DeletePublishedBoard(item.Id);
             
         }, () =>
         {
             
         }, "NO!", () =>
         {

         });
    }

    public void LoadContentUI()
    {
        ClearAllCurrentUI();

        loadingIcon.SetActive(true);
        listIsEmptyObject.SetActive(false);
    }

    public void PublishCopyOfCurrentBoard()
    {
        var current = BoardSessionManager.CurrentBoardInfo;
        // Nothing is published when there is no valid current board.
        if (current.IsValid == false) return;
        PublishedBoardManager.PublishCurrentBoard(current.BoardName, current.Description);
    }

    private void FinishedLoadingContentUI(bool hasContent)
    {
        loadingIcon.SetActive(false);
        // The empty-state object shows only when there is no content.
        listIsEmptyObject.SetActive(!hasContent);
    }

    private void RepopulateUi()
    {
        _groups.Clear();
        // The loop reads only the first count entries of the returned buffer.
        var boards = PublishedBoardManager.OurPublishedBoards.GetBufferUnsafe(out var count);
        for (int i = 0; i < count; i++)
        {
            var board = boards[i];
            // Boards are bucketed by GroupId, the first board of a group supplies its name, and
            // groups keep the order of first appearance; e.g. boards in groups A, B, A give [A,
            // B], with A holding two items.
            GetOrCreateGroupById(board.GroupId, board.GroupName).GroupList.Add(new Item
            {
                Id = board.Id,
                CopyName = board.Name,
                CopyURI = board.ToUri(),
                IsPublished = board.Enabled
            });
        }
        // No groups means count was zero, so the empty-state message is shown.
        FinishedLoadingContentUI(_groups.Count != 0);
        // The figure counts boards, not groups.
        UpdateCopyAmountText(count);
        RecreateUIList();
    }

    private Group GetOrCreateGroupById(NGuid id, string name)
    {
        var idx = FindIndexOfGroupById(id);
        if (idx == -1)
        {
            var newGroup = new Group { Id = id, GroupName = name };
            _groups.Add(newGroup);
            return newGroup;
        }
        return _groups[idx];
    }
    
    private int FindIndexOfGroupById(NGuid id)
    {
        // Returns -1 when no group has the id, which tells GetOrCreateGroupById to add one.
        for (var i = _groups.Count - 1; i >= 0; i--)
        {
            if (_groups[i].Id == id)
                return i;
        }

        return -1;
    }

    private UI_GenericListCatagory HireCategory(string categoryName, NGuid id, int index)
    {
        var catItem = categoryFactory.Hire(false);
        catItem.SetTitle(categoryName);
        catItem.Id = id;
        catItem.Index = index;
        // PreExpand fills or clears the category's rows, and Expand re-lays out the list
        // afterwards.
        catItem.OnPreExpand += CatItemOnOnPreExpand;
        catItem.OnExpand += CatItemOnOnExpand;

        // Stretches the category to the list's width and resets its position; contentList.Arrange
        // then places it.
        var itemSizeDelta = catItem.rect.sizeDelta;
        itemSizeDelta.x = contentList.GetWidth;
        catItem.rect.sizeDelta = itemSizeDelta;
        catItem.rect.anchoredPosition = Vector2.zero;

        _hiredCategories.Add(catItem);
        return catItem;
    }

    /// <summary>
    /// Opening or closing a category changes its height, so the whole list is arranged again.
    /// </summary>
    private void CatItemOnOnExpand(bool obj)
    {
        contentList.Arrange();
    }

    private UIPublishedCopyBoardItem HireItem(string itemName, string uri, bool isPublished, NGuid id)
    {
        var item = itemFactory.Hire(false);
        item.Setup(itemName, uri, isPublished, id);
        item.rect.anchoredPosition = Vector2.zero;
        item.OnDelete += ItemOnOnDelete;
        item.OnPublishChanged += ItemOnOnPublishChanged;
        return item;
    }

    /// <summary>
    /// Accordion behaviour: expanding one category hires rows for its group, while every other
    /// expanded category is closed and cleared.
    /// </summary>
    private void CatItemOnOnPreExpand(UI_GenericListCatagory obj, bool isExpanding)
    {
        for (var i = 0; i < _hiredCategories.Count; i++)
        {
            var catBehaviour = _hiredCategories[i];
            if (catBehaviour == obj)
            {
                if (isExpanding)
                {
                    // Add child objects
                    var items = _groups[obj.Index].GroupList;
                    _previouslyExpandedGroup = obj.Id;
                    for (int j = 0; j < items.Count; j++)
                    {
                        var item = HireItem(items[j].CopyName, items[j].CopyURI, items[j].IsPublished, items[j].Id);
                        obj.SilentlyAddContent(item.gameObject);
                    }
                }
                else
                {
                    // Collapsing clears the rows hired on expand.
                    obj.CloseAndClear();
                }
            }
            else if (catBehaviour.IsExpanded)
            {
                catBehaviour.CloseAndClear();
            }
        }
    }

    private void ClearAllCurrentUI()
    {
        for (var i = 0; i < _hiredCategories.Count; i++)
            _hiredCategories[i].ForceReturnToFactory();
        _hiredCategories.Clear();

        for (var i = 0; i < _currentCampaignItems.Count; i++)
            _currentCampaignItems[i].ForceReturnToFactory();
        _currentCampaignItems.Clear();
    }

    private void UpdateCopyAmountText(int copies)
    {
        boardCount.SetText($"All copies {copies}/{_MAX_NUMBER_OF_COPIES}");
    }

    private void OnRightsUpdated()
    {
        if (_cachedPublishCopyButton == null)
        {
            _cachedPublishCopyButton = publishCopyButton.GetComponent<Button>();
            _cachedPublishTooltip = publishCopyButton.GetComponent<MouseTextOnHover>();
        }

        // Without both components the button can only be shown to owners or hidden.
        if (_cachedPublishTooltip == null || _cachedPublishCopyButton == null)
        {
            publishCopyButton.SetActive(LocalPlayer.Rights.IsOwner);
            return;
        }
        
        // Otherwise the button stays visible but is disabled for non-owners, with a tooltip
        // explaining why.
        publishCopyButton.SetActive(true);
        _cachedPublishCopyButton.interactable = LocalPlayer.Rights.IsOwner;
        _cachedPublishTooltip.mouseHoverText = LocalPlayer.Rights.IsOwner
            ? ""
            : "Only the campaign owner is allowed to publish boards from the campaign";
    }
}
