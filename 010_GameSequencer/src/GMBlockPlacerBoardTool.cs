/*
 * Abstract base for tools that place GM data blocks. Each frame a ray against tiles and materials
 * moves the circle indicator and the preview _GMBlock to the hit point, and looks for an existing
 * block there. If one is found, the preview data is shown on that block and the tool's own preview
 * is hidden. A left tap then calls AddToBlock for the hovered block or AddBlock at the hit point,
 * and returns to the default tool. Subclasses fill _GMBlock after base.Begin and override the add
 * methods.
 */
using DataModel;
using TaleSpire.GameMaster.Blocks;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

public abstract class GMBlockPlacerBoardTool : BoardTool, IGMInteractMenu
{
	[SerializeField]
	private Transform _circleIndicator;

	[SerializeField]
	protected GMDataBlockBase _GMBlock;

	private NativeArray<BouncePhysics.HitInfo> _hits;

	private NativeArray<RigidBody> _hitBodies;

	private GMDataBlockBase _hoverBlock;

	[SerializeField]
	private SerializableCollisionQueryFilter _gmOnlyQuery;

	[SerializeField]
	private SerializableCollisionQueryFilter _tileAndMatQuery;

	public float3 WorldPosition => _GMBlock.WorldPosition;

	public override void Begin()
	{
		base.Begin();
		GmOverlayManager.Open();
		_circleIndicator.gameObject.SetActive(true);
		_GMBlock.gameObject.SetActive(true);
		// Persistent native arrays with five slots each; they are disposed in End, so every Begin
		// needs a matching End.
		_hits = new NativeArray<BouncePhysics.HitInfo>(5, Allocator.Persistent);
		_hitBodies = new NativeArray<RigidBody>(5, Allocator.Persistent);
	}

	public override void End()
	{
		_circleIndicator.gameObject.SetActive(false);
		// The preview data is cleared before the object is deactivated, so the next session starts
		// with an empty _GMBlock.
		_GMBlock.ClearData();
		_GMBlock.gameObject.SetActive(false);
		_hits.Dispose();
		_hitBodies.Dispose();
		base.End();
	}

	public override void OnCameraClick(CameraController.CameraClickEvent click)
	{
		// The click also needs the ray to hit a tile or material; a tap on empty space places
		// nothing.
		if (click.buttonID == 0 && click.interactionType == CameraController.ClickEventInteraction.TAP && CameraController.Raycast.GetRayPoint(out var hitInfo, _tileAndMatQuery))
		{
			if (_hoverBlock != null)
			{
				AddToBlock(_hoverBlock);
			}
			else
			{
				AddBlock(hitInfo.point);
			}
			SwitchToOwnDefaultTool();
		}
	}

	public override void Back()
	{
		if (_hoverBlock != null)
		{
			// Removes the preview from the hovered block so it does not linger after the tool is
			// left.
			_hoverBlock.ClearPreviewData();
			_hoverBlock = null;
		}
		SwitchToOwnDefaultTool();
	}

	public override void CallUpdate()
	{
		base.CallUpdate();
		if (CameraController.Raycast.GetRayPoint(out var hitInfo, _tileAndMatQuery))
		{
			_circleIndicator.transform.localPosition = hitInfo.point;
			_GMBlock.transform.localPosition = hitInfo.point;
			GMDataBlockBase block;
			GmBlockManager.Instance.TryFindBlockBase(hitInfo.point, default(Bounce.Unmanaged.NGuid), out block);
			// The old hovered block loses its preview when the target changes or nothing is found;
			// if the same block is still hovered, its preview is kept and assigned again below.
			if (_hoverBlock != block || block == null)
			{
				if (_hoverBlock != null)
				{
					_hoverBlock.ClearPreviewData();
				}
			}
			_hoverBlock = block;
			if (_hoverBlock != null)
			{
				// All three preview slots are copied, so whichever data the subclass created in
				// Begin appears on the hovered block.
				_hoverBlock.PreviewMarkerBlock = _GMBlock.MarkerBlock;
				_hoverBlock.PreviewCinematicBlock = _GMBlock.CinematicBlock;
				_hoverBlock.PreviewAtmosphereBlock = _GMBlock.AtmosphereBlock;
				// The tool's own preview is hidden while it is shown inside an existing block.
				_GMBlock.gameObject.SetActive(false);
			}
			else
			{
				_GMBlock.gameObject.SetActive(true);
			}
		}
	}

	protected virtual void AddBlock(Vector3 pos)
	{
	}

	protected virtual void AddToBlock(GMDataBlockBase block)
	{
	}

	public virtual void OnOpenMenu(MapMenu map)
	{
	}

	public virtual void OnDelete()
	{
	}
}
