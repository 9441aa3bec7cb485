using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A drop target that holds at most one icon and highlights on hover only while an icon is dragged.
/// </summary>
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

        // An icon placed in the container ahead of time is adopted as the slot's content.
        if (_container.childCount > 0)
        {
            PushContent(_container.GetChild(0).GetComponent<UI_InventoryIcon>());
        }
    }

    private void OnPointerExitEntry()
    {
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
    /// Replaces the reference without clearing the icon's former slot, which keeps pointing at it.
    /// </summary>
    public void PushContent(UI_InventoryIcon icon)
    {
        _icon = icon;
        _icon.SetSlot(this);
        _icon.transform.SetParent(_container, false);
        _icon.transform.localPosition = Vector3.zero;
    }
    
    public void OnDrop(PointerEventData eventData)
    {
        // Tools are re-enabled here as well, since the drop can come before the icon's own
        // OnEndDrag.
        BoardToolManager.EnableTools(true);
        
        var icon = eventData.pointerDrag.GetComponent<UI_InventoryIcon>();
        if (icon != null)
        {
            anim.SetTrigger("Pressed");
            PushContent(icon);
        }
    }
}
