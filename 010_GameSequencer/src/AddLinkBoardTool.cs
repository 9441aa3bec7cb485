/*
 * Attaches a stored link to whichever creature or GM marker the pointer is over, and opens links.
 * SetLink must run first to store the link in the static _link. CallUpdate then records the
 * current hover target each frame in the static _lastCreature or _lastMarker and shows a link
 * cursor. On a left tap, CallCameraClick sends _link for that target to the creature or marker
 * manager and returns to the default tool.
 */
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Video;

public class AddLinkBoardTool : BoardTool
{
	private static CreatureBoardAsset _lastCreature;

	private static MarkerBlock _lastMarker;

	/// <summary>
	/// Cached query filter for the in-game GUI layer; it stays in its default state until
	/// InGameGuiQueryFilter first builds it.
	/// </summary>
	private static Unity.Physics.CollisionFilter _iggFilter;

	private static string _link;

	private static Unity.Physics.CollisionFilter InGameGuiQueryFilter
	{
		get
		{
			// A CollidesWith of 0 is taken to mean the filter has not been built yet, so the layer
			// lookup runs once and later reads reuse the cached value.
			if (_iggFilter.CollidesWith == 0)
			{
				_iggFilter = BouncePhysicsLayers.GetQueryFilterByLayerNames("In-game Gui");
			}
			return _iggFilter;
		}
	}

	public static void SetLink(string url)
	{
		// Links longer than 300 characters are refused with a message, and whatever _link held
		// before stays attached to later clicks.
		if (url.Length > 300)
		{
			SystemMessage.DisplayInfoText("The link in the clipboard was too long to attach");
		}
		else
		{
			_link = url;
		}
	}

	public override void CallUpdate()
	{
		base.CallUpdate();
		// Over UI the method returns early without touching _lastCreature or _lastMarker, so the
		// previous hover target is kept.
		if (MouseManager.IsHoveringOverUI)
		{
			MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Default);
			return;
		}
		Ray cameraRay = CameraController.GetCameraRay();
		float3 pos;
		DataModel.PlaceableRef placeableRef;
		CreatureBoardAsset creature;
		Component bucket;
		BouncePhysics.HitInfo hit = default;
		// Pixel picking runs first, so a creature under the pointer wins over any marker; the
		// GUI-layer raycast only happens when no creature was picked.
		if (PixelPickingManager.TryGetPicked(out pos, out placeableRef, out creature, out bucket) != PixelPickingManager.PickedKind.CreatureBoardAsset)
		{
			// A marker counts only when the hit object carries a GMBlockButtonMarker that has a
			// MarkerBlock.
			if (BouncePhysics.Raycast(cameraRay, out hit, 1000f, InGameGuiQueryFilter) && hit.TryGetTargetAsGameObject(out var result) && result.POI.TryGetComponent<GMBlockButtonMarker>(out var gmButton) && (object)gmButton != null && gmButton.MarkerBlock != null)
			{
				_lastCreature = null;
				_lastMarker = gmButton.MarkerBlock;
				MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.LinkAdd, 6);
			}
			else
			{
				// Nothing linkable is under the pointer, so both targets are cleared along with
				// help bar slot 1 and the priority-6 link icon.
				_lastCreature = null;
				_lastMarker = null;
				MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.SelectToLink);
				UI_HelpBar.ClearPrioritySlot(1);
				MouseManager.CursorIcon.ClearIconAtPriority(6);
			}
		}
		else if (creature != _lastCreature)
		{
			// This branch runs only when the picked creature changes, so hovering the same
			// creature does not set the icon again every frame.
			_lastMarker = null;
			_lastCreature = creature;
			MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.LinkAdd, 6);
		}
	}

	public override void CallCameraClick(CameraController.CameraClickEvent click)
	{
		// Only a left-button tap acts, and a creature is checked before a marker; with neither set
		// the click does nothing and the tool stays active.
		if (click.buttonID == 0 && click.interactionType == CameraController.ClickEventInteraction.TAP)
		{
			if (_lastCreature != null)
			{
				CreatureManager.SetLink(_lastCreature.CreatureId, _link);
				SwitchToOwnDefaultTool();
				SystemMessage.DisplayInfoText("Added link to creature");
			}
			else if (_lastMarker != null)
			{
				MarkerManager.SetLink(_lastMarker.Id, _link);
				SwitchToOwnDefaultTool();
				SystemMessage.DisplayInfoText(_lastMarker.GetIsBookmark() ? "Added link to bookmark" : "Added link to marker");
			}
		}
	}

	public override void Back()
	{
		SwitchToOwnDefaultTool();
	}

	public override void End()
	{
		// Removes the priority-6 link icon that CallUpdate set while hovering.
		MouseManager.CursorIcon.ClearIconAtPriority(6);
	}

	public static void OpenLink(string link)
	{
		if (link.StartsWith("talespire://"))
		{
			LocalConnectionManager.ProcessTaleSpireUrl(link);
		}
		else
		{
			Application.OpenURL(link);
		}
	}
}
