/*
 * Drives a two-handle ruler that draws a sphere centred on the first handle, with a radius set by
 * the distance to the second, plus a label showing that distance in campaign units. Each handle's
 * position comes from a small state machine of sampling modes. Initialize turns into Slide,
 * Vertical or Snap on the first sample after a handle change. Slide raycasts onto a horizontal
 * plane, Vertical onto a camera-facing plane, and Snap takes the plain pointer position. Modifier
 * button events, subscribed while enabled, switch modes mid-drag. The states share the owner's
 * handle index and placement flags.
 */
using System.Globalization;
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.InputSystem;

// ReSharper disable once CheckNamespace
public class SphereRulerIndicator : RulerIndicator
{
    /// <summary>
    /// Kept centred on handle 0 and resized from the handle spacing in SetHandle.
    /// </summary>
    [SerializeField] private IndicatorSphere _sphere;
    /// <summary>
    /// Indexed as 0 and 1 throughout, so at least two transforms are required.
    /// </summary>
    [SerializeField] private Transform[] _handles;
    [SerializeField] private LineIndicator _lineIndicator;
    [SerializeField] private Sprite _radiusIcon;

    private Transform _transform;
    /// <summary>
    /// Set only when StartingSetHandle begins handle 1; gates sphere sizing and the label, and is
    /// cleared again if handle 0 is restarted.
    /// </summary>
    private bool _secondHandlePlaced;
    /// <summary>
    /// Stays false until the first SetHandle after handle 1 starts. Until then handle 0 always
    /// snaps, and the Slide plane for handle 1 is taken from handle 0.
    /// </summary>
    private bool _initialHandlePass;
    private bool _secondHandlePass;
    private int _currentHandle;
    /// <summary>
    /// Hired lazily when handle 1 starts and retired in OnDisable.
    /// </summary>
    private UIInGameText.HiredText _hiredText;

    // State machine plumbery nonsense ================================================================================
    protected abstract class HandleMovementState : SimpleState<SphereRulerIndicator>
    {
        public enum States { Initialize, Slide, Vertical, Snap }

        protected SimpleStateMachine<HandleMovementState, States> StateMachine => _owner.StateMachine;
        protected bool SnapModIsDown => ControllerManager.Modifiers.BtnSnapObjectModifier.IsDown;
        protected bool VerticalModIsDown => ControllerManager.Modifiers.BtnVerticalMod.IsDown;

        protected HandleMovementState(string name, SphereRulerIndicator owner) : base(name, owner) { }

        /// <summary>
        /// Snap does not override this, so snapping uses the helper's pointer position.
        /// </summary>
        public virtual float3 SampleForHandle(int index) => RulerHelpers.GetPointerPos();

        /// <summary>
        /// Toggles only between Vertical and Slide, so releasing the vertical key while in Snap
        /// leaves Snap active.
        /// </summary>
        public virtual void VerticalModifier(bool enabled)
        {
            var vertEnabled = _owner.StateMachine.CurrentState == States.Vertical;
            if (enabled)
            {
                if(!vertEnabled)
                    _owner.StateMachine.SwitchState(States.Vertical);
            }
            else
            {
                if(vertEnabled)
                    _owner.StateMachine.SwitchState(States.Slide);
            }
        }
        /// <summary>
        /// Same pattern as the vertical toggle: releasing snap while in Vertical keeps Vertical.
        /// </summary>
        public virtual void SnapModifier(bool enabled)
        {
            var snapEnabled = _owner.StateMachine.CurrentState == States.Snap;
            if (enabled)
            {
                if(!snapEnabled)
                    _owner.StateMachine.SwitchState(States.Snap);
            }
            else
            {
                if(snapEnabled)
                    _owner.StateMachine.SwitchState(States.Slide);
            }
        }
    }
    private class InitHandleMovementState : HandleMovementState
    {
        public InitHandleMovementState(SphereRulerIndicator owner) : base("Init State", owner) { }

        /// <summary>
        /// Before the initial pass, handle 0 always snaps, whatever modifiers are held. Otherwise
        /// vertical takes precedence over snap, and snap over slide.
        /// </summary>
        public override float3 SampleForHandle(int index)
        {
            if (!_owner._initialHandlePass && index == 0)
            {
                StateMachine.SwitchState(States.Snap);
                // After the switch GetState returns the new state, so the sample comes from the
                // resolved mode in the same call.
                return StateMachine.GetState().SampleForHandle(index);
            }
            
            if (VerticalModIsDown)
                StateMachine.SwitchState(States.Vertical);
            else if (SnapModIsDown)
                StateMachine.SwitchState(States.Snap);
            else
                StateMachine.SwitchState(States.Slide);
            return StateMachine.GetState().SampleForHandle(index);
        }

        /// <summary>
        /// Ignored because this state resolves the held modifiers itself on the next sample.
        /// </summary>
        public override void SnapModifier(bool enabled) { }
        public override void VerticalModifier(bool enabled) { }
    }
    private class SlideHandleMovementState : HandleMovementState
    {
        private float3 _startPosition;
        public SlideHandleMovementState(SphereRulerIndicator owner) : base("Slide State", owner) { }

        public override void Begin()
        {
            // Handle 1 has no position yet on its first placement, so its plane is taken at handle
            // 0's height.
            if (_owner._currentHandle == 1 && !_owner._initialHandlePass)
                _startPosition = _owner._handles[0].transform.position;
            else
                _startPosition = _owner._handles[_owner._currentHandle].transform.position;
        }

        public override void End()
        {

        }

        public override float3 SampleForHandle(int index)
        {
            // The index is unused; the plane origin was fixed in Begin.
            return SampleOnHorizontalPlane(_startPosition, CameraController.GetCameraRay());
        }

        private float3 SampleOnHorizontalPlane(float3 planeOrigin, Ray sampleRay)
        {
            // The downward normal through the origin gives a plane at the start height. If the ray
            // is parallel or points away, the handle goes to the world origin.
            Plane horizontalPlane = new Plane(Vector3.down, planeOrigin);
            return horizontalPlane.Raycast(sampleRay, out float hit) ? sampleRay.GetPoint(hit) : float3.zero;
        }
    }
    private class VerticalHandleMovementState : HandleMovementState
    {
        private float3 _startPosition;
        public VerticalHandleMovementState(SphereRulerIndicator owner) : base("Vertical State", owner) { }

        public override void Begin()
        {
            // Priority 3 is cleared by End, so the vertical cursor shows only while this state is
            // active.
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
            // The camera-forward normal makes the handle move in a plane facing the view through
            // its start point, giving height control.
            Plane horizontalPlane = new Plane(CameraController.Forward, planeOrigin);
            return horizontalPlane.Raycast(sampleRay, out float hit) ? sampleRay.GetPoint(hit) : float3.zero;
        }
    }
    private class SnapHandleMovementState : HandleMovementState
    {
        public SnapHandleMovementState(SphereRulerIndicator owner) : base("Snap State", owner) { }
    }

    // Implementation =================================================================================================
    protected SimpleStateMachine<HandleMovementState, HandleMovementState.States> StateMachine = new();

    private void Awake()
    {
        StateMachine.AddState(HandleMovementState.States.Initialize, new InitHandleMovementState(this));
        StateMachine.AddState(HandleMovementState.States.Slide, new SlideHandleMovementState(this));
        StateMachine.AddState(HandleMovementState.States.Vertical, new VerticalHandleMovementState(this));
        StateMachine.AddState(HandleMovementState.States.Snap, new SnapHandleMovementState(this));
    }

    public override int Init()
    {
        // Resets both flags, so a reused instance starts again by snapping handle 0.
        _transform = transform;
        _lineIndicator.SetTransformPoints(_handles);
        _initialHandlePass = false;
        _secondHandlePlaced = false;

        // Matches the two handles this ruler uses.
        return 2;
    }

    protected override void StartingSetHandle(int index)
    {
        _currentHandle = index;
        _handles[index].gameObject.SetActive(true);
        _secondHandlePlaced = index == 1;

        if (_secondHandlePlaced)
        {
            if (_hiredText == null)
            {
                _hiredText = GUIManager.Instance.InGameText.HireText("", float3.zero);
                _hiredText.SetSprite(_radiusIcon);
            }
            _lineIndicator.gameObject.SetActive(true);
        }

        // Forces re-resolution so the next sample picks a mode and its Begin captures the new
        // start point.
        StateMachine.SwitchState(HandleMovementState.States.Initialize);
    }

    public override float3 SampleForHandle(int index)
    {
        // A new handle index restarts resolution; otherwise the old start position would be
        // reused.
        if (_currentHandle != index)
        {
            _currentHandle = index;
            StateMachine.SwitchState(HandleMovementState.States.Initialize);
        }

        return StateMachine.GetState().SampleForHandle(index);
    }

    public override Ruler.ClickResponse OnClick(int index, int buttonId)
    {
        switch (buttonId)
        {
            case 0:
                // A left click on handle 0 moves to handle 1; on handle 1 it finishes. A right
                // click cancels, and any other button is discarded.
                return index == 1 ? Ruler.ClickResponse.Finish : Ruler.ClickResponse.NextHandle;
            case 1: 
                return Ruler.ClickResponse.Cancel;
            default:
                return Ruler.ClickResponse.DiscardClick;
        }
    }

    public override void SetHandle(int index, float3 pos)
    {
        _handles[index].position = pos;
        _sphere.transform.position = _handles[0].position;

        if (_secondHandlePlaced)
        {
            var pos1 = _handles[0].position;
            var pos2 = _handles[1].position;

            // Sphere size is twice the radius, with the radius clamped to 0.01–10000. For handles
            // 3 apart this gives SetSize(6); coincident handles give 0.02.
            var dist = math.clamp(Vector3.Distance(pos1, pos2), 0.01f, 10000f) * 2f;
            _sphere.SetSize(dist);
            if (_hiredText != null)
            {
                _hiredText.SetWorldPosition(pos2);
                // The label uses the unclamped distance times the first unit's NumberPerTile. With
                // the English culture, distance 1.5 and NumberPerTile 5 give "7.5 " followed by
                // the unit name.
                _hiredText.Text = (Vector3.Distance(pos1, pos2) * CampaignSessionManager.DistanceUnits[0].NumberPerTile).ToString(".0 " +
                    CampaignSessionManager.DistanceUnits[0].Name, new CultureInfo("EN"));
            }

            if (!_initialHandlePass)
            {
                _initialHandlePass = true;
                _lineIndicator.ShakeLines();
            }
        }
    }

    public override int HandleGizmoHover(Ray cameraRay)
    {
        float d1 = Mathfx.DistanceToRay(cameraRay, _handles[0].position);
        float d2 = Mathfx.DistanceToRay(cameraRay, _handles[1].position);
        // Both handle distances to the ray are compared against a 0.25 threshold, and the helper's
        // result minus one is returned.
        return RulerHelpers.IndexOfSmallest(0.25f, d1, d2) - 1;
    }

    private void OnEnable()
    {
        SetupModifierSubscriptions();
        _sphere.SetEnabled(true);
    }

    private void OnDisable()
    {
        CancelModifierSubscriptions();
        // Nulling the field makes the next start of handle 1 hire a fresh label.
        _hiredText?.Retire();
        _hiredText = null;
        _sphere.SetEnabled(false);
        _lineIndicator.gameObject.SetActive(false);
    }

    protected void SetupModifierSubscriptions()
    {
        // Removing before adding keeps a repeated OnEnable from subscribing twice.
        ControllerManager.Modifiers.BtnVerticalMod.OnButtonEvent -= BtnVerticalMod;
        ControllerManager.Modifiers.BtnVerticalMod.OnButtonEvent += BtnVerticalMod;

        ControllerManager.Modifiers.BtnSnapObjectModifier.OnButtonEvent -= BtnSnapMod;
        ControllerManager.Modifiers.BtnSnapObjectModifier.OnButtonEvent += BtnSnapMod;
    }

    /// <summary>
    /// Sends the press or release to whichever state is current, which decides whether to switch.
    /// </summary>
    private void BtnSnapMod(InputAction.CallbackContext context, ControllerManager.Button.ButtonInputState state) =>
        StateMachine.GetState().SnapModifier(state == ControllerManager.Button.ButtonInputState.Down);
    private void BtnVerticalMod(InputAction.CallbackContext context, ControllerManager.Button.ButtonInputState state) =>
        StateMachine.GetState().VerticalModifier(state == ControllerManager.Button.ButtonInputState.Down);
    
    
    protected void CancelModifierSubscriptions()
    {
        ControllerManager.Modifiers.BtnVerticalMod.OnButtonEvent -= BtnVerticalMod;
        ControllerManager.Modifiers.BtnSnapObjectModifier.OnButtonEvent -= BtnSnapMod;
    }
}
