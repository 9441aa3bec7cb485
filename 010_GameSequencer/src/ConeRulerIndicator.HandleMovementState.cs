/*
 * Nested state classes that decide where a ConeRulerIndicator handle being dragged should follow
 * the pointer. The owner's StateMachine holds one instance per States value, and the owner's
 * SampleForHandle asks the current state for each position. The Initialize state picks the real
 * mode from the held modifiers on its first sample and forwards the call. Slide projects the
 * camera ray onto a horizontal plane, Vertical projects it onto a camera-facing plane, and Snap
 * returns the pointer position. Modifier press and release events move between Vertical or Snap
 * and Slide.
 */
using static ControllerManager;
using Unity.Mathematics;
using UnityEngine;

public partial class ConeRulerIndicator
{
	/// <summary>
	/// Base mode: samples RulerHelpers.GetPointerPos and switches modes when a modifier changes.
	/// </summary>
	protected abstract class HandleMovementState : SimpleState<ConeRulerIndicator>
	{
		public enum States
		{
			Initialize,
			Slide,
			Vertical,
			Snap
		}

		protected SimpleStateMachine<HandleMovementState, States> StateMachine => _owner.StateMachine;

		protected bool SnapModIsDown => Modifiers.BtnSnapObjectModifier.IsDown;

		protected bool VerticalModIsDown => Modifiers.BtnVerticalMod.IsDown;

		protected HandleMovementState(string name, ConeRulerIndicator owner)
			: base(name, owner)
		{
		}

		public virtual float3 SampleForHandle(int index)
		{
			return RulerHelpers.GetPointerPos();
		}

		public virtual void VerticalModifier(bool enabled)
		{
			// Pressing enters Vertical unless it is already current; releasing returns to Slide
			// only if Vertical is current, so releasing it while in Snap keeps Snap.
			bool flag = _owner.StateMachine.CurrentState == States.Vertical;
			if (enabled)
			{
				if (!flag)
				{
					_owner.StateMachine.SwitchState(States.Vertical);
				}
			}
			else if (flag)
			{
				_owner.StateMachine.SwitchState(States.Slide);
			}
		}

		public virtual void SnapModifier(bool enabled)
		{
			bool flag = _owner.StateMachine.CurrentState == States.Snap;
			if (enabled)
			{
				if (!flag)
				{
					_owner.StateMachine.SwitchState(States.Snap);
				}
			}
			else if (flag)
			{
				_owner.StateMachine.SwitchState(States.Slide);
			}
		}
	}

	private class InitHandleMovementState : HandleMovementState
	{
		public InitHandleMovementState(ConeRulerIndicator owner)
			: base("Init State", owner)
		{
		}

		public override float3 SampleForHandle(int index)
		{
			// While the first handle is placed before the initial pass, Snap is always used and
			// modifiers are ignored.
			if (!_owner._initialHandlePass && index == 0)
			{
				StateMachine.SwitchState(States.Snap);
				// Forwards to the newly chosen state, so this frame's position already comes from
				// it.
				return StateMachine.GetState().SampleForHandle(index);
			}
			// Vertical takes precedence when both modifiers are held.
			if (VerticalModIsDown)
			{
				StateMachine.SwitchState(States.Vertical);
			}
			else if (SnapModIsDown)
			{
				StateMachine.SwitchState(States.Snap);
			}
			else
			{
				StateMachine.SwitchState(States.Slide);
			}
			return StateMachine.GetState().SampleForHandle(index);
		}

		/// <summary>
		/// Empty so modifier events don't switch away from Initialize; its next sample picks the
		/// mode from the held modifiers anyway.
		/// </summary>
		public override void SnapModifier(bool enabled)
		{
		}

		public override void VerticalModifier(bool enabled)
		{
		}
	}

	private class SlideHandleMovementState : HandleMovementState
	{
		private float3 _startPosition;

		public SlideHandleMovementState(ConeRulerIndicator owner)
			: base("Slide State", owner)
		{
		}

		public override void Begin()
		{
			// When handle 1 is first placed, the plane runs through handle 0, so the new handle
			// slides at handle 0's height.
			if (_owner._currentHandle == 1 && !_owner._initialHandlePass)
			{
				_startPosition = _owner._handles[0].transform.position;
			}
			else
			{
				_startPosition = _owner._handles[_owner._currentHandle].transform.position;
			}
		}

		public override void End()
		{
		}

		public override float3 SampleForHandle(int index)
		{
			return SampleOnHorizontalPlane(_startPosition, CameraController.GetCameraRay());
		}

		/// <summary>
		/// The plane through planeOrigin with a downward normal is horizontal. Raycast is false
		/// when the ray is parallel to it or points away, and float3.zero is returned then.
		/// </summary>
		private float3 SampleOnHorizontalPlane(float3 planeOrigin, Ray sampleRay)
		{
			if (new Plane(Vector3.down, planeOrigin).Raycast(sampleRay, out var enter))
			{
				return sampleRay.GetPoint(enter);
			}
			return float3.zero;
		}
	}

	private class VerticalHandleMovementState : HandleMovementState
	{
		private float3 _startPosition;

		public VerticalHandleMovementState(ConeRulerIndicator owner)
			: base("Vertical State", owner)
		{
		}

		public override void Begin()
		{
			// The icon is set at priority 3, and End clears that same priority.
			MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Vertical, 3);
			_startPosition = _owner._handles[_owner._currentHandle].transform.position;
		}

		public override void End()
		{
			MouseManager.CursorIcon.ClearIconAtPriority(3);
		}

		public override float3 SampleForHandle(int index)
		{
			return SampleOnVerticalPlane(_startPosition, CameraController.GetCameraRay());
		}

		private float3 SampleOnVerticalPlane(float3 planeOrigin, Ray sampleRay)
		{
			// The plane faces the camera through the start position, so pointer movement up the
			// screen raises the handle.
			if (new Plane(CameraController.Forward, planeOrigin).Raycast(sampleRay, out var enter))
			{
				return sampleRay.GetPoint(enter);
			}
			return float3.zero;
		}
	}

	/// <summary>
	/// Adds nothing, so it samples via the base RulerHelpers.GetPointerPos.
	/// </summary>
	private class SnapHandleMovementState : HandleMovementState
	{
		public SnapHandleMovementState(ConeRulerIndicator owner)
			: base("Snap State", owner)
		{
		}
	}
}
