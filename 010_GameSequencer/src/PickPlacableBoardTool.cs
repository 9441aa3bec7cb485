/*
 * Highlights the placeable under the cursor while the slide-object modifier is held, and hands
 * control back to the default tool once it is released. Each CallUpdate picks through
 * PixelPickingManager and keeps _lastAsset on the hovered placeable. OnCameraClick acts on that
 * handle. A button 0 press deletes the asset and reopens the place tool at its origin and yaw. A
 * button 1 release without panning deletes it. A button 2 release starts the place tool at its
 * base without deleting it.
 */
using static BouncePhysics;
using static ControllerManager;
using DataModel;
using UnityEngine;

public class PickPlacableBoardTool : BuildingBoardTool
{
	[SerializeField] private SerializableCollisionQueryFilter _selectionMask;
	private readonly PlaceableHandle _lastAsset = new PlaceableHandle();
	private bool _leftButtonDown = false;

	private Vector3 _dragStart = Vector3.zero;

	private bool _btn_snapModifier => Modifiers.BtnSlideObjectModifier.IsDown;

	public override void Begin()
	{
		_leftButtonDown = false;
		CreateHelpText();
		base.Begin();
	}

	public override void Back()
	{
		_lastAsset?.ApplyHighlight(false);
		_lastAsset.Clear();
	}

	public override void End()
	{
		_lastAsset?.ApplyHighlight(false);
		_lastAsset.Clear();
		base.End();
	}

	public override void CallUpdate()
	{
		base.CallUpdate();

		if (!_btn_snapModifier)
		{
			SwitchToOwnDefaultTool();
			return;
		}

		var pickedKind = PixelPickingManager.TryGetPicked(out var interactionPoint, out var placeableRef, out var creatureBoardAsset, out var pickedUnityObject);
		// Any pick that is not a placeable, including no hit at all, clears the highlight and the
		// handle, so clicks then do nothing.
		if (pickedKind != PixelPickingManager.PickedKind.Placeable)
		{
			_lastAsset.ApplyHighlight(false);
			_lastAsset.Clear();
			return;
		}

		if (placeableRef.IsCreated)
		{
			// Draw box over asset
			Indicators.DrawBounds(placeableRef.SelectionBounds);
		}

		// The highlight is switched off on the old asset before the handle changes, so only one
		// asset is lit at a time.
		if (_lastAsset.ValidReplacement(placeableRef))
		{
			_lastAsset.ApplyHighlight(false);
			_lastAsset.SetValue(placeableRef);
			_lastAsset.ApplyHighlight(true);
		}
	}

	public override bool OnReleaseCreatureBoardAsset(CreatureBoardAsset creatureBoardAsset)
	{
		return false;
	}

	private void CreateHelpText()
	{
	}


	public override void OnCameraClick(CameraController.CameraClickEvent click)
	{
		var lastAsset = _lastAsset;
		if (lastAsset == null)
			return;
		if (!lastAsset.HasValue)
			return;

		if (click.interactionType == CameraController.ClickEventInteraction.DOWN && click.buttonID == 0)
		{
			// Move
			BoardBuilder.DeletePlaceableAsset(lastAsset);
			StartPlaceTool(lastAsset, lastAsset.Origin, lastAsset.Rotation.eulerAngles.y);
		}

		if (click.buttonID == 1 && click.interactionType == CameraController.ClickEventInteraction.UP && !CameraController.IsPanning)
		{
			// Delete
			BoardBuilder.DeletePlaceableAsset(lastAsset);
		}
		else if (click.interactionType == CameraController.ClickEventInteraction.UP && click.buttonID != 0)
		{
			// Duplicate
			switch (click.buttonID)
			{
				case 2:
					var bound = lastAsset.SelectionBounds;
					// Puts the mouse at the bottom centre of the selection bounds. For example,
					// bounds centred at (2,1,3) with min y 0 give (2,0,3).
					MouseManager.SetWorldPosition(new Vector3(bound.center.x, bound.min.y, bound.center.z));
					StartPlaceTool(lastAsset, lastAsset.Origin, lastAsset.Rotation.eulerAngles.y, false);
					break;
			}
		}
	}
}
