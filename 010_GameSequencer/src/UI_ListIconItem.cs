/*
 * A list row with a title, a description and an inventory slot; both SetData overloads pass their
 * NGuid or CreatureDataV2 to the slot's content with true as the second argument.
 */
using Bounce.Unmanaged;
using TMPro;
using UnityEngine;

public class UI_ListIconItem : UIListItem
{
    [SerializeField] private TextMeshProUGUI _TXT_title;
    [SerializeField] private TextMeshProUGUI _TXT_description;
    [SerializeField] private UI_InventorySlot _slot;
    public void SetTitle(string title)
    {
        _TXT_title.text = title;
    }
    
    public void SetDescription(string text)
    {
        _TXT_description.text = text;
    }

    public void SetData(NGuid guid)
    {
        _slot.GetContent().SetData(guid, true);
    }

    public void SetData(CreatureDataV2 creatureSpawnData)
    {
        _slot.GetContent().SetData(creatureSpawnData, true);
    }
}
