/*
 * Lets the local user pick up a creature they control, drag it across the board, spin it, or raise
 * and lower it, then set it down. A camera click picks the creature through pixel picking, and
 * PickUp hands it to a navigation capsule and a legal-placement tracker. While the left button is
 * held, each click event goes to the active state of a three-state machine (Move, Rotate,
 * Vertical); the modifier buttons switch between these states. CallUpdate drives the active state
 * and the timers every frame. Releasing the button calls DropCreature, which places the creature
 * and returns to the default tool; End puts back a creature still held, at its pick-up spot.
 */
using Bounce.Unmanaged;
using DataModel;
using System;
using System.Globalization;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Plane = UnityEngine.Plane;
using Ray = UnityEngine.Ray;

public class CreatureMoveBoardTool : BoardTool
{
    /// <summary>
    /// Vertical gap from the grab point down to the creature's origin, or zero when the grab point
    /// was not above the origin; DropCreature and VerticalState.End subtract it so the cursor lands
    /// back where the creature was grabbed.
    /// </summary>
    private Vector3 _pickUpOffset = Vector3.zero;
    /// <summary>
    /// Grid-snapped copy of the held creature's position, refreshed in CallUpdate and used only
    /// when a flying creature is dropped with snapping on.
    /// </summary>
    private Vector3 _flyingSnapPos = Vector3.zero;

    /// <summary>
    /// The creature being carried; null whenever nothing is held, and most of the methods return
    /// early or do nothing in that case.
    /// </summary>
    private CreatureBoardAsset _pickupObject;
    /// <summary>
    /// Position of the creature when it was picked up; the start of the drag lerp and the place End
    /// returns it to.
    /// </summary>
    private Vector3 _pickUpLocation;
    private bool _usePickupOffset = true;
    /// <summary>
    /// Flight height the held creature keeps; set at pick-up and changed only by VerticalState.
    /// </summary>
    private float _desiredFlightHeight;
    private UIInGameText.HiredText _hiredText;

    public override bool OnReleaseCreatureBoardAsset(CreatureBoardAsset creatureBoardAsset)
    {
        // Casting both sides to object compares references and skips UnityEngine.Object's
        // overloaded equality, so this is true only for the exact asset being carried.
        return (object)_pickupObject == (object)creatureBoardAsset;
    }

    [SerializeField]
    private CreatureNavigationController _nav;
    [SerializeField]
    private Sprite _lineIcon;

    private SimpleStateMachine<State, State.States> _stateMachine = new SimpleStateMachine<State, State.States>();

    private void Awake()
    {
        _indicator.gameObject.SetActive(false);
        _startIndicator.gameObject.SetActive(false);
        _nav.gameObject.SetActive(false);

        _stateMachine.AddState(CreatureMoveBoardTool.State.States.Move, new MoveState(this));
        _stateMachine.AddState(CreatureMoveBoardTool.State.States.Rotate, new RotateState(this));
        _stateMachine.AddState(CreatureMoveBoardTool.State.States.Vertical, new VerticalState(this));

    }

    private void OnEnable()
    {
        // The placement tracker lives only while the component is enabled; OnDisable disposes it
        // and sets it to null.
        _legalPlacement = new Creature.LegalPlacement();
    }

    private void OnDisable()
    {
        _legalPlacement.Dispose();
        _legalPlacement = null;
        ControllerManager.Modifiers.BtnRotationMod.OnButtonDown -= RotateObjectModifier;
        ControllerManager.Modifiers.BtnRotationMod.OnButtonUp -= RotateObjectModifier;
        ControllerManager.Modifiers.BtnVerticalMod.OnButtonDown -= VerticalModButton;
        ControllerManager.Modifiers.BtnVerticalMod.OnButtonUp -= VerticalModButton;
    }

    public override void OnCameraClick(CameraController.CameraClickEvent click)
    {
        // Pick-up runs first, so the null check below sees a creature that this same click may
        // have just grabbed.
        MaybePickUpCreature(click);

        if (click.groundDelta != Vector3.zero)
        {
            _hasMoved = true;
        }

        // A click that picks nothing, or picks a creature the user may not control, ends the tool
        // at once.
        if(_pickupObject == null)
        {
            SwitchToOwnDefaultTool();
            return;
        }

        if (click.buttonID == 0 && click.interactionType == CameraController.ClickEventInteraction.UP)
        {
            DropCreature();
        }

        else if(click.buttonID == 0 && click.interactionType == CameraController.ClickEventInteraction.WHILE_DOWN)
        {
            // While the button is held, the active state handles the event: Move drags, Rotate
            // turns, and Vertical ignores it because it works from Update.
            _stateMachine.GetState().OnCameraClick(click);
        }
    }

    private void SetOffset(Vector3 hitPoint)
    {
        // Example: origin at y 1 and grab hit at y 2.3 give pieceVec.y of -1.3, so the offset is
        // used and stored as (0, -1.3, 0); a grab within 0.05 above the origin or anywhere below
        // it stores zero.
        Vector3 pieceVec = (_pickupObject.transform.position - hitPoint);
        _usePickupOffset = pieceVec.y < -0.05f;
        _pickUpOffset = new Vector3(0, (_usePickupOffset ? pieceVec.y : 0), 0);
        // Unity's Plane keeps points where dot(normal, p) + distance is 0, so this is the
        // horizontal plane at the height of the hit.
        _pickupPlane = new Plane(Vector3.up, -hitPoint.y);
    }

    public override bool DisableUIInteraction()
    {
        return true;
    }

    public override bool ReceiveEventsOnUIHover()
    {
        return true;
    }

    Plane _pickupPlane;

    private float _timer;
    private float _toolTimer;

    float3 _navLegalSpot;

    private Creature.LegalPlacement _legalPlacement;


    public override void CallUpdate()
    {
        // The state's Update runs before the timers advance, so the first frame after Begin sees
        // both timers at zero.
        _stateMachine.Update();

        _toolTimer += Time.deltaTime;
        if (_hasMoved)
        {
            // At six times real time the lerp factor reaches 1 after about 0.17 s, so the creature
            // slides from its pick-up spot to the capsule instead of jumping.
            _timer += Time.deltaTime * 6;
        }

        if(Creature.SnapToGrid && _pickupObject != null)
        {
            _flyingSnapPos = Explorer.RoundToCreatureGrid(_pickupObject.transform.position, Mathf.Round(_pickupObject.CreatureScale));
        }
    }

    /// <summary>
    /// Turns mouse motion into a world-space velocity on the horizontal plane at the capsule's
    /// bottom. Rays through the cursor pixel and through the pixels one to its right and one above
    /// hit that plane, and the distances between the hits give world units per pixel on each axis.
    /// For example, if one pixel right lands 0.02 units away, a 10-pixel x delta becomes 0.2 units
    /// along the camera's right. Controller stick movement is then added to the result.
    /// </summary>
    private float3 GetDeltaMovement()
    {
        var mouseDelta = MouseManager.ScreenSpaceDelta;
        mouseDelta = ControllerManager.SafeDeltaDivide(mouseDelta);

        var testPlane = new Plane(Vector3.up, -_nav.GetCapsuleBottomPosition().y);
        Ray worldRay = CameraController.GetCameraRay();
        Ray worldRayX = CameraController.GetCamera().ScreenPointToRay(MouseManager.Position + new Vector2(1, 0));
        Ray worldRayY = CameraController.GetCamera().ScreenPointToRay(MouseManager.Position + new Vector2(0, 1));

        testPlane.Raycast(worldRay, out float enter0);
        testPlane.Raycast(worldRayX, out float enter1);
        testPlane.Raycast(worldRayY, out float enter2);

        Vector3 p0 = worldRay.GetPoint(enter0);
        Vector3 p1 = worldRayX.GetPoint(enter1);
        Vector3 px = worldRayY.GetPoint(enter2);

        float2 scale = new float2(
                math.distance(p0, p1),
                math.distance(p0, px)
            );

        mouseDelta.x *= scale.x;
        mouseDelta.y *= scale.y;

        return CameraController.Right * mouseDelta.x + CameraController.Forward * mouseDelta.y + (Vector3)ControllerManager.SafeDeltaDivide((float3)CameraController.ControllerDeltaMovement);
    }

    private void DropCreature()
    {
        // The latest spot the tracker judged legal; non-flying creatures are dropped there, and
        // the hide plane is set at it.
        float3 legal = _legalPlacement.GetMostCurrentLegal();
        // Adding back the grab offset (subtracting a negative y) points the cursor at the height
        // where the creature was grabbed and not at its feet.
        float3 screenPos = CameraController.GetCamera().WorldToScreenPoint((_pickupObject.IsFlying ? (float3)_pickupObject.transform.position : legal) - (float3)_pickUpOffset);
        if (!_usePickupOffset && _pickupObject.IsFlying)
        {
            screenPos = CameraController.GetCamera().WorldToScreenPoint(_pickupObject.FlyingIndicator.LatestBottomBasePosition);
        }
        // In the first 0.3 s of the tool the cursor stays where it is, so a quick
        // click-and-release does not move it.
        if (_toolTimer > 0.3f)
        {
            MouseManager.SetCursorPosition(new float2(screenPos.x, screenPos.y));
        }

        Drop(legal);
        SwitchToOwnDefaultTool();
        CameraController.FindAndSetHidePlaneHeightAtLocation(legal);
    }

    private void MaybePickUpCreature(CameraController.CameraClickEvent click)
    {
        if (_pickupObject == null)
        {
            // Anything picked other than a creature board asset is ignored, and _pickupObject
            // stays null.
            var kind = PixelPickingManager.TryGetPicked(out float3 pickPosition, out PlaceableRef pickedRef, out CreatureBoardAsset boardAsset, out Component pickedHost);
            if (kind != PixelPickingManager.PickedKind.CreatureBoardAsset)
            {
                return;
            }
            _pickupObject = boardAsset;
            if (_pickupObject == null)
            {
                return;
            }
            // The offset is recorded before the control check; if the check fails, _pickupObject
            // is cleared, and End resets the offset later.
            SetOffset(pickPosition);
            var c = _pickupObject.GetComponent<Creature>();
            if (c == null || !LocalClient.CanControlCreature(c.CreatureId))
            {
                _pickupObject = null;
                return;
            }
            if (LocalClient.SelectedCreatureId != c.CreatureId)
            {
                // Grabbing a creature also makes it the local selection.
                LocalClient.SelectedCreatureId = c.CreatureId;
            }
            PickUp();
        }
    }

    private void PickUp()
    {
        // Order matters: the handle is attached and the asset's Pickup runs before the capsule and
        // tracker are set at the current position.
        SingletonBehaviour<BoardToolManager>.Instance.MovableHandle.Attach(_pickupObject);

        _pickupObject.Pickup();

        // Capsule sizes come from the scale: scale 1 gives 0.325 and 0.8; scale 3 gives 1.275 and
        // 1.8.
        _nav.SetSize(_pickupObject.CreatureScale * 0.475f - 0.15f, _pickupObject.CreatureScale > 2 ? 1.8f: 0.8f);
        _pickUpLocation = _pickupObject.transform.position;
        _desiredFlightHeight = _pickUpLocation.y;

        if (_pickupObject.IsFlying)
        {
            _nav.EnableFlyingNav(_pickUpLocation, _desiredFlightHeight);
        }
        else
        {
            _nav.EnableNav(_pickUpLocation, _pickupObject.IsFlying ? CreatureNavigationController.States.Flying : CreatureNavigationController.States.Normal);
        }
        _nav.SetCapsuleBottomPosition(_pickUpLocation, false);

        _legalPlacement.Init(_pickUpLocation);
        // Facing limited to length 0.5; the rotation origin is placed that far behind the creature
        // at y 0, and RotatePieceAwayFrom turns the piece relative to that point.
        _rotationDir = Vector3.ClampMagnitude(_pickupObject.Rotator.forward, 0.5f);
        rotationOrigin = new float3(_pickUpLocation.x, 0, _pickUpLocation.z) - _rotationDir;
    }

    private void Drop(float3 dropPosition)
    {
        Vector3 objectPosition = _pickupObject.transform.position;
        // Flying creatures stay where they hang (or on the snapped grid point); walking ones go to
        // the legal ground spot but keep their current y as the second argument.
        if (_pickupObject.Creature.Flying)
        {
            if (Creature.SnapToGrid)
            {
                _pickupObject.Drop(_flyingSnapPos, _flyingSnapPos.y);
            }
            else
            {
                _pickupObject.Drop(objectPosition, objectPosition.y);

            }

        }
        else
        {
            _pickupObject.Drop(dropPosition, objectPosition.y);
        }
        _pickupObject = null;
        // The handle is detached only after the creature is cleared, mirroring PickUp's attach.
        SingletonBehaviour<BoardToolManager>.Instance.MovableHandle.Detach();
    }

    private bool VerticalMod { get => ControllerManager.Modifiers.BtnVerticalMod.IsDown; }
    private bool RotationMod { get => ControllerManager.Modifiers.BtnRotationMod.IsDown; }

    private float3 _rotationDir = float3.zero;
    private Vector3 rotationOrigin = Vector3.zero;

    /// <summary>
    /// Set once the creature has been dragged by mouse, controller or vertical mode; until then it
    /// is held at its pick-up location.
    /// </summary>
    bool _hasMoved;

    public override void Begin()
    {
        base.Begin();

        UI_HelpBar.ClearAll();

        ShowCursor = false;
        _hasMoved = false;

        _timer = 0;
        _toolTimer = 0;
        MouseManager.ConfineCursor(true);

        SubscribeButton(ControllerManager.CreatureControls.BtnToggleFlyingCreature, ToggleCreatureFlying, false);

        // Each handler is removed before it is added, so calling Begin twice does not subscribe it
        // twice.
        ControllerManager.Modifiers.BtnRotationMod.OnButtonDown -= RotateObjectModifier;
        ControllerManager.Modifiers.BtnRotationMod.OnButtonDown += RotateObjectModifier;

        ControllerManager.Modifiers.BtnRotationMod.OnButtonUp -= RotateObjectModifier;
        ControllerManager.Modifiers.BtnRotationMod.OnButtonUp += RotateObjectModifier;

        ControllerManager.Modifiers.BtnVerticalMod.OnButtonDown -= VerticalModButton;
        ControllerManager.Modifiers.BtnVerticalMod.OnButtonDown += VerticalModButton;

        ControllerManager.Modifiers.BtnVerticalMod.OnButtonUp -= VerticalModButton;
        ControllerManager.Modifiers.BtnVerticalMod.OnButtonUp += VerticalModButton;

        ControllerManager.OnToolHotKeyPush -= HotKeyPush;
        ControllerManager.OnToolHotKeyPush += HotKeyPush;

        // Every use of the tool starts in Move.
        _stateMachine.SwitchState(State.States.Move);
    }

    private void ToggleCreatureFlying(InputAction.CallbackContext context, ControllerManager.Button.ButtonInputState state)
    {
        // Acts only on button release and only while a creature is held.
        if (_pickupObject != null && state == ControllerManager.Button.ButtonInputState.Up)
        {
            if (!_pickupObject.Creature.Flying)
            {
                CreatureManager.SetCreatureFlyingState(_pickupObject.Creature.CreatureId, true);
            }
            else
            {
                CreatureManager.SetCreatureFlyingState(_pickupObject.Creature.CreatureId, false);
                // Turning flight off also drops the creature where it is.
                _pickupObject.Creature.BoardAsset.DropAtCurrentLocation();
            }
        }
    }

    private void HotKeyPush(int obj)
    {
        // Skipped while a text field has focus, so typing digits does not recolor the held
        // creature.
        if (_pickupObject != null && !MouseManager.IsInputFieldActive())
        {
            Creature creature = _pickupObject.Creature;
            switch (obj)
            {
                case 1:
                    creature.SetFactionColor(BounceColors.blue);
                    break;
                case 2:
                    creature.SetFactionColor(BounceColors.calmRed);
                    break;
                case 3:
                    creature.SetFactionColor(BounceColors.green);
                    break;
            }
            // Hot keys other than 1 to 3 leave the color as it is but still turn on the glow in
            // the current faction color.
            creature.SetGlow(true, creature.FactionColor);

        }
    }

    private void VerticalModButton(InputAction.CallbackContext obj)
    {
        // A canceled callback is the release, so the state gets false on button-up and true on
        // button-down.
        _stateMachine.GetState().VerticalButton(!obj.canceled);
    }
    private void RotateObjectModifier(InputAction.CallbackContext obj)
    {
        _stateMachine.GetState().RotationButton(!obj.canceled);
    }

    public override bool ShouldRightClickGoBack()
    {
        return false;
    }

    public override void Back()
    {
        SwitchToOwnDefaultTool();
        base.Back();
    }

    public override void End()
    {
        if (_pickupObject != null)
        {
            // Switching to Move first leaves the Rotate or Vertical state before the creature is
            // put back.
            _stateMachine.SwitchState(State.States.Move);
            // An unfinished move is undone: the creature goes back to where it was picked up and
            // is dropped there.
            _pickupObject.transform.position = _pickUpLocation;
            Drop(_pickUpLocation);
        }
        _pickupObject = null;
        _pickUpOffset = Vector3.zero;
        MouseManager.ConfineCursor(false);
        _indicator.gameObject.SetActive(false);
        _startIndicator.gameObject.SetActive(false);
        _nav.gameObject.SetActive(false);

        ControllerManager.Modifiers.BtnRotationMod.OnButtonDown -= RotateObjectModifier;
        ControllerManager.Modifiers.BtnRotationMod.OnButtonUp -= RotateObjectModifier;

        ControllerManager.Modifiers.BtnVerticalMod.OnButtonDown -= VerticalModButton;
        ControllerManager.Modifiers.BtnVerticalMod.OnButtonUp -= VerticalModButton;

        ControllerManager.OnToolHotKeyPush -= HotKeyPush;

        _hiredText?.Retire();
        _hiredText = null;

        base.End();
    }

    [SerializeField]
    Transform _indicator;
    [SerializeField]
    Transform _startIndicator;
    [SerializeField]
    SerializableCollisionQueryFilter _creatureQuery;

    private UI_HelpBar.HelpCollection _creatureHelpCollection;

    public UI_HelpBar.HelpCollection CreatureHelpCollection()
    {
        // Built on first call and cached for every later call.
        if(_creatureHelpCollection == null)
        {
            _creatureHelpCollection = new UI_HelpBar.HelpCollection();
            _creatureHelpCollection.Add(new UI_HelpBar.HelpAction(
                "Rotate Creature",
                new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.RotateObjectModifier, true, false, false),
                new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, false, false)
            ));
            _creatureHelpCollection.Add(new UI_HelpBar.HelpAction(
                "Elevate Creature",
                new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.ElevationObjectModifier, true, false, false),
                new UI_HelpBar.HelpAction.Action(ControllerManager.GameInput.InGameMap.MouseLeftButton, false, false, false)
            ));
        }
        return _creatureHelpCollection;
    }

    public override UI_HelpBar.HelpCollection CallHelpBarCollection()
    {
        return CreatureHelpCollection();
    }

    #region States

    /// <summary>
    /// Base for the three states: handlers do nothing unless overridden, and the shared queries
    /// cast against tiles, board mats and props only.
    /// </summary>
    private class State : SimpleState<CreatureMoveBoardTool>
    {
        CollisionFilter _tileAndMatQuery;
        CollisionFilter _creatureQuery;

        protected State(string name, CreatureMoveBoardTool owner) : base(name, owner)
        {
            _tileAndMatQuery = BouncePhysicsLayers.GetQueryFilterByLayerNames("Tile", "Board Mat", "Props");

        }

        public virtual void OnCameraClick(CameraController.CameraClickEvent click)
        {

        }
        public virtual void RotationButton(bool value)
        {

        }

        public virtual void VerticalButton(bool value)
        {

        }

        protected bool CheckIfCurPosIsLegal(float3 pos, float radius)
        {
            // The sphere sits one radius above pos and is shrunk by 15%; for pos y 0 and radius 1
            // it is tested at y 1 with radius 0.85, and the spot is legal when nothing overlaps
            // it.
            pos.y += radius;
            radius *= 0.85f;
            DebugExtension.DebugWireSphere(pos, radius);
            return !BouncePhysics.CheckSphere(pos, radius, _tileAndMatQuery);
        }

        /// <summary>
        /// Casts a cylinder from pos along dir and returns the y of the first tile, mat or prop
        /// surface hit.
        /// </summary>
        protected float CheckPoint(float3 pos, Vector3 dir, float offset, float radius, bool debugDraw)
        {
            pos.y += offset;
            radius *= 0.8f;
            if (debugDraw)
            {
                DebugExtension.DebugWireSphere(pos, Color.red, radius);
            }

            BouncePhysics.HitInfo hit = default;
            if (BouncePhysics.CylinderCast(pos, 0.075f, radius, dir, out hit, 1000f, _tileAndMatQuery))
            {
                if (debugDraw)
                {
                    DebugExtension.DebugWireSphere(hit.point, Color.yellow, radius);
                }
                return hit.point.y;
            }
            else
            {
                // With no hit, down gives -1000000 and up gives +1000000, so a clamp against these
                // values has no effect.
                return dir.y * 1000000f;
            }
        }

        public enum States
        {
            Move,
            Rotate,
            Vertical
        }
    }

    private class MoveState : State
    {
        public MoveState(CreatureMoveBoardTool owner) : base("Move State", owner)
        {
        }

        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            base.OnCameraClick(click);

            // The drag runs before the modifier check, so the frame that switches state still
            // moves the creature.
            DragCreature();

            if (_owner.RotationMod)
            {
                _owner._stateMachine.SwitchState(States.Rotate);
                return;
            }
            if (_owner.VerticalMod)
            {
                _owner._stateMachine.SwitchState(States.Vertical);
                return;
            }
        }

        void DragCreature()
        {
            float3 bottomPos = _owner._nav.GetCapsuleBottomPosition();

            if (Creature.SnapToGrid)
            {
                // With snapping, the capsule point is moved to the grid for the rounded scale and
                // raised one unit before the legality check.
                bottomPos = Explorer.RoundToCreatureGrid(bottomPos, Mathf.Round(_owner._pickupObject.CreatureScale));
                bottomPos.y += 1;
            }

            // The check uses 0.65 and 0.8 of the base radius; the indicator below shows the last
            // legal result, not the capsule position.
            _owner._legalPlacement.UpdateLegalCheck(bottomPos, _owner._pickupObject.BaseRadius * 0.65f, _owner._pickupObject.BaseRadius * 0.8f);

            _owner._indicator.transform.localScale = (float3)_owner._pickupObject.CreatureScale;
            _owner._indicator.transform.position = _owner._legalPlacement.GetMostCurrentLegal();
            if (!_owner._indicator.gameObject.activeSelf)
            {
                _owner._indicator.gameObject.SetActive(true);
            }
            Transform start = _owner._startIndicator.transform;
            start.localScale = (float3)_owner._pickupObject.CreatureScale;
            start.position = _owner._pickUpLocation;
            if (!_owner._startIndicator.gameObject.activeSelf)
            {
                _owner._startIndicator.gameObject.SetActive(true);
            }

            if(CameraController.ControllerDeltaMovement.sqrMagnitude > 0)
            {
                _owner._hasMoved = true;
            }

            if(_owner._hasMoved)
            {
                float3 pos = _owner._nav.GetCapsuleBottomPosition();

                if (_owner._pickupObject.IsFlying)
                {
                    // A flying creature never drops below its chosen flight height while dragged,
                    // even when the capsule runs lower.
                    pos.y = Mathf.Max(_owner._desiredFlightHeight, pos.y);
                }
                _owner._pickupObject.RotatePieceAwayFrom(_owner.rotationOrigin);
                // Lerps from the pick-up spot to the capsule by the clamped timer; once _timer
                // reaches 1 the creature follows the capsule exactly.
                _owner._pickupObject.MoveTo(Vector3.Lerp(_owner._pickUpLocation, pos, Mathf.Clamp01(_owner._timer)), true);
            }
            else
            {
                _owner._pickupObject.MoveTo(_owner._pickUpLocation, true);
            }
        }
        public override void Update()
        {
            // Each frame the mouse motion becomes the capsule's target velocity, and the capsule
            // does the actual walking.
            _owner._nav.SetTargetVelocity(_owner.GetDeltaMovement());
        }

        public override void RotationButton(bool value)
        {
            if(value)
            {
                _owner._stateMachine.SwitchState(States.Rotate);
            }
        }
        public override void VerticalButton(bool value)
        {
            if (value)
            {
                _owner._stateMachine.SwitchState(States.Vertical);
            }
        }
    }

    private class RotateState : State
    {
        public RotateState(CreatureMoveBoardTool owner) : base("Rotate State", owner)
        {
        }

        float3 _rotationOrigin = float3.zero;

        public override void Begin()
        {
            _rotationOrigin = _owner._pickUpLocation;
            base.Begin();
        }
        public override void Update()
        {
            // The capsule is stopped so the creature turns in place while rotate is held.
            _owner._nav.SetTargetVelocity(float3.zero);
        }
        public override void RotationButton(bool value)
        {
            if(!value)
            {
                _owner._stateMachine.SwitchState(States.Move);
            }
        }

        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            var dragPlanePosition = _owner._pickupObject.transform.position;
            _owner._pickupObject.RotatePieceAwayFrom(_owner.rotationOrigin);
            // Mouse motion, scaled by the frame time, moves the facing vector, which is kept
            // within length 0.5 as in PickUp.
            _owner._rotationDir -= _owner.GetDeltaMovement() * Time.deltaTime;
            _owner._rotationDir = Vector3.ClampMagnitude(_owner._rotationDir, 0.5f);
            // Moving to its own current position keeps the creature where it is while it turns.
            _owner._pickupObject.MoveTo(dragPlanePosition, true);
            // The new origin is placed in the xz plane beside the creature and read by
            // RotatePieceAwayFrom on the next event.
            _owner.rotationOrigin = new float3(dragPlanePosition.x, 0, dragPlanePosition.z) + _owner._rotationDir;
        }
    }

    private class VerticalState : State
    {
        private float3 _prePos;
        private float _deltaY;
        private float3 _verticalMovementStartPos = float3.zero;
        private float3 _verticalMovementPlaneStartPos = float3.zero;
        private float3 _curPos;

        public VerticalState(CreatureMoveBoardTool owner) : base("Vertical State", owner)
        {
        }
        public override void Begin()
        {
            // Grounding is turned off while the height is changed by hand; End turns it back on.
            _owner._nav.SetGroundingState(false);
            if (_owner._hiredText == null && _owner._pickupObject.IsFlying)
            {
                _owner._hiredText = SingletonBehaviour<GUIManager>.Instance.InGameText.HireText("", float3.zero);
                _owner._hiredText.SetSprite(_owner._lineIcon);
            }
            _verticalMovementStartPos = _owner._pickupObject.transform.position;
            _curPos = _verticalMovementStartPos;
            // The start of the drag is taken on a vertical plane through the creature, so later
            // samples give only height changes.
            _verticalMovementPlaneStartPos = _owner.SampleOnVerticalPlane(_verticalMovementStartPos, CameraController.GetCameraRay());
            _prePos = _verticalMovementPlaneStartPos;
            if (_owner._pickupObject.IsFlying)
            {
                _owner._pickupObject.FlyingIndicator.Drop();
            }

            _deltaY = 0;
            // Marked as moved so the Move state follows the new height once this state ends.
            _owner._hasMoved = true;
        }
        public override void VerticalButton(bool value)
        {
            if(!value)
            {
                _owner._stateMachine.SwitchState(States.Move);
            }

        }

        public override void Update()
        {
            // Checks the modifier itself as well, in case the release event was not received.
            if (!_owner.VerticalMod)
            {
                _owner._stateMachine.SwitchState(States.Move);
                return;
            }
            float3 curVerticalPos = _owner.SampleOnVerticalPlane(_verticalMovementStartPos, CameraController.GetCameraRay());

            // Height change since the last frame, taken from the cursor ray on the same vertical
            // plane.
            _deltaY = (curVerticalPos.y - _prePos.y);
            _prePos = curVerticalPos;
            float rad = _owner._pickupObject.CreatureScale * 0.4f;
            float3 checkPos = _curPos + new float3(0, 0.1f, 0);
            // Floor and ceiling are found by casts from 0.1 above the current point; with no
            // surface they become -1000000 and +1000000.
            float minPos = CheckPoint(checkPos, Vector3.down, 0, rad, true);
            float maxPos = CheckPoint(checkPos, Vector3.up, 0, rad, true);

            _curPos.y += _deltaY;
            // Example: scale 1, floor at 0 and ceiling at 3 keep y between 0 and 2.4, leaving 0.6
            // units of headroom.
            _curPos.y = Mathf.Clamp(_curPos.y, minPos, maxPos - (_owner._pickupObject.CreatureScale * 0.6f));
            _owner._pickupObject.MoveTo(_curPos);

            // Stored as the flight height so the Move state's Max keeps the creature at this level
            // afterwards.
            _owner._desiredFlightHeight = _curPos.y;
            _owner._nav.UpdateDesiredFlyingHeight(_owner._desiredFlightHeight);

            //hiredtext start
            if (_owner._pickupObject.IsFlying && _owner._hiredText != null)
            {
                var text_pos = _owner._pickupObject.transform.position;
                text_pos.y -= 0.5f;
                // Elevation in tiles times the first distance unit's size per tile; the ".0"
                // format with English culture gives one decimal with a period, such as 1.5
                // followed by the unit name, and no leading zero below 1.
                var based_on_index = _owner._pickupObject.FlyingIndicator.ElevationAmount * CampaignSessionManager.DistanceUnits[0].NumberPerTile;
                string flyingheight = based_on_index.ToString(".0 " + CampaignSessionManager.DistanceUnits[0].Name, new CultureInfo("EN"));
                _owner._hiredText.SetWorldPosition(text_pos);
                _owner._hiredText.Text = flyingheight;
            }
            //hiredtext stop
        }

        public override void End()
        {
            _owner._hiredText?.Retire();
            _owner._hiredText = null;
            _owner._nav.SetGroundingState(true);
            if (_owner._pickupObject != null)
            {
                float3 pos = _owner._pickupObject.transform.position;
                // The capsule is moved to where the creature now is, so Move continues from the
                // new height and not from the old one.
                _owner._nav.SetCapsuleBottomPosition(pos, true);
                _owner._pickupObject.FlyingIndicator.Pickup();

                float3 screenPos = CameraController.GetCamera().WorldToScreenPoint(pos - (float3)_owner._pickUpOffset);
                // The cursor is put back at the creature, adjusted by the grab offset, so Move
                // does not jerk the piece toward the cursor's old spot.
                MouseManager.SetCursorPosition(new float2(screenPos.x, screenPos.y));
            }
        }
    }
    #endregion
}
