/*
 * Acts as a drop target holding one inventory icon. Awake adds pointer-enter and pointer-exit
 * entries to the EventTrigger, which play animator highlights while an icon is dragged, and adopts
 * any icon already in its container. OnDrop and PushContent move the icon into the container so
 * that only this slot references it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(EventTrigger))]
public class UI_InventorySlot : FactoryItemBehaviour, IDropHandler
{
    private Animator anim;
    [SerializeField]
    private Transform _container = null;

    private EventTrigger _trigger;
    private UI_InventoryIcon _icon = null;

    protected virtual void Awake()
    {
        _trigger = GetComponent<EventTrigger>();
        anim = GetComponent<Animator>();
        
        EventTrigger.Entry enterEntry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerEnter,
        };
        enterEntry.callback.AddListener(delegate { OnPointerEnterEntry(); });
        _trigger.triggers.Add(enterEntry);
        
        EventTrigger.Entry exitEntry = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerExit,
        };
        exitEntry.callback.AddListener(delegate { OnPointerExitEntry(); });
        _trigger.triggers.Add(exitEntry);

        // An icon placed in the container beforehand becomes this slot's content at startup.
        if (_container.childCount > 0)
        {
            PushContent(_container.GetChild(0).GetComponent<UI_InventoryIcon>());
        }
    }

    private void OnPointerExitEntry()
    {
        // Hover animations play only while some icon is being dragged.
        if(anim != null && UI_InventoryIcon.isDragging)
            anim.SetTrigger("Normal");
    }
    private void OnPointerEnterEntry()
    {
        if (anim != null && UI_InventoryIcon.isDragging)
            anim.SetTrigger("Highlighted");
    }

    public Transform GetContainer()
    {
        return _container;
    }

    public UI_InventoryIcon GetContent()
    {
        return _icon;
    }

    /// <summary>
    /// Replaces the reference and clears it from any other slot that still points at the icon.
    /// </summary>
    public void PushContent(UI_InventoryIcon icon)
    {
        // Each icon belongs to at most one slot, so every other slot in the scene still pointing
        // at it is cleared first.
        ReleaseFromOtherSlots(icon);
        _icon = icon;
        _icon.SetSlot(this);
        _icon.transform.SetParent(_container, false);
        _icon.transform.localPosition = Vector3.zero;
    }

    private void ReleaseFromOtherSlots(UI_InventoryIcon icon)
    {
        foreach (var slot in FindObjectsOfType<UI_InventorySlot>())
        {
            if (slot != this && slot._icon == icon)
                slot._icon = null;
        }
    }
    
    public void OnDrop(PointerEventData eventData)
    {
        // Dropping ends the drag, so board tools come back on here.
        BoardToolManager.EnableTools(true);
        
        var icon = eventData.pointerDrag.GetComponent<UI_InventoryIcon>();
        if (icon != null)
        {
            if (anim != null)
                anim.SetTrigger("Pressed");
            PushContent(icon);
        }
    }
}
