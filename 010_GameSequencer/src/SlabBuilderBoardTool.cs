/*
 * Places one Slab on the board through a state machine whose states share the owner's slab, draw
 * bounds and valid-position flag. The static SpawnSlab switches to this tool and hands the slab to
 * the instance stored in Awake. Begin subscribes the modifier buttons, and each handler forwards
 * to the current state, which may switch to Move, Rotate, Vertical or Slide. CallUpdate runs the
 * current state only while a slab exists, then recomputes and draws its snapped bounds. Clicks
 * also go to the current state, which pastes the slab once it is committed and has been placed.
 * End and Back tear everything down through DestroyTool.
 */
using static ControllerManager;
using DataModel;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;

public class SlabBuilderBoardTool : BoardTool
{
    /// <summary>
    /// States are registered in Awake under their States key, and GetState returns whichever one
    /// SwitchState last selected. Every input handler below calls into that current state.
    /// </summary>
    private SimpleStateMachine<State, State.States> _stateMachine = new SimpleStateMachine<State, State.States>();
    /// <summary>
    /// Set in Awake and read by the static SpawnSlab, so SpawnSlab needs a component that has
    /// already woken up. A second instance would overwrite it.
    /// </summary>
    private static SlabBuilderBoardTool _instance;

    /// <summary>
    /// Follows the raycast hit in Move and the cursor plane in Rotate. Rotate and Vertical move it
    /// back when they end.
    /// </summary>
    [SerializeField] private Transform _buildIndicator;
    [SerializeField] private GameObject _arrowIndicator;
    [SerializeField] private Camera _slabCamera;
    [SerializeField] private GameObject _slabCamUI;

    private UIWorldIconItem _hoverIcon;
    private Slab _slab;
    /// <summary>
    /// Recomputed from the slab's snapped bounds at the end of every CallUpdate, and also by
    /// SlideState. The hover icon and the outline drawing read it.
    /// </summary>
    private Bounds _drawBounds;
    /// <summary>
    /// Begin resets this to false, and only MoveState sets it to true, once it has positioned a
    /// slab. CheckForPropSpawn needs it, so pasting requires at least one Move update after Begin.
    /// </summary>
    private bool _inValidPosition;
    private float _angle;

    public override string InternalState => _stateMachine.GetState().Name;

    /// <summary>
    /// Base for every state. It exposes the owner's shared fields and the modifier button states as
    /// properties, and gives default handlers that most states reuse or override.
    /// </summary>
    private class State : SimpleState<SlabBuilderBoardTool>
    {
        private Matrix4x4 _reuseMatrix;

        protected Slab Slab => _owner._slab;
        protected BuildPlane BuildPlane => BoardToolManager.BuildPlane;
        protected bool VerticalModDown => Modifiers.BtnVerticalMod.IsDown;
        protected bool RotationModDown => Modifiers.BtnRotationMod.IsDown;
        protected bool SnapModDown => Modifiers.BtnSnapObjectModifier.IsDown;
        protected bool SlideModDown => Modifiers.BtnSlideObjectModifier.IsDown;
        protected Bounds DrawBounds
        {
            get => _owner._drawBounds;
            set => _owner._drawBounds = value;
        }

        protected bool InValidPosition
        {
            get => _owner._inValidPosition;
            set => _owner._inValidPosition = value;
        }

        public enum States
        {
            Idle,
            Initialize,
            Move,
            Rotate,
            Vertical,
            Slide,
            Snap,
            ScreenshotState
        }

        protected State(string name, SlabBuilderBoardTool owner)
            : base(name, owner)
        {
        }

        public virtual void OnCameraClick(CameraController.CameraClickEvent click)
        {
        }

        /// <summary>
        /// Pastes only on a button 0 press while a slab exists, is committed and is in a valid
        /// position. It returns true when it pasted, so callers can skip their own click handling.
        /// A button 1 press, a release, or an uncommitted slab returns false.
        /// </summary>
        public bool CheckForPropSpawn(CameraController.CameraClickEvent click)
        {
            if (Slab == null)
                return false;

            if (click.interactionType == CameraController.ClickEventInteraction.DOWN && click.buttonID == 0 && Slab.IsCommitted && InValidPosition)
            {
                Slab.Paste();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only a press switches state. Vertical and Slide also need a slab, while Rotate does not
        /// check for one. RotateState and VerticalState override their own handler so that
        /// releasing the button returns to Move.
        /// </summary>
        public virtual void VerticalButton(bool value)
        {
            if (value && Slab != null)
            {
                _owner._stateMachine.SwitchState(States.Vertical);
            }
        }

        public virtual void RotationButton(bool value)
        {
            if (value)
            {
                _owner._stateMachine.SwitchState(States.Rotate);
            }
        }

        public virtual void SlideButton(bool value)
        {
            if (value && Slab != null)
            {
                _owner._stateMachine.SwitchState(States.Slide);
            }
        }

        /// <summary>
        /// By default these do nothing; Move and Slide override the 90-degree rotation.
        /// </summary>
        public virtual void Rotate90DegreesButton()
        {
        }
        
        public virtual void SnapButton(bool value)
        {
        }
        
        /// <summary>
        /// Picks Slide while the build plane is only previewed and Move otherwise.
        /// </summary>
        protected void SwitchToDefaultTool()
        {
            if(BuildPlane.IsPreview)
            {
                _owner._stateMachine.SwitchState(States.Slide);
                return;
            }
            _owner._stateMachine.SwitchState(States.Move);
        }
    }

    /// <summary>
    /// Overrides nothing, so the base handlers still react to the modifier buttons while idle.
    /// </summary>
    private class IdleState : State
    {
        public IdleState(SlabBuilderBoardTool owner)
            : base("Idle State", owner)
        {
        }
    }

    /// <summary>
    /// Lasts one update and then hands over to Move. CallUpdate skips state updates while there is
    /// no slab, so after Begin the tool stays here until a slab is spawned.
    /// </summary>
    private class InitializeState : State
    {
        public InitializeState(SlabBuilderBoardTool owner)
            : base("Initialize State", owner)
        {
        }

        public override void Update()
        {
            _owner._stateMachine.SwitchState(State.States.Move);
        }
    }

    private class MoveState : State
    {
        public MoveState(SlabBuilderBoardTool owner)
            : base("Move State", owner)
        {
        }

        public override void Begin()
        {
        }

        public override void Update()
        {
            // Pressing 8 switches to the screenshot state instead of positioning the slab this
            // frame.
            if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha8))
            {
                _owner._stateMachine.SwitchState(States.ScreenshotState);
                return;
            }

            // This runs before the panning check, so the hourglass icon keeps following and
            // spinning while the camera moves.
            _owner.HandleUncommittedIcon();

            if (CameraController.IsPanning || CameraController.IsRotating)
                return;

            if (UnityEngine.Input.GetKeyUp(KeyCode.Escape))
            {
                _owner.DestroyTool();
            }

            // Starts from the build-height position and replaces it with the raycast hit only
            // while the plane is not previewed, and either the plane is not in use or cameraHeight
            // is not below the hit distance. With the plane in use, cameraHeight 5 and a hit
            // distance of 8, the build-height position stays; with a hit distance of 3, the hit
            // point wins.
            float3 newBuildPosition = MouseManager.CalculateBuildHeightPosition(out var cameraHeight);

            if (_owner._slab != null)
            {
                if (CameraController.Raycast.GetRayPoint(out var hitInfo))
                {
                    _owner._buildIndicator.transform.localPosition = hitInfo.point;

                    float drawStuff = hitInfo.distance;

                    if (BoardToolManager.BuildPlane.IsPreview == false)
                    {
                        if (!BoardToolManager.BuildPlane.IsInUse || !(cameraHeight < drawStuff))
                        {
                            newBuildPosition = hitInfo.point;
                        }
                    }

                }

                Slab.Transform.position = newBuildPosition;

                // Any frame that moved the slab marks the position valid, which allows the next
                // click to paste.
                InValidPosition = true;
            }

        }

        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            // A click that pasted stops here; otherwise the base handler, which does nothing,
            // runs.
            if (Slab != null && CheckForPropSpawn(click))
                return;
            
            base.OnCameraClick(click);
        }

        public override void Rotate90DegreesButton()
        {
            if (Slab != null)
                Slab.Rotate90();
        }
    }

    private class SlideState : State
    {
        public SlideState(SlabBuilderBoardTool owner)
            : base("Slide State", owner)
        {
        }

        public override void Begin()
        {
            // Previews the build plane at the slab's current height, so sliding keeps it on that
            // level.
            BoardToolManager.BuildPlane.PreviewBuildPlane(true, Slab.transform.position.y);
        }

        public override void Update()
        {
            Indicators.DrawBounds(DrawBounds, Slab.Rotation);

            _owner.HandleUncommittedIcon();
            
            if (CameraController.IsPanning || CameraController.IsRotating)
                return;

            // Unlike Move, there is no raycast here: the slab follows the build-height position
            // directly, and its bounds are refreshed in the same frame.
            float3 newBuildPosition = MouseManager.CalculateBuildHeightPosition(out var cameraHeight);

            if (_owner._slab != null)
            {
                Slab.Transform.position = newBuildPosition;
                DrawBounds = Slab.CalculateSnappedBounds();
            }
        }

        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            if (Slab != null && CheckForPropSpawn(click))
                return;
            
            base.OnCameraClick(click);
        }

        public override void Rotate90DegreesButton()
        {
            if (Slab != null)
                Slab.Rotate90();
        }
    }

    private class RotateState : State
    {
        private float3 _previousPosition;
        private float3 _indicatorStartPosition;

        public RotateState(SlabBuilderBoardTool owner)
            : base("Rotate State", owner)
        {
        }

        /// <summary>
        /// _previousPosition is first set to the bottom centre of the bounds because
        /// GetCursorPlanePosition builds its plane through _previousPosition. The first cursor
        /// projection therefore lands on the slab's base height and becomes the drag anchor.
        /// </summary>
        public override void Begin()
        {
            MouseManager.ShowCursor(true);

            _indicatorStartPosition = _owner._buildIndicator.transform.position;
            _previousPosition = _owner._drawBounds.center;
            _previousPosition.y = _owner._drawBounds.min.y;
            _previousPosition = GetCursorPlanePosition();

            MouseManager.ShowCursor(true);
            _owner._arrowIndicator.SetActive(true);
        }

        /// <summary>
        /// _previousPosition is never updated here, so every frame compares the cursor against the
        /// anchor taken in Begin. The check is also made against the slab's axes as they are after
        /// any earlier rotation.
        /// </summary>
        public override void Update()
        {
            float3 buildPosition = GetCursorPlanePosition();
            _owner._buildIndicator.transform.position = buildPosition;

            Transform cTransform = Slab.transform;

            // Drags shorter than 0.2 units do nothing. For longer ones, the dot product with the
            // flattened forward (held in rightFlat) and with the flattened right (held in
            // forwardFlat) picks the turns. A forward dot of 0.5 or more gives none, below -0.5
            // gives two, and otherwise three for a negative right dot and one for the rest. For
            // example, a drag straight along the slab's right gives dots of 0 and 1, so one turn.
            if (Vector3.Distance(_previousPosition, buildPosition) > 0.2f)
            {
                Vector3 forward = cTransform.forward;
                Vector3 right = cTransform.right;

                Vector2 forwardFlat = new Vector2(right.x, right.z).normalized;
                Vector2 rightFlat = new Vector2(forward.x, forward.z).normalized;

                float3 moveDelta = buildPosition - _previousPosition;
                Vector2 hMove = new Vector2(moveDelta.x, moveDelta.z);
                hMove.Normalize();
                float currentRightBlend = Vector2.Dot(hMove, rightFlat);
                float currentForwardBlend = Vector2.Dot(hMove, forwardFlat);
                if (currentRightBlend < 0.5f)
                {
                    if (currentRightBlend < -0.5f)
                    {
                        RotateSlab(2);
                    }
                    else
                    {
                        RotateSlab(currentForwardBlend < 0 ? 3 : 1);
                    }
                }
            }

            var snappedBounds = Slab.CalculateSnappedBounds();
            
            // Points the arrow along the slab's forward and places it at the front face. For
            // example, with extents.z 1.5 it sits 1.5 units ahead of the slab's position.
            _owner._arrowIndicator.transform.forward = Slab.transform.forward;
            _owner._arrowIndicator.transform.position = cTransform.position + cTransform.forward * snappedBounds.extents.z;
        }

        private int MathMod(int a, int b)
        {
            return (Mathf.Abs(a * b) + a) % b;
        }

        private void RotateSlab(int times)
        {
            for (int i = 0; i < times; i++)
                Slab.Rotate90();
        }

        /// <summary>
        /// Intersects the camera ray with a horizontal plane through _previousPosition. If the ray
        /// is parallel to the plane or meets it behind the camera, it falls back to
        /// _previousPosition, which holds the indicator still.
        /// </summary>
        private float3 GetCursorPlanePosition()
        {
            Ray camRay = CameraController.GetCameraRay();
            Plane worldPlane = new Plane(Vector3.down, _previousPosition);
            if (worldPlane.Raycast(camRay, out float distance))
            {
                return camRay.GetPoint(distance);
            }

            return _previousPosition;
        }

        /// <summary>
        /// Only releasing the rotation modifier leaves; a press while already rotating is ignored.
        /// </summary>
        public override void RotationButton(bool value)
        {
            if (!value)
            {
                _owner._stateMachine.SwitchState(States.Move);
            }
        }

        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            CheckForPropSpawn(click);
        }

        /// <summary>
        /// Puts the indicator back where the drag started and warps the cursor to its screen
        /// projection. .xy drops the depth component of WorldToScreenPoint.
        /// </summary>
        public override void End()
        {
            _owner._buildIndicator.transform.position = _indicatorStartPosition;
            MouseManager.SetCursorPosition(((float3)CameraController.GetCamera().WorldToScreenPoint(_indicatorStartPosition)).xy);
            _owner._arrowIndicator.SetActive(false);
        }
    }

    private class VerticalState : State
    {
        private float3 _previousPosition;
        private float3 _currentPosition = float3.zero;

        public VerticalState(SlabBuilderBoardTool owner)
            : base("Vertical State", owner)
        {
        }

        /// <summary>
        /// The plane is previewed at the start height only when it is not already in use; otherwise
        /// Update moves the existing plane.
        /// </summary>
        public override void Begin()
        {
            _previousPosition = Slab.transform.position;
            if (BoardToolManager.BuildPlane.IsInUse == false)
                BoardToolManager.BuildPlane.PreviewBuildPlane(true, _previousPosition.y);
        }

        public override void Update()
        {
            // x and z stay fixed at the start position, and only y is taken from the
            // vertical-plane sample, so the slab moves straight up or down.
            float3 buildPosition = _previousPosition;
            _currentPosition = _owner.SampleOnVerticalPlane(_previousPosition, CameraController.GetCameraRay());
            buildPosition.y = _currentPosition.y;
            Slab.transform.position = buildPosition;

            // Keeps the build plane at the slab's new height, either as a preview or by moving the
            // plane that is in use.
            if (BoardToolManager.BuildPlane.IsPreview)
            {
                BoardToolManager.BuildPlane.PreviewBuildPlane(true, buildPosition.y);
            }
            else
            {
                BoardToolManager.BuildPlane.SetHeight(buildPosition.y);
            }
        }

        public override void VerticalButton(bool value)
        {
            if (!value)
            {
                _owner._stateMachine.SwitchState(States.Move);
            }
        }

        /// <summary>
        /// Moves the indicator and the cursor to the slab's final position, so the next Move update
        /// continues from there.
        /// </summary>
        public override void End()
        {
            _owner._buildIndicator.transform.position = Slab.transform.position;
            MouseManager.SetCursorPosition(((float3)CameraController.GetCamera().WorldToScreenPoint(Slab.transform.position)).xy);
        }

        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            CheckForPropSpawn(click);
        }
    }

    /// <summary>
    /// Registers every state before any Begin can run and hides the screenshot camera and UI until
    /// the screenshot state turns them on.
    /// </summary>
    private void Awake()
    {
        _instance = this;

        _stateMachine.AddState(State.States.Idle, new IdleState(this));
        _stateMachine.AddState(State.States.Initialize, new InitializeState(this));
        _stateMachine.AddState(State.States.Move, new MoveState(this));
        _stateMachine.AddState(State.States.Rotate, new RotateState(this));
        _stateMachine.AddState(State.States.Vertical, new VerticalState(this));
        _stateMachine.AddState(State.States.Slide, new SlideState(this));
        _stateMachine.AddState(State.States.ScreenshotState, new TakeScreenShotState(this));

        _slabCamera.enabled = false;
        _slabCamera.gameObject.SetActive(false);
        _slabCamUI.SetActive(false);
    }

    public override void Begin()
    {
        Debug.Log("SlabBuilderBoardTool.Begin");

        // The subscriptions here are mirrored in End and OnDisable; all three lists must change
        // together, or a handler stays attached.
        SetBuildMode(true);

        ShowCursor = false;

        _buildIndicator.gameObject.SetActive(true);
        _inValidPosition = false;

        SubscribeButton(Modifiers.BtnRotationMod, RotateObjectModifier);
        SubscribeButton(Modifiers.BtnVerticalMod, VerticalModButton);
        SubscribeButton(Modifiers.BtnSnapObjectModifier, SnapObjectModifier);
        SubscribeButton(Modifiers.BtnSlideObjectModifier, SlideObjectModifier);
        SubscribeActionEvent(ToolControls.BtnRotate90, RequestRotate90Degrees);

        // Initialize defers the switch to Move until the first update that has a slab.
        _stateMachine.SwitchState(State.States.Initialize);
        
        base.Begin();
    }

    public override void Back()
    {
        Debug.Log("SlabBuilderBoardTool.Back");

        ShowCursor = true;
        // The slab is destroyed before switching tools, so nothing is left on the board.
        DestroyTool();
        SwitchToOwnDefaultTool();
    }

    public override void End()
    {
        SubscribeButton(Modifiers.BtnRotationMod, RotateObjectModifier, unsubscribe: true);
        SubscribeButton(Modifiers.BtnVerticalMod, VerticalModButton, unsubscribe: true);
        SubscribeButton(Modifiers.BtnSnapObjectModifier, SnapObjectModifier, unsubscribe: true);
        SubscribeButton(Modifiers.BtnSlideObjectModifier, SlideObjectModifier, unsubscribe: true);
        SubscribeActionEvent(ToolControls.BtnRotate90, RequestRotate90Degrees, unsubscribe: true);

        // Hides the build plane preview at height 0 and hides the indicator, then destroys the
        // slab and turns off the screenshot camera in case the tool ends while in that state.
        BoardToolManager.BuildPlane.PreviewBuildPlane(false, 0);
        _buildIndicator.gameObject.SetActive(false);

        Debug.Log("SlabBuilderBoardTool.End");

        ShowCursor = true;
        DestroyTool();
        _slabCamUI.gameObject.SetActive(false);
        _slabCamera.enabled = false;
        _slabCamera.gameObject.SetActive(false);

        base.End();
    }

    /// <summary>
    /// Repeats End's unsubscriptions, so disabling the component also removes its button handlers.
    /// </summary>
    private void OnDisable()
    {
        SubscribeButton(Modifiers.BtnRotationMod, RotateObjectModifier, unsubscribe: true);
        SubscribeButton(Modifiers.BtnVerticalMod, VerticalModButton, unsubscribe: true);
        SubscribeButton(Modifiers.BtnSnapObjectModifier, SnapObjectModifier, unsubscribe: true);
        SubscribeButton(Modifiers.BtnSlideObjectModifier, SlideObjectModifier, unsubscribe: true);
        SubscribeActionEvent(ToolControls.BtnRotate90, RequestRotate90Degrees, unsubscribe: true);
    }

    /// <summary>
    /// Down becomes true and any other input state becomes false; the current state decides what a
    /// press or release means.
    /// </summary>
    private void VerticalModButton(InputAction.CallbackContext context, Button.ButtonInputState inputState)
    {
        _stateMachine.GetState().VerticalButton(inputState == Button.ButtonInputState.Down);
    }

    private void RotateObjectModifier(InputAction.CallbackContext context, Button.ButtonInputState inputState)
    {
        _stateMachine.GetState().RotationButton(inputState == Button.ButtonInputState.Down);
    }

    private void SnapObjectModifier(InputAction.CallbackContext context, Button.ButtonInputState inputState)
    {
        _stateMachine.GetState().SnapButton(inputState == Button.ButtonInputState.Down);
    }

    private void SlideObjectModifier(InputAction.CallbackContext context, Button.ButtonInputState inputState)
    {
        _stateMachine.GetState().SlideButton(inputState == Button.ButtonInputState.Down);
    }

    private void RequestRotate90Degrees(InputAction.CallbackContext context)
    {
        _stateMachine.GetState().Rotate90DegreesButton();
    }

    public override bool OnReleaseCreatureBoardAsset(CreatureBoardAsset creatureBoardAsset)
    {
        return false;
    }

    /// <summary>
    /// Returns to Idle first, then hands back the hover icon and disposes the slab. Calling it
    /// again with no slab only re-enters Idle and does nothing else.
    /// </summary>
    private void DestroyTool()
    {
        Debug.Log("SlabBuilderBoardTool.DestroyTool");

        _stateMachine?.SwitchState(State.States.Idle);
        MaybeReturnHoverIcon();

        if (_slab != null)
        {
            _slab.Dispose();
            _slab = null;
        }
    }

    /// <summary>
    /// Any slab already held is disposed before the new one replaces it.
    /// </summary>
    private void SpawnSlabImpl(Slab slab)
    {
        if (_slab != null)
        {
            _slab.Dispose();
            _slab = null;
        }

        _slab = slab;

        // Parks the slab far below the board until the first Move update puts it under the cursor.
        _slab.Transform.position = new Vector3(0, -10000, 0);

        // Putting every child on the built-in Ignore Raycast layer keeps the slab from blocking
        // the raycasts used to place it.
        foreach (var t in _slab.GetComponentsInChildren<Transform>())
        {
            t.gameObject.layer = 2; // Ignor raycast layer
        }
    }

    public static void SpawnSlab(Slab slab)
    {
        // The tool switch comes first, so Begin has set up buttons and the Initialize state before
        // the slab arrives.
        SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<SlabBuilderBoardTool>(BoardToolManager.Type.Normal);
        
        _instance.SpawnSlabImpl(slab);
    }

    public override void CallUpdate()
    {
        base.CallUpdate();

        if (_slab == null)
            return;

        // The state update runs first, so the bounds and outline below match the position it set
        // this frame.
        _stateMachine.Update();

        _drawBounds = _slab.CalculateSnappedBounds();

        Indicators.DrawBounds(_drawBounds, _slab.Rotation);
    }

    /// <summary>
    /// Shows a spinning hourglass at the bounds centre while the slab is uncommitted and returns
    /// the icon once it commits. The icon is rented once and reused every frame; it turns 360 *
    /// deltaTime degrees per frame, for example 6 degrees at 60 frames per second, one full turn a
    /// second.
    /// </summary>
    private void HandleUncommittedIcon()
    {
        if (_slab.IsCommitted)
        {
            MaybeReturnHoverIcon();
        }
        else
        {
            if (_hoverIcon == null)
            {
                _hoverIcon = UIWorldIcons.RentIcon();
                _hoverIcon.SetIcon(_drawBounds.center, Icons.GetIcon("hourglass"));
                _hoverIcon.SetSize(new Vector2(32, 32));
            }

            _hoverIcon.SetPosition(_drawBounds.center);
            _hoverIcon.transform.Rotate(Vector3.forward, 360 * Time.deltaTime);
            _hoverIcon.Show();
        }
    }

    /// <summary>
    /// Clearing the field after the return makes the next uncommitted frame rent a new icon instead
    /// of reusing the returned one.
    /// </summary>
    private void MaybeReturnHoverIcon()
    {
        if (_hoverIcon != null)
        {
            _hoverIcon.ForceReturnToFactory();
            _hoverIcon = null;
        }
    }

    public override void OnCameraClick(CameraController.CameraClickEvent click)
    {
        _stateMachine.GetState().OnCameraClick(click);
    }

    private class TakeScreenShotState : State
    {
        private enum Stage
        {
            Init,
            TakePicture,
            Reset,
            End
        }

        private Stage _currentStage;
        private Camera _cam;
        private Bounds bound;

        public TakeScreenShotState(SlabBuilderBoardTool owner)
            : base("Screenshot State", owner)
        {
        }

        /// <summary>
        /// The bounds are captured once, so the camera frames the slab as it was on entry.
        /// </summary>
        public override void Begin()
        {
            bound = _owner._slab.CalculateSnappedBounds();

            _currentStage = Stage.Init;

            _owner._slabCamera.enabled = true;
            _owner._slabCamera.gameObject.SetActive(true);
            _owner._slabCamUI.gameObject.SetActive(true);

            base.Begin();
        }

        public override void Update()
        {
            // Offsets the camera diagonally by the bounds' diagonal length. For example, bounds
            // from (0,0,0) to (2,2,1) have a diagonal of 3, so the camera sits at (1,1,0.5) +
            // (-3,3,-3) = (-2,4,-2.5) and looks back at the centre.
            _owner._slabCamera.transform.position = bound.center + new Vector3(-1, 1, -1) * Vector3.Distance(bound.min, bound.max);
            _owner._slabCamera.transform.LookAt(bound.center);
        }

        public override void End()
        {
            _owner._slabCamUI.gameObject.SetActive(false);
            _owner._slabCamera.enabled = false;
            _owner._slabCamera.gameObject.SetActive(false);
        }
    }
}
