/*
 * Event trigger base that tracks a hover flag and gives subclasses hover-start and hover-end
 * hooks. Pointer enter sets the flag before the base trigger runs. Pointer exit, drag end and
 * cancel run the base trigger first and then clear the flag.
 */
using UnityEngine.EventSystems;

public class UIEventTriggersBase : EventTrigger
{
    private bool _hovering;

    public bool IsHovering => _hovering;

    private void StartHovering()
    {
        _hovering = true;
        OnHoverStart();
    }

    private void EndHovering()
    {
        _hovering = false;
        OnHoverEnd();
    }

    protected virtual void OnHoverStart()
    {
    }

    protected virtual void OnHoverEnd()
    {
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        StartHovering();
        base.OnPointerEnter(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);
        EndHovering();
    }

    public override void OnCancel(BaseEventData eventData)
    {
        base.OnCancel(eventData);
        EndHovering();
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        EndHovering();
    }
}
