/*
 * Placer variant that stores the current scene atmosphere in an atmosphere block. Begin gives the
 * block a new id and a snapshot of the atmosphere, then opens the atmosphere panel. On placement
 * the data is read again, and the block is either merged into the hovered GM block or added as a
 * new block. Atmosphere editing is then reopened on it.
 */
using System;
using DataModel;
using TaleSpire.GameMaster.Blocks;
using UnityEngine;

public class AtmosphereGMBlockPlacerBoardTool : GMBlockPlacerBoardTool
{
	public override void Begin()
	{
		base.Begin();
		_GMBlock.AtmosphereBlock = new AtmosphereBlock
		{
			Id = new Bounce.Unmanaged.NGuid(Guid.NewGuid()),
			Data = AtmosphereManager.Instance.GetAtmosphere()
		};
		AtmosphereManager.Instance.EndEditAtmosphere(true);
		if (GUIManager.HasInstance)
		{
			GUIManager.Instance.OpenBorderPanel(GUIManager.BorderPanels.AtmospherePanel, true);
		}
	}

	protected override void AddToBlock(GMDataBlockBase block)
	{
		// The atmosphere is read again at placement time, so changes made after Begin are
		// included.
		_GMBlock.AtmosphereBlock.Data = AtmosphereManager.Instance.GetAtmosphere();
		_GMBlock.AtmosphereBlock.Position = block.WorldPosition;
		// Editing reopens only when the hovered block accepted the atmosphere and an
		// AtmosphereManager exists.
		if (block.TryAddingAtmosphere(_GMBlock.AtmosphereBlock) && AtmosphereManager.HasInstance)
		{
			AtmosphereManager.Instance.EditAtmosphere(_GMBlock.AtmosphereBlock);
			GUIManager.Instance.OpenBorderPanel(GUIManager.BorderPanels.AtmospherePanel, true);
		}
	}

	protected override void AddBlock(Vector3 pos)
	{
		_GMBlock.AtmosphereBlock.Data = AtmosphereManager.Instance.GetAtmosphere();
		_GMBlock.AtmosphereBlock.Position = pos;
		// Editing is opened before the block is registered, and the add to GmBlockManager happens
		// even when no AtmosphereManager exists.
		if (AtmosphereManager.HasInstance)
		{
			AtmosphereManager.Instance.EditAtmosphere(_GMBlock.AtmosphereBlock);
			GUIManager.Instance.OpenBorderPanel(GUIManager.BorderPanels.AtmospherePanel, true);
		}
		GmBlockManager.AddAtmosphereBlock(_GMBlock.AtmosphereBlock);
	}

	public override void OnOpenMenu(MapMenu map)
	{
		base.OnOpenMenu(map);
		map.AddItem(ApplyAtmosphere, "Apply Atmosphere", "", "", null, null, true, false);
	}

	/// <summary>
	/// Menu action that applies the block's stored atmosphere data to the scene.
	/// </summary>
	private void ApplyAtmosphere(MapMenuItem arg1, object arg2)
	{
		AtmosphereManager.Instance.SetAtmosphere(_GMBlock.AtmosphereBlock.Data, true);
	}
}
