/*
 * Drag-scrolls the target RectTransform vertically inside rect, adding each drag's vertical delta
 * to its position and reporting the clamped y through OnMove. On release, a last delta of size 5
 * or more is eased down to 0 by a tween whose values are applied as further deltas, so the content
 * coasts. Starting a new drag destroys that tween.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Tweening;
using UnityEngine.Events;

public class UISimpleVerticalScrollview : MonoBehaviour,
    IDragHandler,
    IBeginDragHandler,
    IEndDragHandler
{
    [System.Serializable]
    private class FloatEvent : UnityEvent<float>
    {
    }

    [SerializeField] private FloatEvent OnMove;

    [SerializeField] private RectTransform target;
    [SerializeField] private RectTransform rect;

    private float _delta;

    private Tween _slowDown;

    public void OnDrag(PointerEventData eventData)
    {
        SetDelta(eventData.delta.y);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _slowDown?.Destroy();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _slowDown?.Destroy();

        if (Mathf.Abs(_delta) < 5)
        {
            return;
        }

        _slowDown = Tween.to(_delta, 0f, 1, Tween.EaseType.easeInOutCubic, t => { SetDelta((float) t.Value); });
    }

    private void SetDelta(float delta)
    {
        Vector2 pos = target.anchoredPosition;
        _delta = delta;
        pos.y += _delta;
        // Lower bound example: content 1000 high in a 400-high view gives -(1000 - 400 + 50) =
        // -650, and the upper bound 0 is the starting edge.
        pos.y = Mathf.Max(pos.y, -(target.rect.height - rect.rect.height + 50));
        pos.y = Mathf.Min(pos.y, 0);
        target.anchoredPosition = pos;

        OnMove?.Invoke(pos.y);
    }
}
