/*
 * Carries a UI object through a drag. Setup, needed before End, saves the object's parent and
 * lifts it to the GUI root. Drop may replace that parent with a slot, and End reparents the object
 * there, centred, with raycasts restored.
 */
using Bounce.ManagedCollections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public class DragAndDropBoardTool : BoardTool 
{
    public static bool IsDragging => _isDragging;
    public static bool _isDragging;

    private Vector2 _startPos;

    public static GameObject LastDragObject => _dragObject;

    private static GameObject _dragObject;
    private Transform _parent;

    public void Setup(GameObject dragObject)
    {
        _dragObject = dragObject;
        _parent = _dragObject.transform.parent;

        _dragObject.transform.SetParent(GUIManager.Instance.transform, true);
        
        //allow raycast to check next thing without DnD gameobject blocking
        _dragObject.GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    public void Drop(Transform slot)
    {
        if (slot != null)
            _parent = slot;
    
        SwitchToOwnDefaultTool();
    }

    public override void Begin()
    {
        _isDragging = true;
        base.Begin();
    }

    public override void End()
    {
        base.End();
        _isDragging = false;

        // false drops the world position, so the zeroed local position then centres the object. A
        // null Drop slot sends it back to its old parent.
        _dragObject.transform.SetParent(_parent, false);
        _dragObject.transform.localPosition = Vector3.zero;
        _dragObject.GetComponent<CanvasGroup>().blocksRaycasts = true;
    }
    
}
