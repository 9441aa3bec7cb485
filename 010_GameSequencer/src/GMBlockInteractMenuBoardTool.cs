/*
 * Opens a map menu at the static block's position, lets the block add its own items, then appends
 * Delete. The static block must be set before switching here, and End nulls it.
 */
using TaleSpire.GameMaster.Blocks;
using UnityEngine;

public class GMBlockInteractMenuBoardTool : MenuBoardTool
{
	public static IGMInteractMenu block;

	public override void Begin()
	{
		base.Begin();
		MapMenu map = MapMenuManager.OpenMenu(block.WorldPosition);
		block.OnOpenMenu(map);
		map.AddItem(DeleteBlock, "Delete", "", "", Icons.GetIconSprite("delete"));
	}

	private void DeleteBlock(MapMenuItem arg1, object arg2)
	{
		block.OnDelete();
	}

	public override void End()
	{
		base.End();
		block = null;
	}
}
