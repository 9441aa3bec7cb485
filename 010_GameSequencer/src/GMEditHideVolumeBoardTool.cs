/*
 * Selects and edits existing hide volumes. A left tap on a volume item makes it editable and puts
 * its volume into live edit mode. A right tap hands the item and hit point to the hide volume menu
 * tool and switches to it. While an item is selected, each click pushes its work-in-progress
 * bounds to the manager. Deselect ends live edit and commits the volume's state; Back and End both
 * use it.
 */
using UnityEngine;

public class GMEditHideVolumeBoardTool : BoardTool
{
	private HideVolumeItem _selectedObject;

	[SerializeField]
	private SerializableCollisionQueryFilter _gmOnlyQuery;

	public override void Begin()
	{
		HideVolumeManager.SetVolumeVisbility(visible: true);
		base.Begin();
		Shader.SetGlobalFloat("G_ShowOverride", 0f);
	}

	public override bool CheckForInGameGUI()
	{
		return true;
	}

	public override void OnCameraClick(CameraController.CameraClickEvent click)
	{
		base.OnCameraClick(click);
		BouncePhysics.HitInfo hit = default;
		// A left tap selects the volume item that the GM-only query hits; hits without a
		// HideVolumeItem are ignored.
		if (click.interactionType == CameraController.ClickEventInteraction.TAP && click.buttonID == 0 && BouncePhysics.Raycast(CameraController.GetCameraRay(), out hit, 1000f, _gmOnlyQuery) && hit.TryGetTargetAsGameObject(out var result))
		{
			HideVolumeItem component = result.POI.GetComponent<HideVolumeItem>();
			if (component != null)
			{
				Select(component);
			}
		}
		BouncePhysics.HitInfo hit2 = default;
		if (click.interactionType == CameraController.ClickEventInteraction.TAP && click.buttonID == 1 && BouncePhysics.Raycast(CameraController.GetCameraRay(), out hit2, 1000f, _gmOnlyQuery) && hit2.TryGetTargetAsGameObject(out var result2))
		{
			HideVolumeItem component2 = result2.POI.GetComponent<HideVolumeItem>();
			if (component2 != null)
			{
				// The menu tool receives the item and hit point before the switch, because its
				// Begin reads them to open the menu.
				SingletonBehaviour<BoardToolManager>.Instance.GetTool<GMHideVolumeMenuBoardTool>().SetSelectedVolume(component2, hit2.point);
				SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<GMHideVolumeMenuBoardTool>(BoardToolManager.Type.Normal);
			}
		}
		// This runs after every click event while an item is selected, not only after taps.
		if (_selectedObject != null)
		{
			HideVolumeManager.UpdateBoundsOfHideVolumeInLiveEditMode(_selectedObject.WipBounds);
		}
	}

	public override void Back()
	{
		Deselect();
		base.Back();
	}

	private void Select(HideVolumeItem item)
	{
		// Selecting the item that is already selected does nothing; a different item deselects the
		// current one first, so only one volume is ever in live edit.
		if (!(item == _selectedObject))
		{
			if (_selectedObject != null)
			{
				Deselect();
			}
			_selectedObject = item;
			_selectedObject.CanEdit(newState: true);
			HideVolumeManager.PutHideVolumeInLiveEditMode(item.HideVolume.Id);
		}
	}

	private void Deselect()
	{
		if (_selectedObject != null)
		{
			// The live volume is returned first, then the item's HideVolume state is reapplied,
			// and only then is editing turned off.
			HideVolumeManager.ReturnLiveHideVolume();
			HideVolumeManager.Instance.SetHideVolumeState(_selectedObject.HideVolume);
			_selectedObject.CanEdit(newState: false);
			_selectedObject = null;
		}
	}

	public override void End()
	{
		// Ends live edit when leaving and clears the selection.
		if (_selectedObject != null)
		{
			Deselect();
		}
		else
		{
			// With nothing selected, the live volume is still returned, so ReturnLiveHideVolume
			// runs on both paths.
			HideVolumeManager.ReturnLiveHideVolume();
		}
		// Hides the volumes again; Begin made them visible.
		HideVolumeManager.SetVolumeVisbility(visible: false);
		base.End();
	}
}
