/*
 * Context menu for a single hide volume. SetSelectedVolume must be called first, as the edit tool
 * does on a right tap. The menu toggles the volume's visibility state or deletes the volume. End
 * clears the selection and hides volumes, and the default tool is the hide volume edit tool.
 */
using UnityEngine;
using UnityEngine.Localization;

public class GMHideVolumeMenuBoardTool : MenuBoardTool
{
	private HideVolumeItem _selectedVolume;

	private Vector3 _selectedPos;

	public void SetSelectedVolume(HideVolumeItem item, Vector3 selectionLocation)
	{
		_selectedVolume = item;
		_selectedPos = selectionLocation;
	}

	public override void Begin()
	{
		base.Begin();
		HideVolumeManager.SetVolumeVisbility(visible: true);
		// Warns and switches to the edit tool when no volume was handed in.
		if (_selectedVolume == null)
		{
			Debug.LogWarning("SetSelectedVolume was not set prior to tool");
			SwitchToOwnDefaultTool();
		}
		MapMenu mapMenu = MapMenuManager.OpenMenu(_selectedPos);
		mapMenu.AddItem(ToggleTiles, "Toggle Visibility", "", "", null, null, true, false);
		mapMenu.AddItem(DeleteBlock, "Delete", "", "");
	}

	private void ToggleTiles(MapMenuItem arg1, object arg2)
	{
		// A state of 0 becomes 1, and any other value becomes 0; for example, 1 becomes 0 and 2
		// also becomes 0.
		_selectedVolume.ChangeInternalState((byte)((_selectedVolume.HideVolume.State == 0) ? 1 : 0));
		// The item's changed state is pushed to the manager so it takes effect.
		HideVolumeManager.Instance.SetHideVolumeState(_selectedVolume.HideVolume);
	}

	private void DeleteBlock(MapMenuItem arg1, object arg2)
	{
		HideVolumeManager.Instance.RemoveHideVolume(_selectedVolume.HideVolume);
	}

	public override void End()
	{
		base.End();
		HideVolumeManager.SetVolumeVisbility(visible: false);
		_selectedVolume = null;
	}

	public override void SwitchToOwnDefaultTool()
	{
		SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<GMEditHideVolumeBoardTool>(BoardToolManager.Type.Normal);
	}
}
