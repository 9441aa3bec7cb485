/*
 * A pooled entry in the player's board list. Setup stores the panel and board info and fills the
 * title, description and default checkmark. Join loads the stored board. When the entry goes back
 * to the pool it drops the panel and resets its height to the closed 38 units.
 */
using TMPro;
using UnityEngine;

public class UIPlayerBoardPanelBoardItem : FactoryItemBehaviour
{
    private const float CLOSED_HEIGHT = 38;

    public RectTransform Rect;

    [SerializeField] private TextMeshProUGUI _title;
    [SerializeField] private TextMeshProUGUI _description;

    [SerializeField] private GameObject _defaultCheckmark;
    [SerializeField] private GameObject _deleteBoardItem;
    private Transform _deleteBoardItemTransform;

    private UIPlayerBoardsPanel _panel;
    private BoardInfo _info;

    public BoardGuid Id => _info.Id;

    private void Awake()
    {
        Rect = GetComponent<RectTransform>();

        // The delete element is made a child of this entry and starts hidden.
        _deleteBoardItemTransform = _deleteBoardItem.transform;        
        _deleteBoardItemTransform.SetParent(transform);
        
        _deleteBoardItem.SetActive(false);
    }

    protected override void OnReturnToFactory()
    {
        _panel = null;
        
        // A reused entry always starts at the closed height, whatever height it had before.
        GetComponent<RectTransform>().SetHeight(CLOSED_HEIGHT);
        
        base.OnReturnToFactory();
    }

    public void Setup(UIPlayerBoardsPanel panel, BoardInfo boardInfo, BoardGuid defaultBoardId)
    {
        _panel = panel;
        _info = boardInfo;

        _title.text = boardInfo.BoardName;
        _description.text = boardInfo.Description;

        _defaultCheckmark.SetActive(boardInfo.Id == defaultBoardId);
    }

    public void Join()
    {
        CampaignSessionManager.LoadBoard(_info);
    }
}
