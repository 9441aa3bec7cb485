/*
 * Marker placed at a height on the floor strip. Setup stores the world position and a height and
 * sets the marker's y to world y divided by the parent's ScaleValue, with x fixed at 10. Click
 * moves the camera to that y, or also sets a cut plane when the height is nonzero.
 */
using UnityEngine;

public class UI_FloorMarkerItem : FactoryItemBehaviour
{
    private RectTransform _rect;
    private Vector3 _position;
    private float _height;
    private UI_FloorControllers _parent;

    void Awake()
    {
        _rect = GetComponent<RectTransform>();
    }

    public void Setup(UI_FloorControllers parent, Vector3 position, float height)
    {
        _position = position;
        _height = height;
        _parent = parent;

        Vector2 anchor = _rect.anchoredPosition;
        // A zero y stays 0 without dividing, so a zero ScaleValue cannot turn it into NaN.
        anchor.y = _position.y == 0 ? 0 : _position.y / _parent.ScaleValue;
        anchor.x = 10;
        _rect.anchoredPosition = anchor;
    }

    public void Click()
    {
        if (_height == 0)
        {
            CameraController.MoveToHeight(_position.y, true);
        }
        else
        {
            CameraController.TransitionToHeightAndSetCutPlane(_position.y, _height);
        }
    }
}
