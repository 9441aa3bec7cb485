/*
 * Base class that gives subclasses a RectTransform, fetched on first access and then cached.
 */
using UnityEngine;

public class UIMonoBehaviour : MonoBehaviour
{
    private RectTransform _rect;
    protected RectTransform Rect
    {
        get 
        {
            if (_rect == null)
            {
                _rect = GetComponent<RectTransform>();
            }
            return _rect;
        }
    }
}
