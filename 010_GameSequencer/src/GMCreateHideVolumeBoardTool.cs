/*
 * Lets the GM draw a box-shaped hide volume through a state machine. In Idle, a press sets the
 * start point; in Horizontal, dragging sets the X/Z extent; after release, Vertical sets the
 * height from pointer movement; a tap enters Selected, which creates the volume and switches to
 * the edit tool. All states share the owner's _beginPos, _endPos, _verticalHeight and _drawBounds.
 * CallUpdate runs the current state each frame, and OnCameraClick forwards clicks to it. Awake
 * must register the states before any of this runs.
 */
using System;
using DataModel;
using Unity.Mathematics;
using UnityEngine;

public class GMCreateHideVolumeBoardTool : BoardTool
{
	private enum State
	{
		Idle,
		Horizontal,
		Vertical,
		Selected
	}

	/// <summary>
	/// Base for the states; each Update draws _owner._drawBounds unless ShouldDrawBounds is
	/// overridden to false, as in Idle and Selected.
	/// </summary>
	private abstract class BaseState : SimpleState<GMCreateHideVolumeBoardTool>
	{
		public BaseState(string name, GMCreateHideVolumeBoardTool owner)
			: base(name, owner)
		{
		}

		public virtual void OnCameraClick(CameraController.CameraClickEvent click)
		{
		}

		protected virtual bool ShouldDrawBounds()
		{
			return true;
		}

		public override void Update()
		{
			base.Update();
			if (ShouldDrawBounds())
			{
				Indicators.DrawBounds(_owner._drawBounds, Quaternion.identity, 1);
			}
		}

		protected void UpdateHighlight()
		{
			_owner._prevDrawBounds = _owner._drawBounds;
		}
	}

	private class IdleState : BaseState
	{
		public IdleState(GMCreateHideVolumeBoardTool owner)
			: base("Idle State", owner)
		{
		}

		public override void Begin()
		{
			base.Begin();
			// Each return to Idle resets the height, so the next horizontal plane sits 0.01 above
			// the start point.
			_owner._verticalHeight = 0.01f;
		}

		public override void OnCameraClick(CameraController.CameraClickEvent click)
		{
			// Mouse-down with the left button starts the box at the ray hit, or at the
			// build-height position when the ray misses. The point is lifted 0.05 upward.
			if (click.interactionType == CameraController.ClickEventInteraction.DOWN && click.buttonID == 0)
			{
				if (CameraController.Raycast.GetRayPoint(out var hitInfo))
				{
					_owner._beginPos = hitInfo.point + new float3(0f, 0.05f, 0f);
				}
				else
				{
					_owner._beginPos = MouseManager.CalculateBuildHeightPosition() + new float3(0f, 0.05f, 0f);
				}
				_owner._states.SwitchState(State.Horizontal);
			}
			base.OnCameraClick(click);
		}

		protected override bool ShouldDrawBounds()
		{
			return false;
		}
	}

	private class HorizontalState : BaseState
	{
		/// <summary>
		/// Time since entering Horizontal, used to ignore a release that follows the press too
		/// quickly.
		/// </summary>
		private float _timer;

		public HorizontalState(GMCreateHideVolumeBoardTool owner)
			: base("Horizontal State", owner)
		{
		}

		public override void Begin()
		{
			base.Begin();
			_timer = 0f;
		}

		public override void OnCameraClick(CameraController.CameraClickEvent click)
		{
			// A left release within 0.2 s of entering the state is ignored and the state stays
			// Horizontal; for example, a release at 0.15 s does nothing.
			if (click.interactionType == CameraController.ClickEventInteraction.UP && click.buttonID == 0 && _timer > 0.2f)
			{
				_owner._states.SwitchState(State.Vertical);
			}
			base.OnCameraClick(click);
		}

		public override void Update()
		{
			_timer += Time.deltaTime;
			Ray cameraRay = CameraController.GetCameraRay();
			Vector3 endPos = _owner._beginPos;
			// The plane lies _verticalHeight above the start point; if the camera ray misses it,
			// endPos stays at _beginPos and the box has zero size.
			Plane plane = new Plane(Vector3.down, _owner._beginPos + new Vector3(0f, _owner._verticalHeight, 0f));
			if (plane.Raycast(cameraRay, out var enter))
			{
				endPos = cameraRay.GetPoint(enter);
			}
			_owner._endPos = endPos;
			// X and Z are clamped to _clampSize around the start point; with beginPos.x = 10 and a
			// clamp of 16, endPos.x stays within -6 to 26.
			_owner._endPos.x = Mathf.Clamp(_owner._endPos.x, _owner._beginPos.x - _owner._clampSizeX, _owner._beginPos.x + _owner._clampSizeX);
			_owner._endPos.z = Mathf.Clamp(_owner._endPos.z, _owner._beginPos.z - _owner._clampSizeZ, _owner._beginPos.z + _owner._clampSizeZ);
			// Starting from a zero-size box at the start point and encapsulating the end point
			// gives the axis-aligned box between the two corners, whatever the drag direction.
			_owner._drawBounds = new Bounds(_owner._beginPos, Vector3.zero);
			_owner._drawBounds.Encapsulate(_owner._endPos);
			base.Update();
		}
	}

	private class VerticalState : BaseState
	{
		private Plane _verticalPlane;

		public VerticalState(GMCreateHideVolumeBoardTool owner)
			: base("Vertical State", owner)
		{
		}

		public override void Begin()
		{
			Vector3 forward = CameraController.Forward;
			float3 endPos = _owner._endPos;
			// The plane faces along the camera's forward direction through the end corner, so
			// moving the pointer up or down maps to a height.
			_verticalPlane = new Plane(forward, endPos);
			base.Begin();
		}

		public override void OnCameraClick(CameraController.CameraClickEvent click)
		{
			if (click.interactionType == CameraController.ClickEventInteraction.TAP && click.buttonID == 0)
			{
				// A left tap fixes the height and commits the box.
				_owner._states.SwitchState(State.Selected);
			}
			base.OnCameraClick(click);
		}

		public override void Update()
		{
			Ray cameraRay = CameraController.GetCameraRay();
			Vector3 endPos = _owner._beginPos;
			// If the ray misses the plane, the height falls back to the start point's y.
			if (_verticalPlane.Raycast(cameraRay, out var enter))
			{
				endPos = cameraRay.GetPoint(enter);
			}
			// _verticalHeight keeps the unclamped absolute y of the hit, while only _endPos.y is
			// clamped. With begin y = 2, a clamp of 16 and a hit at y = 25, endPos.y becomes 18
			// and _verticalHeight stays 25.
			_owner._verticalHeight = endPos.y;
			_owner._endPos.y = _owner._verticalHeight;
			_owner._endPos.y = Mathf.Clamp(_owner._endPos.y, _owner._beginPos.y - _owner._clampSizeY, _owner._beginPos.y + _owner._clampSizeY);
			_owner._drawBounds = new Bounds(_owner._beginPos, Vector3.zero);
			_owner._drawBounds.Encapsulate(_owner._endPos);
			base.Update();
		}
	}

	private class SelectedState : BaseState
	{
		public SelectedState(GMCreateHideVolumeBoardTool owner)
			: base("Selected State", owner)
		{
		}

		public override void Begin()
		{
			base.Begin();
			// The volume is built from the final _drawBounds with state 1, registered, has its
			// state applied, and the tool then moves on to the edit tool.
			HideVolume hideVolume = new HideVolume(_owner._drawBounds, 1);
			HideVolumeManager.Instance.AddHideVolume(hideVolume);
			HideVolumeManager.Instance.SetHideVolumeState(hideVolume);
			SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<GMEditHideVolumeBoardTool>(BoardToolManager.Type.Normal);
		}

		private void UpdateValue(Bounds bound)
		{
			_owner._drawBounds = bound;
		}

		private void CommitValue(Bounds bound)
		{
			_owner._drawBounds = bound;
		}

		public override void OnCameraClick(CameraController.CameraClickEvent click)
		{
			if (click.interactionType == CameraController.ClickEventInteraction.TAP && click.buttonID == 1)
			{
				// A right tap returns to Idle so a new box can be started.
				_owner._states.SwitchState(State.Idle);
			}
			base.OnCameraClick(click);
		}

		public override void End()
		{
		}

		protected override bool ShouldDrawBounds()
		{
			return false;
		}

		public override void Update()
		{
			base.Update();
		}
	}

	[SerializeField]
	private TaleVolume _volume;

	/// <summary>
	/// Box shared by all states: Horizontal and Vertical write it, the base state draws it, and
	/// Selected turns it into a HideVolume.
	/// </summary>
	private Bounds _drawBounds;

	private Bounds _prevDrawBounds;

	private SimpleStateMachine<BaseState, State> _states = new SimpleStateMachine<BaseState, State>();

	[SerializeField]
	private int _clampSizeX = 16;

	[SerializeField]
	private int _clampSizeY = 16;

	[SerializeField]
	private int _clampSizeZ = 16;

	private Vector3 _beginPos = Vector3.zero;

	private Vector3 _endPos = Vector3.zero;

	private float _verticalHeight = 0.01f;

	public override void Begin()
	{
		HideVolumeManager.SetVolumeVisbility(visible: true);
		// G_ShowOverride is set to 0 while this tool is active and back to 1 in End.
		Shader.SetGlobalFloat("G_ShowOverride", 0f);
		base.Begin();
	}

	public override void End()
	{
		// Forcing Idle here means the next session begins with a fresh start point and height.
		_states.SwitchState(State.Idle);
		HideVolumeManager.SetVolumeVisbility(visible: false);
		Shader.SetGlobalFloat("G_ShowOverride", 1f);
		base.End();
	}

	public override void OnCameraClick(CameraController.CameraClickEvent click)
	{
		base.OnCameraClick(click);
		// The base handler runs first, then the click goes to the current state.
		_states.GetState().OnCameraClick(click);
	}

	public override void Back()
	{
		base.Back();
		SwitchToOwnDefaultTool();
	}

	protected void Awake()
	{
		// All four states are registered here, before any Update or click reaches the machine.
		_states.AddState(State.Idle, new IdleState(this));
		_states.AddState(State.Horizontal, new HorizontalState(this));
		_states.AddState(State.Vertical, new VerticalState(this));
		_states.AddState(State.Selected, new SelectedState(this));
	}

	public override void CallUpdate()
	{
		base.CallUpdate();
		_states.Update();
	}

	public override void SwitchToOwnDefaultTool()
	{
		// Back and other default-tool switches lead to the hide volume edit tool rather than the
		// usual default.
		SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<GMEditHideVolumeBoardTool>(BoardToolManager.Type.Normal);
	}
}
