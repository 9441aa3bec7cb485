/*
 * Adds the interaction menu for an atmosphere block placed on the board. The menu offers Apply,
 * which sets the block's atmosphere data, and Edit, which opens it in the atmosphere editor and
 * panel. Deleting the block first ends any edit that targets it. Pressing button 1 hands this
 * button to the interact-menu board tool.
 */
using Bounce.Unmanaged;
using System;
using TaleSpire.GameMaster.Blocks;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public class GMBlockButtonAtmosphere : MonoBehaviour, IGMInteractMenu
{
    [SerializeField]
    private GMDataBlockBase _base;
    public float3 WorldPosition => transform.position;

    /// <summary>
    /// If the atmosphere editor is currently editing this very block, the edit is ended before the
    /// block's atmosphere is deleted.
    /// </summary>
    public void OnDelete() 
    {
        if (AtmosphereManager.HasInstance && AtmosphereManager.Instance.CurrentEditBlock == _base.AtmosphereBlock)
        {
            AtmosphereManager.Instance.EndEditAtmosphere(true);
        }

        _base.DeleteAtmosphere();
    }

    public void OnOpenMenu(MapMenu map)
    {
        map.AddItem(OnApply, "Apply", "", "", Icons.GetIconSprite("apply"), null);
        map.AddItem(OnEdit, "Edit", "", "", Icons.GetIconSprite("edit"), null);
    }

    /// <summary>
    /// Nothing happens when no AtmosphereManager exists. Otherwise the edit starts before the
    /// atmosphere border panel is opened.
    /// </summary>
    private void OnEdit(MapMenuItem arg1, object arg2)
    {
        if (AtmosphereManager.HasInstance)
        {
            AtmosphereManager.Instance.EditAtmosphere(_base.AtmosphereBlock);

            GUIManager.Instance.OpenBorderPanel(GUIManager.BorderPanels.AtmospherePanel, true);
        }
    }

    private void OnApply(MapMenuItem arg1, object arg2)
    {
        AtmosphereManager.Instance.SetAtmosphere(_base.AtmosphereBlock.Data, true);
    }

    /// <summary>
    /// Only index 1 does anything. The static block field is set before the tool switch, so the
    /// interact-menu tool is entered with this button as its target.
    /// </summary>
    public void ButtonPress(int index)
    {
        if (index == 1)
        {
            GMBlockInteractMenuBoardTool.block = this;
            BoardToolManager.Instance.SwitchToTool<GMBlockInteractMenuBoardTool>(BoardToolManager.Type.Normal);
        }
    }
}
