/*
 * A removable tag chip. SetText stores its owner, shows the text, widens the rect to the text's
 * preferred width and asks the parent's layout component to relayout. Closing removes the tag from
 * the owner and returns the chip to the factory, which clears it, hides it and triggers another
 * relayout.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class SearchTag : FactoryItemBehaviour
{
    private ISearchTagOwner _db;

    [SerializeField]
    private TMP_Text _text;

    private RectTransform _rect;
    protected RectTransform Rect
    {
        get
        {
            if ( _rect == null )
            {
                _rect = GetComponent<RectTransform>();
            }

            return _rect;
        }
    }

    public void SetText( ISearchTagOwner db, string str )
    {
        _db = db;
        _text.autoSizeTextContainer = true;
        _text.text = str;

        Vector2 size = Rect.sizeDelta;
        size.x = _text.preferredWidth;
        Rect.sizeDelta = size;

        UpdateContainer();
    }

    public void OnClose()
    {
        // RemoveTag must run before ReturnToFactory, because returning clears the text that serves
        // as the key.
        _db.RemoveTag( _text.text );
        ReturnToFactory();
    }

    private void UpdateContainer()
    {
        Transform parent = transform.parent;
        if ( parent != null )
        {
            var updateComp = parent.GetComponent<IUIContainerLayoutUpdate>();
            updateComp?.LayoutUpdate();
        }
    }

    protected override void OnReturnToFactory()
    {
        base.OnReturnToFactory();

        _text.text = "";

        gameObject.SetActive( false );

        UpdateContainer();
    }
}
