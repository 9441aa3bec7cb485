using TMPro;
using UnityEngine;

public class SearchTagDisplay : FactoryItemBehaviour
{
    [SerializeField]
    private TMP_Text _text;
    private RectTransform _rect;
    // lets us know how wide the text is in the case AutoSize shrinks it.
    private float lastRecordedWidth;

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

    public float GetWidth(){
        return lastRecordedWidth;
    }

    public void SetXPosition(float x){
        Vector2 pos = Rect.anchoredPosition;
        pos.x = x;
        Rect.anchoredPosition = pos;
    }

    public void SetText( string str )
    {
        // we set enabled and anchored to a size already, so we need to turn this off
        _text.enableAutoSizing = false;
        // this method is designed for use at runtime in our circumstance.
        _text.SetText(str,true);
        // force the mesh update, which is expensive but potentially necessary to guarantee text effect parameters are up to date.
        _text.ForceMeshUpdate();


        // Only the width changes; the height set in the layout is kept.
        var size = Rect.sizeDelta;

        // The rendered values *should* be what we hit.
        // this will catch what we need, as it includes margins and such.
        lastRecordedWidth = _text.GetRenderedValues(false).x + 8.0f;

        size.x = lastRecordedWidth;
        Rect.sizeDelta = size;
    }

    protected override void OnReturnToFactory()
    {
        base.OnReturnToFactory();

        _text.text = "";
        gameObject.SetActive( false );
    }
}
