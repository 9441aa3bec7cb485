/*
 * Lets the user carry a preview of a chosen creature over the board and place copies of it by
 * clicking. SwitchCreatureTool builds the preview from the creature data, keeps it in a static
 * field and activates this tool. Begin binds the modifier buttons and restarts a small state
 * machine at Initialize, which positions the preview under the cursor and hands over to Move. Each
 * CallUpdate drives the current state, which follows the cursor, rotates the preview or raises it,
 * while the shared LegalPlacement tracks the latest legal spot. A left tap in Move, Rotate or
 * Vertical spawns a real creature there, and End and Back delete the preview.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using static ControllerManager;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;
using static BouncePhysics;

public class CreatureSpawnerBoardTool : BuildingBoardTool
{
    /// <summary>
    /// Marker shown while the tool is active; Move scales it to the creature's scale and places it
    /// at the latest legal point.
    /// </summary>
    [SerializeField] private Transform _dropIndicator;

    /// <summary>
    /// Static so the static SwitchCreatureTool can set it, and the states read it directly. While
    /// it is null, clicks, state updates and DestroyTool do nothing.
    /// </summary>
    private static CreaturePreviewBoardAsset _pickupObject;
    /// <summary>
    /// Filter for the cursor raycasts in Initialize and Move, which decides what the preview can be
    /// placed on.
    /// </summary>
    [SerializeField] private SerializableCollisionQueryFilter _tileAndMatQuery;
    /// <summary>
    /// Height floor for a flying creature. Vertical writes the preview's height here while flying,
    /// Move and spawning keep y at least at this value, and Initialize resets it to 0.
    /// </summary>
    private float _flyingHeight;
    /// <summary>
    /// Created in OnEnable and disposed in OnDisable. Move feeds it every frame, and spawning reads
    /// its most recent legal point.
    /// </summary>
    private Creature.LegalPlacement _legalPlacement;

    private readonly SimpleStateMachine<State, State.States> _stateMachine =
        new SimpleStateMachine<State, State.States>();

    //-------------------------------------------------------------------------
    public static void SwitchCreatureTool(CreatureDataV2 info)
    {
        // Data that is not created leaves the current preview and tool unchanged.
        if (!info.IsCreated) return;

        // Only one preview is kept, so any earlier one is removed before the new one is spawned.
        if (_pickupObject != null)
        {
            _pickupObject.DeleteAsset(); //Dont combine, the property does something special
        }

        _pickupObject = SpawnNewCreaturePreviewInstance(info);

        // The old preview is already deleted at this point, so after a failed spawn _pickupObject
        // stays null and the tool is not switched.
        if (_pickupObject == null)
        {
            SystemMessage.SendSystemMessage("Error", "Creature preview spawn failed");
            return;
        }

        BoardToolManager.Instance.SwitchToTool<CreatureSpawnerBoardTool>();
    }

    //-------------------------------------------------------------------------
    public override void OnSwitchToSelf()
    {
        // Each switch back to this tool restarts at Initialize, so the preview is repositioned and
        // picked up again.
        _stateMachine.SwitchState(State.States.Initialize);
    }

    //-------------------------------------------------------------------------
    private void Awake()
    {
        // Slide and Snap have no dedicated behaviour and are registered as Move states.
        _dropIndicator.gameObject.SetActive(false);
        // Each state gets this tool as owner so it can reach the private fields and the state
        // machine.
        _stateMachine.AddState(State.States.Initialize, new InitializeState(this));
        _stateMachine.AddState(State.States.Move, new MoveState(this));
        _stateMachine.AddState(State.States.Rotate, new RotateState(this));
        _stateMachine.AddState(State.States.Vertical, new VerticalState(this));
        _stateMachine.AddState(State.States.Slide, new MoveState(this));
        _stateMachine.AddState(State.States.Snap, new MoveState(this));
    }

    //-------------------------------------------------------------------------
    private void OnEnable()
    {
        // A new instance is needed on every enable because OnDisable disposes it and sets it to
        // null.
        _legalPlacement = new Creature.LegalPlacement();
    }

    //-------------------------------------------------------------------------
    private void OnDisable()
    {
        // After disposing, these calls repeat End's SubscribeButton calls with true, undoing the
        // bindings made in Begin in case the object is disabled while the tool is active.
        _legalPlacement.Dispose();
        _legalPlacement = null;

        SubscribeButton(Modifiers.BtnRotationMod, RotateObjectModifier, true);
        SubscribeButton(Modifiers.BtnVerticalMod, VerticalModButton, true);
        SubscribeButton(Modifiers.BtnSnapObjectModifier, SnapObjectModifier, true);
        SubscribeButton(Modifiers.BtnSlideObjectModifier, SlideObjectModifier, true);
        SubscribeButton(CreatureControls.BtnToggleFlyingCreature, ToggleCreatureFlying, true);
    }

    //-------------------------------------------------------------------------
    public override void Begin()
    {
        base.Begin();

        // Passing false binds the handlers. End and OnDisable pass true for the same five buttons.
        SubscribeButton(Modifiers.BtnRotationMod, RotateObjectModifier, false);
        SubscribeButton(Modifiers.BtnVerticalMod, VerticalModButton, false);
        SubscribeButton(Modifiers.BtnSnapObjectModifier, SnapObjectModifier, false);
        SubscribeButton(Modifiers.BtnSlideObjectModifier, SlideObjectModifier, false);
        SubscribeButton(CreatureControls.BtnToggleFlyingCreature, ToggleCreatureFlying, false);

        // The system cursor is hidden while the preview and the drop indicator stand in for it.
        ShowCursor = false;
        _dropIndicator.gameObject.SetActive(true);

        // When the machine is already in Initialize, its Begin is called directly instead of
        // switching. Otherwise a switch to Initialize runs it.
        if (_stateMachine.CurrentState != State.States.Initialize)
            _stateMachine.SwitchState(State.States.Initialize);
        else
            _stateMachine.GetState().Begin();
    }

    private void ToggleCreatureFlying(InputAction.CallbackContext context, Button.ButtonInputState state)
    {
        // Acts on button release only and flips the preview's flying flag.
        if (_pickupObject != null && state == Button.ButtonInputState.Up)
        {
            if (!_pickupObject.IsFlying)
                _pickupObject.EnableFlying(true);
            else
                _pickupObject.EnableFlying(false);
        }
    }

    private void VerticalModButton(InputAction.CallbackContext obj, Button.ButtonInputState state)
    {
        // Each modifier handler passes true on press and false for any other button state to the
        // current state, which decides the transition. The base State enters its mode on true, and
        // Rotate and Vertical leave their mode on false.
        _stateMachine.GetState().VerticalButton((state == Button.ButtonInputState.Down));
    }

    private void RotateObjectModifier(InputAction.CallbackContext obj, Button.ButtonInputState state)
    {
        _stateMachine.GetState().RotationButton((state == Button.ButtonInputState.Down));
    }

    private void SlideObjectModifier(InputAction.CallbackContext obj, Button.ButtonInputState state)
    {
        _stateMachine.GetState().SlideButton((state == Button.ButtonInputState.Down));
    }

    private void SnapObjectModifier(InputAction.CallbackContext obj, Button.ButtonInputState state)
    {
        _stateMachine.GetState().SnapButton((state == Button.ButtonInputState.Down));
    }
//-------------------------------------------------------------------------
    public override void End()
    {
        // Hides the indicator and unbinds the five buttons bound in Begin, then deletes the
        // preview after the base End.
        _dropIndicator.gameObject.SetActive(false);

        SubscribeButton(Modifiers.BtnRotationMod, RotateObjectModifier, true);
        SubscribeButton(Modifiers.BtnVerticalMod, VerticalModButton, true);
        SubscribeButton(Modifiers.BtnSnapObjectModifier, SnapObjectModifier, true);
        SubscribeButton(Modifiers.BtnSlideObjectModifier, SlideObjectModifier, true);
        SubscribeButton(CreatureControls.BtnToggleFlyingCreature, ToggleCreatureFlying, true);

        base.End();
        // With the preview deleted, a new SwitchCreatureTool call is needed before creatures can
        // be placed again.
        DestroyTool();
    }

    //-------------------------------------------------------------------------
    public override void Back()
    {
        // Deletes the preview before returning to this tool's default tool.
        base.Back();
        DestroyTool();
        SwitchToOwnDefaultTool();
    }

    //-------------------------------------------------------------------------
    private void DestroyTool()
    {
        // With no preview there is nothing to delete, so a second call does nothing.
        if (_pickupObject == null) return;
        _pickupObject.DeleteAsset(); //Dont combine, the property does something special
        _pickupObject = null;
    }

    //-------------------------------------------------------------------------
    public override void OnCameraClick(CameraController.CameraClickEvent click)
    {
        // With no preview there is nothing to place, so the click reaches neither the base tool
        // nor the state.
        if (_pickupObject == null) return;

        base.OnCameraClick(click);
        _stateMachine.GetState().OnCameraClick(click);
    }

    //---------------------------------------------------------------------------
    public override void CallUpdate()
    {
        base.CallUpdate();
        // base.CallUpdate runs even without a preview. The states and the preview only update
        // while one exists.
        if (_pickupObject == null) return;

        // The state moves the preview first, and then the preview's ExternalUpdate runs for this
        // frame.
        _stateMachine.Update();

        _pickupObject.ExternalUpdate(true);

        if (_pickupObject.IsFlying)
        {
            _pickupObject.FlyingIndicator.UpdateIndicators(true);
        }
    }


    //---------------------------------------------------------------------------
    private void SpawnNewCreatureInstance()
    {
        // Spawns at the last legal point recorded by Move rather than at the raw cursor hit.
        // Example: a legal point with y 0.5 and _flyingHeight 2 gives y 2 for a flying preview,
        // while a grounded one keeps 0.5.
        float3 newPos = _legalPlacement.GetMostCurrentLegal();

        if (_pickupObject.IsFlying)
            newPos.y = Mathf.Max(newPos.y, _flyingHeight);

        // Passes the preview's rotator rotation, its flying flag and the GM overlay state, so the
        // new creature matches what was shown.
        CreatureManager.CreateAndAddNewCreature(_pickupObject.CreatureData, newPos,
            _pickupObject.Rotator.localRotation,
            _pickupObject.IsFlying,
            GmOverlayManager.IsEnabled);

        // For a unique creature the tool leaves after one placement and records no build history.
        // Other creatures keep the preview for further placements and are recorded.
        if (_pickupObject.CreatureData.IsUnique)
        {
            SwitchToOwnDefaultTool();
            return;
        }

        RecordInBuildHistory(_pickupObject.CreatureData.GetActiveBoardAssetId());
    }


    private static CreaturePreviewBoardAsset SpawnNewCreaturePreviewInstance(CreatureDataV2 selectedCreatureInfo)
    {
        // The preview starts at the last cursor world position, with the rotation stored in the
        // creature data converted from Euler degrees.
        Vector3 originPosition = MouseManager.GetLastCursorWorldPosition();
        Quaternion startRotation = Quaternion.Euler(selectedCreatureInfo.Rotation.ToEulerDegrees());
        return CreaturePreviewBoardAsset.Spawn(selectedCreatureInfo, originPosition, startRotation);
    }

    //---------------------------------------------------------------------------
    private abstract class State : SimpleState<CreatureSpawnerBoardTool>
    {
        protected static bool HasSetInitialCursorPos;

        /// <summary>
        /// These accessors give every state the owner's shared placement, its indicator and the
        /// static preview, so no state holds its own copy.
        /// </summary>
        protected Creature.LegalPlacement LegalPlacement => _owner._legalPlacement;
        protected Transform Indicator => _owner._dropIndicator;

        protected CreaturePreviewBoardAsset Creature =>
            CreatureSpawnerBoardTool._pickupObject;

        protected static bool Snapping => Modifiers.BtnSlideObjectModifier.IsDown;

        protected static BuildPlane BuildPlane => BoardToolManager.BuildPlane;

        /// <summary>
        /// Live button readings, true while the modifier is held.
        /// </summary>
        protected bool VerticalModDown => Modifiers.BtnVerticalMod.IsDown;

        protected bool RotationModDown => Modifiers.BtnRotationMod.IsDown;

        protected bool SlideModDown => Modifiers.BtnSlideObjectModifier.IsDown;

        protected bool SnapModDown => Modifiers.BtnSnapObjectModifier.IsDown;

        //---------------------------------------------------------------------------
        public enum States
        {
            Initialize,
            Move,
            Slide,
            Rotate,
            Vertical,
            Snap
        }

        //---------------------------------------------------------------------------
        protected State(string name, CreatureSpawnerBoardTool owner) : base(name, owner)
        {
        }
        //---------------------------------------------------------------------------
        public virtual void OnCameraClick(CameraController.CameraClickEvent click)
        {
        }

        //---------------------------------------------------------------------------
        public virtual void VerticalButton(bool value)
        {
            // Base transitions: in any state, pressing a modifier enters its mode. States that
            // override these methods leave their mode on release instead.
            if (value)
                _owner._stateMachine.SwitchState(States.Vertical);
        }

        //---------------------------------------------------------------------------
        protected void SetIndicatorPos(Vector3 pos)
        {
        }

        //---------------------------------------------------------------------------
        public virtual void RotationButton(bool value)
        {
            if (value)
                _owner._stateMachine.SwitchState(States.Rotate);
        }

        //---------------------------------------------------------------------------
        public virtual void SlideButton(bool value)
        {
            if (value)
                _owner._stateMachine.SwitchState(States.Slide);
        }

        //---------------------------------------------------------------------------
        public virtual void SnapButton(bool value)
        {
            if (value)
                _owner._stateMachine.SwitchState(States.Snap);
        }

        //---------------------------------------------------------------------------
        protected void SwitchToDefaultTool()
        {
            // Picks only the state machine's resting state: Slide while the build plane is in
            // preview, Move otherwise. It does not change the active tool.
            if (BuildPlane.IsPreview) //snap to create and then move
            {
                _owner._stateMachine.SwitchState(States.Slide);
                return;
            }

            _owner._stateMachine.SwitchState(States.Move);
        }

        //---------------------------------------------------------------------------
        public bool CheckForCreatureSpawn(CameraController.CameraClickEvent click)
        {
            // Only a left-button tap spawns. Other clicks return false and leave the preview as it
            // is.
            if (click.buttonID == 0 && click.interactionType == CameraController.ClickEventInteraction.TAP)
            {
                _owner.SpawnNewCreatureInstance();
                return true;
            }

            return false;
        }
    }
    //---------------------------------------------------------------------------
    private class InitializeState : State
    {
        private bool _skipFrame;

        public InitializeState(CreatureSpawnerBoardTool owner) : base("Initialize State", owner)
        {
        }

        public override void Begin()
        {
            // Flying height restarts at 0 on each start, so a height raised earlier does not carry
            // over.
            _owner._flyingHeight = 0;
            // If the ray finds no tile or mat, the preview and the indicator keep their previous
            // positions.
            if (CameraController.Raycast.GetRayPoint(out HitInfo hit, _owner._tileAndMatQuery))
            {
                _pickupObject.transform.position = hit.point;
                Indicator.position = hit.point;
            }

            // Pickup and the Carrying state put the preview in its carried mode before Move starts
            // driving it.
            CreatureSpawnerBoardTool._pickupObject.Pickup();
            _pickupObject.SwitchState(MovableBoardAsset.State.Carrying);
            base.Begin();
        }

        public override void Update()
        {
            if (_skipFrame)
            {
                _skipFrame = false;
                return;
            }

            // Initialize lasts a single Update, and control then passes to Move.
            _owner._stateMachine.SwitchState(States.Move);
        }
    }
    //---------------------------------------------------------------------------
    private class MoveState : State
    {
        public MoveState(CreatureSpawnerBoardTool owner) : base("Move State", owner)
        {
        }

        public override void Begin()
        {
        }

        public override void Update()
        {
            // On every frame with a hit, the legal check runs at a point lifted above the hit, the
            // preview follows the cursor, and the indicator shows the latest legal point. Example:
            // BaseRadius 1 checks at the hit's y plus 1.05, with values 0.65 and 0.8.
            if (CameraController.Raycast.GetRayPoint(out HitInfo hit, _owner._tileAndMatQuery))
            {
                var bounds = CreatureSpawnerBoardTool._pickupObject.BaseRadius;
                Indicator.localScale =
                    new float3(Creature.Scale);
                LegalPlacement.UpdateLegalCheck(hit.point + new float3(0, bounds + 0.05f, 0), bounds * 0.65f, bounds * 0.8f);

                var position = hit.point;
                // A flying preview stays at least at _flyingHeight, so a height set in Vertical is
                // kept while moving.
                if (CreatureSpawnerBoardTool._pickupObject.IsFlying)
                {
                    position.y = Mathf.Max(position.y, _owner._flyingHeight);
                }

                CreatureSpawnerBoardTool._pickupObject.MoveToPointerLoc(position);
                // The indicator uses the legal point rather than the hit, so it shows where a
                // click would spawn.
                Indicator.position = LegalPlacement.GetMostCurrentLegal();
            }
        }

        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            CheckForCreatureSpawn(click);
        }
    }

    //---------------------------------------------------------------------------
    private class RotateState : State
    {
        UnityEngine.Plane plane;

        public RotateState(CreatureSpawnerBoardTool owner) : base("Rotate State", owner)
        {
        }

        public override void Begin()
        {
            // A horizontal plane through the preview, fixed at Begin. Update turns the preview
            // toward the point where the camera ray meets it.
            plane = new UnityEngine.Plane(Vector3.down, Creature.transform.position);
        }

        public override void Update()
        {
            UnityEngine.Ray ray = CameraController.GetCameraRay();
            // Rays that miss the plane leave the rotation unchanged.
            if (plane.Raycast(ray, out float enter))
            {
                Vector3 pos = ray.GetPoint(enter);
                Creature.RotateTowards(pos);
            }
        }

        public override void RotationButton(bool value)
        {
            // Releasing the rotation modifier returns to Move or Slide. A press while already
            // rotating is ignored.
            if (!value)
            {
                SwitchToDefaultTool();
            }
        }

        public override void End()
        {
            // On leaving, the cursor is moved to the last legal point, so Move continues from a
            // spot where the preview can be placed.
            MouseManager.SetCursorWorldPosition(LegalPlacement.GetMostCurrentLegal());
        }

        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            CheckForCreatureSpawn(click);
        }
    }

    //---------------------------------------------------------------------------
    private class VerticalState : State
    {
        float3 _currentPosition = float3.zero;
        float3 _previousPosition;
        private float _startYOffset;


        public VerticalState(CreatureSpawnerBoardTool owner) : base("Vertical State", owner)
        {
        }

        public override void Begin()
        {
            // Start position and flying height are captured once. Update keeps x and z from here
            // and changes only y.
            _previousPosition = Creature.transform.position;
            _startYOffset = _owner._flyingHeight;
        }

        public override void Update()
        {
            float3 newPos = _previousPosition;

            // do sample, set newPos.y to position.y
            _currentPosition = _owner.SampleOnVerticalPlane(_previousPosition, CameraController.GetCameraRay());
            // Height is the sampled vertical-plane y plus the flying height held at Begin.
            // Example: a sampled y of 1.5 with _startYOffset 2 gives y 3.5.
            newPos.y = _currentPosition.y + _startYOffset;
            CreatureSpawnerBoardTool._pickupObject.MoveTo(newPos);

            // Only a flying preview records its new height, which Move then keeps as the floor. A
            // grounded preview returns to the hit point on the next Move update.
            if (Creature.IsFlying)
            {
                _owner._flyingHeight = Creature.transform.position.y;
            }
        }

        public override void VerticalButton(bool value)
        {
            if (!value)
                SwitchToDefaultTool();
        }

        public override void End()
        {
            // As in Rotate, the cursor is put back on the last legal point when leaving.
            MouseManager.SetCursorWorldPosition(LegalPlacement.GetMostCurrentLegal());
        }

        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            CheckForCreatureSpawn(click);
        }
    }
}
