/*
 * A cone ruler with three handles: handle 0 is the apex, handle 1 ends the axis, and handle 2 sets
 * the half-angle. StartingSetHandle enables the visuals for the handle being started.
 * SampleForHandle turns pointer input into a value: positions from the movement state machine for
 * handles 0 and 1, and an angle in x for handle 2. SetHandle applies that value and rebuilds the
 * cone, labels and _paramPlane, which angle sampling and hover picking both read. Modifier buttons
 * are subscribed in OnEnable and forwarded to the current movement state.
 */
using System;
using System.Globalization;
using static ControllerManager;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;

public partial class ConeRulerIndicator : RulerIndicator
{
	protected SimpleStateMachine<HandleMovementState, HandleMovementState.States> StateMachine = new SimpleStateMachine<HandleMovementState, HandleMovementState.States>();

	[SerializeField]
	private Transform[] _handles;

	[SerializeField]
	private IndicatorCone _cone;

	[SerializeField]
	private Sprite _spriteLine;

	[SerializeField]
	private Sprite _spriteAngle;

	[SerializeField]
	private LineIndicator _lineIndicator;

	private UIInGameText.HiredText _radiusText;

	private UIInGameText.HiredText _distanceText;

	private Transform _transform;

	/// <summary>
	/// Plane containing the axis and a horizontal direction perpendicular to it, rebuilt on every
	/// SetHandle.
	/// </summary>
	private Plane _paramPlane;

	/// <summary>
	/// Half-angle in degrees; the label shows twice this value, and the cone gets it in radians.
	/// </summary>
	private float _lastAngle;

	/// <summary>
	/// Set by the first SetHandle after handle 2 has started; before that, handle 0 snaps and
	/// handle 1 slides at handle 0's height.
	/// </summary>
	private bool _initialHandlePass;

	private bool _secondHandlePlaced;

	private int _currentHandle;

	[SerializeField]
	private float _pickAngleLeniency = 1f;

	[SerializeField]
	private float _pickDistance = 0.5f;

	private void Awake()
	{
		StateMachine.AddState(HandleMovementState.States.Initialize, new InitHandleMovementState(this));
		StateMachine.AddState(HandleMovementState.States.Slide, new SlideHandleMovementState(this));
		StateMachine.AddState(HandleMovementState.States.Vertical, new VerticalHandleMovementState(this));
		StateMachine.AddState(HandleMovementState.States.Snap, new SnapHandleMovementState(this));
	}

	public override int Init()
	{
		_transform = base.transform;
		_lineIndicator.SetTransformPoints(_handles);
		_initialHandlePass = false;
		_lastAngle = 10f;
		// Returns 3, the count of handle indices 0 to 2 used here. The initial 10° half-angle
		// displays as 20°.
		return 3;
	}

	protected override void StartingSetHandle(int index)
	{
		Debug.Log(index);
		_currentHandle = index;
		switch (index)
		{
		case 0:
			_handles[index].gameObject.SetActive(value: true);
			break;
		case 1:
			_handles[index].gameObject.SetActive(value: true);
			_cone.SetEnabled(true);
			// Labels are hired only once and kept until OnDisable retires them.
			if (_distanceText == null)
			{
				_distanceText = SingletonBehaviour<GUIManager>.Instance.InGameText.HireText("", base.transform.localPosition);
				_distanceText.SetSprite(_spriteLine);
			}
			break;
		case 2:
			_lineIndicator.gameObject.SetActive(value: true);
			_secondHandlePlaced = true;
			if (_radiusText == null)
			{
				_radiusText = SingletonBehaviour<GUIManager>.Instance.InGameText.HireText("", base.transform.localPosition);
				_radiusText.SetSprite(_spriteAngle);
			}
			break;
		}
		// Resets to Initialize so the next sample chooses a mode from the held modifiers.
		StateMachine.SwitchState(HandleMovementState.States.Initialize);
	}

	public override float3 SampleForHandle(int index)
	{
		if (index == 2)
		{
			// The pointer is projected onto _paramPlane and its angle from the axis is packed into
			// x. For example, a pointer 45° off the axis gives (45, 0, 0), and the label shows
			// 90°.
			float3 toPointer = RulerHelpers.GetPointerPos(_paramPlane) - (float3)_handles[0].position;
			Vector3 toSecondHandle = _handles[1].position - _handles[0].position;
			return math.float3(Vector3.Angle(toPointer, toSecondHandle), 0f, 0f);
		}
		// When the handle index changes, the mode is chosen again.
		if (_currentHandle != index)
		{
			_currentHandle = index;
			StateMachine.SwitchState(HandleMovementState.States.Initialize);
		}
		return StateMachine.GetState().SampleForHandle(index);
	}

	public override Ruler.ClickResponse OnClick(int index, int buttonId)
	{
		// Button 0 advances, or finishes on handle 2. Button 1 cancels, and other buttons are
		// discarded.
		switch (buttonId)
		{
		case 0:
			if (index == 2)
			{
				return Ruler.ClickResponse.Finish;
			}
			return Ruler.ClickResponse.NextHandle;
		case 1:
			return Ruler.ClickResponse.Cancel;
		default:
			return Ruler.ClickResponse.DiscardClick;
		}
	}

	public override void SetHandle(int index, float3 value)
	{
		// Index 2 moves no transform; only _lastAngle changes below.
		switch (index)
		{
		case 0:
			_handles[0].position = value;
			_cone.transform.position = value;
			break;
		case 1:
			_handles[1].position = value;
			break;
		}
		_cone.transform.LookAt(_handles[1].position);
		float3 start = _handles[0].position;
		float3 end = _handles[1].position;
		// Clamped so the cone's length is never zero or huge.
		float length = math.clamp(math.length(end - start), 0.01f, 10000f);
		Vector3 vector = _handles[1].position - _handles[0].position;
		float3 side = math.cross(vector, Vector3.up);
		float3 normal = math.cross(vector, side);
		_paramPlane = new Plane(normal, _handles[0].position);
		if (index == 2)
		{
			_lastAngle = value.x;
		}
		if (_distanceText != null)
		{
			// Axis length times NumberPerTile, shown with one decimal and the unit name. The "EN"
			// culture fixes the decimal separator as a point.
			_distanceText.Text = (math.length(start - end) * CampaignSessionManager.DistanceUnits[0].NumberPerTile).ToString(".0 " + CampaignSessionManager.DistanceUnits[0].Name, new CultureInfo("EN"));
			_distanceText.SetWorldPosition(end);
		}
		if (_radiusText != null)
		{
			_radiusText.Text = Mathf.Floor(_lastAngle * 2f).ToString() + "°";
			_radiusText.SetWorldPosition(start + (end - start) * 0.5f);
		}
		_cone.SetLength(length);
		_cone.SetConeAmount(_lastAngle * (float)Math.PI / 180f);
		// Runs once, marking the initial pass and shaking the lines.
		if (_secondHandlePlaced && !_initialHandlePass)
		{
			_initialHandlePass = true;
			_lineIndicator.ShakeLines();
		}
	}

	public override int HandleGizmoHover(Ray cameraRay)
	{
		Vector3 position = _handles[0].position;
		Vector3 position2 = _handles[1].position;
		// The apex is tested first, then the axis end. After those, a point on _paramPlane counts
		// as handle 2 when its distance from the apex is within _pickDistance of the axis length
		// and its angle is within _lastAngle + _pickAngleLeniency. For example, length 4, angle 10
		// and defaults give 2 at distance 4.3 and 10.5°.
		if (Mathfx.DistanceToRay(cameraRay, position) < _pickDistance)
		{
			return 0;
		}
		if (Mathfx.DistanceToRay(cameraRay, position2) < _pickDistance)
		{
			return 1;
		}
		if (_paramPlane.Raycast(cameraRay, out var enter))
		{
			Vector3 from = position2 - position;
			Vector3 vector = cameraRay.GetPoint(enter) - position;
			if (Mathf.Abs(math.length(vector) - math.length(from)) < _pickDistance && Vector3.Angle(from, vector) < _lastAngle + _pickAngleLeniency)
			{
				return 2;
			}
			return -1;
		}
		return -1;
	}

	/// <summary>
	/// The line and cone stay hidden until StartingSetHandle shows them.
	/// </summary>
	private void OnEnable()
	{
		SetupModifierSubscriptions();
		_lineIndicator.gameObject.SetActive(value: false);
		_cone.SetEnabled(false);
	}

	private void OnDisable()
	{
		CancelModifierSubscriptions();
		_lineIndicator.gameObject.SetActive(value: false);
		_cone.SetEnabled(false);
		_distanceText?.Retire();
		_radiusText?.Retire();
		// Nulled so StartingSetHandle hires fresh labels the next time it runs.
		_distanceText = null;
		_radiusText = null;
	}

	private void SetupModifierSubscriptions()
	{
		// Removing before adding keeps repeated calls from subscribing twice.
		Modifiers.BtnVerticalMod.OnButtonEvent -= BtnVerticalMod;
		Modifiers.BtnVerticalMod.OnButtonEvent += BtnVerticalMod;
		Modifiers.BtnSnapObjectModifier.OnButtonEvent -= BtnSnapMod;
		Modifiers.BtnSnapObjectModifier.OnButtonEvent += BtnSnapMod;
	}

	private void BtnSnapMod(InputAction.CallbackContext context, Button.ButtonInputState state)
	{
		// Modifiers are ignored while the angle handle is being set.
		if (_currentHandle < 2)
		{
			StateMachine.GetState().SnapModifier(state == Button.ButtonInputState.Down);
		}
	}

	private void BtnVerticalMod(InputAction.CallbackContext context, Button.ButtonInputState state)
	{
		if (_currentHandle < 2)
		{
			StateMachine.GetState().VerticalModifier(state == Button.ButtonInputState.Down);
		}
	}

	protected void CancelModifierSubscriptions()
	{
		Modifiers.BtnVerticalMod.OnButtonEvent -= BtnVerticalMod;
		Modifiers.BtnSnapObjectModifier.OnButtonEvent -= BtnSnapMod;
	}
}
