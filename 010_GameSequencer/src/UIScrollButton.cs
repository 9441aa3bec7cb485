/*
 * Drag-to-adjust button. StartScroll records the mouse height. Each Update while scrolling turns
 * the vertical mouse offset into a value, reports it and nudges the button up or down. Releasing
 * the left mouse button ends the scroll, reports the final value and resets position and scale.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class UIScrollButtonFloat : UnityEvent<float>
{
}

public class UIScrollButton : UIMonoBehaviour
{
    [SerializeField] private float scrollMultipler = .01f;
    [SerializeField] private UIScrollButtonFloat OnDragValueUpdate;
    [SerializeField] private UIScrollButtonFloat OnDragValueEnd;
    /// <summary>
    /// With the default multiplier of 0.01, a 150-pixel upward drag gives 1.5.
    /// </summary>
    public float Value => _scrollAmount * scrollMultipler;
    private bool _isScrolling;
    private float _scrollAmount;
    private float _startPos;

    public void StartScroll()
    {
        // Ignored while a scroll is running, so the start point is not reset partway through a
        // drag.
        if (!_isScrolling)
        {
            _scrollAmount = 0;
            _isScrolling = true;
            _startPos = MouseManager.Position.y;
        }
    }

    public void Update()
    {
        if (_isScrolling)
        {
            _scrollAmount = MouseManager.Position.y - _startPos;
            OnDragValueUpdate?.Invoke(Value);
            // Offsets the button between -3 and 3 for values from -1 to 1. For example, 0.5
            // normalizes to 0.75, which gives an offset of 1.5.
            var normalize = Mathf.InverseLerp(-1, 1, Value);
            Rect.anchoredPosition = new Vector2(Rect.anchoredPosition.x, Mathf.Lerp(-3, 3, normalize));
            if (Input.GetMouseButtonUp(0))
            {
                EndScroll();
            }
        }
    }

    public void OnHover()
    {
        Rect.localScale = Vector3.one * 1.2f;
    }

    public void OnEndHover()
    {
        Rect.localScale = Vector3.one * 1f;
    }

    public void EndScroll()
    {
        _isScrolling = false;
        OnDragValueEnd?.Invoke(Value);
        Rect.anchoredPosition = new Vector2(Rect.anchoredPosition.x, 0);
        Rect.localScale = Vector3.one * 1f;
    }
}
