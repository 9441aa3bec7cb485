/*
 * Adds the interaction menu for a cinematic block placed on the board. Its single Open entry
 * passes the block to the cutscene manager. Delete removes the block's cinematic, and button 1
 * hands this button to the interact-menu board tool.
 */
using Bounce.Unmanaged;
using TaleSpire.GameMaster.Blocks;
using Unity.Mathematics;
using UnityEngine;
public class GMBlockButtonCinematic : MonoBehaviour, IGMInteractMenu
{
    [SerializeField]
    private GMDataBlockBase _base;
    public float3 WorldPosition => transform.position;

    public void OnDelete()
    {
        _base.DeleteCinematic();
    }

    public void OnOpenMenu(MapMenu map)
    {
        map.AddItem(Open, "Open", "", "", Icons.GetIconSprite("open"), null);
    }

    private void Open(MapMenuItem arg1, object arg2)
    {
        CutsceneManager.OpenGMBlock(_base.CinematicBlock);
    }

    /// <summary>
    /// Any index other than 1 is ignored.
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
