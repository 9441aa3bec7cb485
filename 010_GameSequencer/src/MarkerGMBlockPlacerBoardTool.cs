/*
 * Placer variant that creates a marker block with a new marker id in Begin. Placing onto a hovered
 * GM block tries to add the marker there at that block's position. Otherwise a standalone marker
 * is added at the hit point.
 */
using System;
using DataModel;
using TaleSpire.GameMaster.Blocks;
using UnityEngine;

public class MarkerGMBlockPlacerBoardTool : GMBlockPlacerBoardTool
{
	public override void Begin()
	{
		base.Begin();
		_GMBlock.MarkerBlock = new MarkerBlock(new MarkerGuid(Guid.NewGuid()));
	}

	protected override void AddToBlock(GMDataBlockBase block)
	{
		_GMBlock.MarkerBlock.Position = block.WorldPosition;
		// The result is not checked, and the base click handler returns to the default tool either
		// way.
		block.TryAddingMarker(_GMBlock.MarkerBlock);
	}

	protected override void AddBlock(Vector3 pos)
	{
		_GMBlock.MarkerBlock.Position = pos;
		// The marker's height is taken from the camera's hide plane height at the moment of the
		// click.
		_GMBlock.MarkerBlock.Height = CameraController.HidePlaneHeight;
		MarkerManager.AddMarker(_GMBlock.MarkerBlock);
	}
}
