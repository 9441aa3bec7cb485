/*
 * Reports drag motion instead of moving anything: each drag step sends the pointer's delta since
 * the last event to OnDragChange. It also sets a cursor icon, at Prop priority while hovered and
 * at Chapters priority while dragging, and clears each at the priority it was set with.
 */
using System;
using TaleSpire;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class UI_SimpleDragMessage : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    private Vector2 _posOffset;
    [Serializable]
    private class OnVector2Change : UnityEvent<Vector2>
    {
        
    }
    [SerializeField] private OnVector2Change OnDragChange;
    [SerializeField] private MouseManager.CursorIcon.MouseTypeIcon iconType;
    public void OnBeginDrag(PointerEventData eventData)
    {
      MouseManager.CursorIcon.SetIcon(iconType, MouseManager.CursorIcon.Priority.Chapters);
      Debug.Log("Begin Drag");
    }

    public void OnDrag(PointerEventData eventData)
    {
       OnDragChange?.Invoke(eventData.delta);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        MouseManager.CursorIcon.ClearIconAtPriority(MouseManager.CursorIcon.Priority.Chapters);
        Debug.Log("End Drag");
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
      MouseManager.CursorIcon.SetIcon(iconType, MouseManager.CursorIcon.Priority.Prop);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      // Leaving during a drag clears only the hover icon; the drag icon stays until OnEndDrag.
      MouseManager.CursorIcon.ClearIconAtPriority(MouseManager.CursorIcon.Priority.Prop);
    }
}
