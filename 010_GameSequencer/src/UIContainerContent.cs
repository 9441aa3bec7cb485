/*
 * Holds a UI panel's role visibility flags, its outside-of-boards flag, its icon, name and
 * preferred width, and passes Open and Close on to the components that implement the nested
 * IOnOpen or IOnClose interface, found on this object and its active children.
 */
using UnityEngine;


public class UIContainerContent : MonoBehaviour
{

    [Header("Visability")]
    public bool PlayerVisable;
    public bool GMVisable;
    public bool SpectatorVisable;
    
    [Header("Outside of boards")]
    public bool AllowedOutsideOfBoards;

    [Header("Setup")]
    [SerializeField] private Sprite _icon;
    [SerializeField] private string _panelName;

    [SerializeField] private int _preferedWidth = 300;

    public interface IOnOpen
    {
        void OnOpen();
    }

    public interface IOnClose
    {
        void OnClose();
    }

    private RectTransform _rect;
    public RectTransform Rect
    {
        get
        {
            // Fetched on first use and then cached, so Rect also works when it is read before
            // Awake.
            if (_rect == null)
                _rect = GetComponent<RectTransform>();
            return _rect;
        }
    }
    public Sprite Icon => _icon;

    public string PanelName => _panelName;


    public void Open()
    {
        foreach (IOnOpen toOpen in GetComponentsInChildren<IOnOpen>())
        {
            toOpen.OnOpen();
        }
    }

    public void Close()
    {
        foreach (IOnClose toClose in GetComponentsInChildren<IOnClose>())
        {
            toClose.OnClose();
        }
    }
}
