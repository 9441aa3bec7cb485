/*
 * Drags its object with the pointer and keeps the offset taken at drag start, so the object does
 * not jump to put its position under the cursor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_SimpleDrag : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    private Vector2 _posOffset;

    public void OnBeginDrag(PointerEventData eventData)
    {
        _posOffset = new Vector2(transform.position.x, transform.position.y) - eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.position = eventData.position + _posOffset;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        
    }
}
