/*
 * Makes a list child draggable: a drag lifts it out onto the GUIManager root, it follows the
 * mouse, and on release it returns to the list at the index from EndDragAtIndex.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_ReorderableListItem : MonoBehaviour
{
    private Transform _parent;

    public bool IsBeingDragged { get; private set; }

    public void OnBeginDrag(BaseEventData eventData)
    {
        Debug.Log("OnBeginDrag");
		
        // The flag keeps a repeated begin event from recording the GUIManager root as the parent.
        if (!IsBeingDragged)
        {
            _parent = transform.parent;
            transform.SetParent(GUIManager.Instance.transform);
            IsBeingDragged = true;
            _parent.GetComponent<UI_ReorderableList>().StartDrag();
        }
    }

    public void OnBeingDraged(BaseEventData eventData)
    {
        transform.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y) - GetComponent<RectTransform>().rect.center;
    }

    public void OnDragEndDrag(BaseEventData eventData)
    {
        Debug.Log("OnDragEndDrag");
        transform.SetParent(_parent);
        transform.SetSiblingIndex(_parent.GetComponent<UI_ReorderableList>().EndDragAtIndex());
        IsBeingDragged = false;
    }
}
