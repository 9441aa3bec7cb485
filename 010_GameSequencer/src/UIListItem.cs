/*
 * Base row for UIList. It finds its list on the parent in Start, forwards pointer clicks to the
 * list's SelectUIListItem, and cross-fades a background image between the normal and selection
 * colours when the list selects or deselects it. Rows are pooled through the factory base, and
 * returning one deselects it first so it comes back with the normal colour.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class UIListItem : FactoryItemBehaviour, IPointerClickHandler
{
    [SerializeField] 
    private Image _backgroundImage;
    
    [SerializeField] 
    private Color _selectionColor;
    
    [SerializeField]
    private Color _normalColor;

    [SerializeField] 
    private float _itemHeight = 50f;
    
    protected UIList _list;

    protected virtual void Start()
    {
        _list = transform.parent.GetComponent<UIList>();
        if (_backgroundImage != null)
        {
            // A zero duration snaps the image to the normal colour at start, without a fade.
            _backgroundImage.CrossFadeColor(_normalColor, 0,true, false);
        }
    }
    public virtual void Click()
    {
        _list.SelectUIListItem(this);
    }

    public virtual void Select()
    {
        if (_backgroundImage != null)
        {
            _backgroundImage.CrossFadeColor(_selectionColor, 0.05f, true, false);
        }
    }
    public virtual void Deselect()
    {
        if (_backgroundImage != null)
        {
            _backgroundImage.CrossFadeColor(_normalColor, 0.05f, true, false);
        }
    }

    protected override void OnReturnToFactory()
    {
        Deselect();
        base.OnReturnToFactory();
    }

    public virtual void ExecuteAction()
    {
        
    }

    public float GetHeight()
    {
        return _itemHeight;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Click();
    }
}
