/*
 * Draggable pin on a vertical strip that reports its y through OnDragEvent at the start, during
 * and at the end of each drag. Dragging moves the pin parent by the pointer delta divided by
 * GameSettings.UIScale, clamped between 0 and the canvas height, and changes its width by the
 * horizontal delta. Dropping or ending the drag restores the width recorded in Start. SetValue
 * places the pin from outside without raising events.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class UI_FloorPin : MonoBehaviour, IBeginDragHandler, IDragHandler, IDropHandler,
    IEndDragHandler
{
    public enum EventStage
    {
        BEGIN_DRAG,
        DRAG,
        END_DRAG
    }

    public event Action<EventStage, float> OnDragEvent;

    [FormerlySerializedAs("_controllerTransform")] [SerializeField]
    private RectTransform _canvasTransform;

    [SerializeField] private RectTransform _pinParent;

    [SerializeField] private GameObject _downArrow;
    [SerializeField] private GameObject _upArrow;

    private float _value;

    private float _startWidth;

    public void OnBeginDrag(PointerEventData eventData)
    {
        OnDragEvent?.Invoke(EventStage.BEGIN_DRAG, _pinParent.anchoredPosition.y);
    }

    private void Start()
    {
        _startWidth = _pinParent.GetWidth();

        _downArrow.SetActive(false);
        _upArrow.SetActive(false);

        _value = _pinParent.anchoredPosition.y;
    }

    public void SetValue(float value)
    {
        // The unclamped value is kept so that UpdateUI can reapply it later, for example after the
        // canvas height changes. Only the displayed position is clamped.
        _value = value;

        Vector2 anchors = _pinParent.anchoredPosition;
        anchors.y = value;
        // The up arrow shows only when the value lies above the canvas top. Values below 0 are
        // clamped to 0 with no indicator set here.
        if (anchors.y > _canvasTransform.GetHeight())
        {
            _upArrow.SetActive(true);
        }
        else
        {
            _upArrow.SetActive(false);
        }

        anchors.y = Unity.Mathematics.math.clamp(anchors.y, 0, _canvasTransform.GetHeight());
        _pinParent.anchoredPosition = anchors;
    }

    public void UpdateUI()
    {
        SetValue(_value);
    }

    public void OnDrag(PointerEventData eventData)
    {
        float width = _pinParent.GetWidth();
        Vector2 anchors = _pinParent.anchoredPosition;
        anchors.y += eventData.delta.y / GameSettings.UIScale;
        anchors.y = Unity.Mathematics.math.clamp(anchors.y, 0, _canvasTransform.GetHeight());
        _pinParent.anchoredPosition = anchors;

        // Width shrinks as the pointer moves right and grows as it moves left: a delta.x of 20 at
        // UIScale 2 takes 10 off the width.
        _pinParent.SetWidth(width - (eventData.delta.x / GameSettings.UIScale));

        OnDragEvent?.Invoke(EventStage.DRAG, _pinParent.anchoredPosition.y);
    }

    private void OnDropAndCancelled()
    {
        _pinParent.SetWidth(_startWidth);
        OnDragEvent?.Invoke(EventStage.END_DRAG, _pinParent.anchoredPosition.y);
    }

    public void OnDrop(PointerEventData eventData)
    {
        OnDropAndCancelled();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        OnDropAndCancelled();
    }

    public void Enable(bool value)
    {
        _pinParent.gameObject.SetActive(value);
    }
}
