/*
 * Selects a box of board tiles through a four-state machine. Idle waits for a left press and
 * records the start point. Horizontal sizes the footprint on a horizontal plane, and Vertical sets
 * the height against a plane facing the camera. Selected shows an editable volume whose handles
 * reshape the box. The states share the owner's _beginPos, _endPos, _verticalHeight and
 * _drawBounds, and drawing states redraw the box and board highlight each frame. Copy, cut, delete
 * and fog actions act on a selection made from _drawBounds at that moment, and delete and fog also
 * return to the default tool.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Interactions;

public class TilesSelectionBoardTool : BoardTool
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so the static copy and cut entry points reach the
    /// most recently awakened tool.
    /// </summary>
    private static TilesSelectionBoardTool _instance;

    [SerializeField] private TaleVolume _volume;
    private Bounds _drawBounds;
    /// <summary>
    /// The region last handed to the highlight, so BoardBuilder.UpdateHighlight receives both the
    /// old and the new region.
    /// </summary>
    private Bounds _prevDrawBounds;

    public static void CopySelection()
    {
        //Prevent copying if board tool is not opened.
        if (_instance == null)
            return;
        
        // Acts only while this tool is current and a selection is under way; in Idle, _drawBounds
        // still holds an earlier box.
        if (BoardToolManager.CurrentTool is TilesSelectionBoardTool && _instance._states.CurrentState != State.Idle)
        {
            _instance._states.GetState().OnCopy();
        }
    }

    public static void CutSelection()
    {
        //Prevent cutting if board tool is not opened.
        if (_instance == null)
            return;
        
        if (BoardToolManager.CurrentTool is TilesSelectionBoardTool && _instance._states.CurrentState != State.Idle)
        {
            _instance._states.GetState().OnCut();
        }
    }
    
    /// <summary>
    /// Lets a caller start a drag directly. It sets the start point, resets the height offset and
    /// enters Horizontal without the Idle click.
    /// </summary>
    public void SetDragStart(Vector3 pos)
    {
        _beginPos = pos;
        _verticalHeight = 0.02f;
        _states.SwitchState(State.Horizontal);
    }

    public override void Begin()
    {
        // The volume stays hidden until Selected shows it.
        _volume.gameObject.SetActive(false);
        
        base.Begin();

        // End and OnDisable make these same six calls with true.
        SubscribeActionEvent(ControllerManager.ToolControls.Copy, OnCopyCalled, false);
        SubscribeActionEvent(ControllerManager.ToolControls.Paste, OnPasteCalled, false);
        SubscribeActionEvent(ControllerManager.ToolControls.Cut, OnCutCalled, false);
        SubscribeActionEvent(ControllerManager.ToolControls.Delete, OnDeleteCalled, false);
        SubscribeActionEvent(ControllerManager.ToolControls.AddFog, OnAddFogCalled, false);
        SubscribeActionEvent(ControllerManager.ToolControls.RemoveFog, OnRemoveFogCalled, false);

        MouseManager.CursorIcon.SetIcon(MouseManager.CursorIcon.MouseTypeIcon.Selection, 2);
    }
    
    private void OnCopyCalled(InputAction.CallbackContext obj)
    {
        // Only tap interactions count, and Idle is excluded because it has no box to act on.
        if (obj.interaction is TapInteraction && _states.CurrentState != State.Idle)
        {
            Debug.Log("Copy keyboard input was successful");
            _states.GetState().OnCopy();
        }
    }
    
    private void OnPasteCalled(InputAction.CallbackContext obj)
    {
        if (obj.interaction is TapInteraction)
        {
            Debug.Log("Paste keyboard input was successful");
            _states.GetState().OnPaste();
        }
    }
    
    private void OnCutCalled(InputAction.CallbackContext obj)
    {
        if (obj.interaction is TapInteraction && _states.CurrentState != State.Idle)
        {
            Debug.Log("Cut keyboard input was successful");
            _states.GetState().OnCut();
        }
    }

    private void OnDeleteCalled(InputAction.CallbackContext obj)
    {
        if (obj.interaction is TapInteraction && _states.CurrentState != State.Idle)
        {
            _states.GetState().OnDelete();
        }
    }
    private void OnAddFogCalled(InputAction.CallbackContext obj)
    {
        if (obj.interaction is TapInteraction && _states.CurrentState != State.Idle)
        {
            _states.GetState().OnAddFog();
        }
    }
    
    private void OnRemoveFogCalled(InputAction.CallbackContext obj)
    {
        if (obj.interaction is TapInteraction && _states.CurrentState != State.Idle)
        {
            _states.GetState().OnRemoveFog();
        }
    }

    public override void End()
    {
        SubscribeActionEvent(ControllerManager.ToolControls.Copy, OnCopyCalled, true);
        SubscribeActionEvent(ControllerManager.ToolControls.Paste, OnPasteCalled, true);
        SubscribeActionEvent(ControllerManager.ToolControls.Cut, OnCutCalled, true);
        SubscribeActionEvent(ControllerManager.ToolControls.Delete, OnDeleteCalled, true);
        SubscribeActionEvent(ControllerManager.ToolControls.AddFog, OnAddFogCalled, true);
        SubscribeActionEvent(ControllerManager.ToolControls.RemoveFog, OnRemoveFogCalled, true);
        
        // Moves the highlight from the last region to a zero-size box far below the board, which
        // clears it before the state is reset.
        BoardBuilder.UpdateHighlight(_prevDrawBounds, new Bounds(new Vector3(0f, -500000f, 0f), Vector3.zero));
        _states.SwitchState(State.Idle);

        MouseManager.CursorIcon.ClearIconAtPriority(2);
        
        base.End();
    }

    /// <summary>
    /// Repeats End's unsubscriptions, so the handlers are released when the component is disabled,
    /// also if End did not run.
    /// </summary>
    private void OnDisable()
    {
        SubscribeActionEvent(ControllerManager.ToolControls.Copy, OnCopyCalled, true);
        SubscribeActionEvent(ControllerManager.ToolControls.Paste, OnPasteCalled, true);
        SubscribeActionEvent(ControllerManager.ToolControls.Cut, OnCutCalled, true);
        SubscribeActionEvent(ControllerManager.ToolControls.Delete, OnDeleteCalled, true);
        SubscribeActionEvent(ControllerManager.ToolControls.AddFog, OnAddFogCalled, true);
        SubscribeActionEvent(ControllerManager.ToolControls.RemoveFog, OnRemoveFogCalled, true);
    }

    public override void OnCameraClick(CameraController.CameraClickEvent click)
    {
        base.OnCameraClick(click);
        // The base handles the click first, then the active state decides any transition.
        _states.GetState().OnCameraClick(click);
    }

    public override void Back()
    {
        base.Back();
        SwitchToOwnDefaultTool();
    }

    /// <summary>
    /// True only in Selected, while the volume handles are on screen.
    /// </summary>
    public override bool CheckForInGameGUI()
    {
        if (_states.CurrentState == State.Selected)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Filled in Awake with one instance of each state, each holding this tool as owner.
    /// </summary>
    private SimpleStateMachine<BaseState, State> _states = new SimpleStateMachine<BaseState, State>();

    /// <summary>
    /// Largest distance per axis from _beginPos that _endPos may reach. For example, a start x of
    /// 10 with 16 limits the end x to -6..26.
    /// </summary>
    [SerializeField] private int _clampSizeX = 16;
    [SerializeField] private int _clampSizeY = 16;
    [SerializeField] private int _clampSizeZ = 16;
    private Vector3 _beginPos = Vector3.zero;
    private Vector3 _endPos = Vector3.zero;
    /// <summary>
    /// Horizontal adds this to _beginPos.y for its plane. Vertical overwrites it with the absolute
    /// height it hits, and Idle and SetDragStart reset it to 0.02.
    /// </summary>
    private float _verticalHeight = 0.02f;

    protected void Awake()
    {
        _instance = this;

        _states.AddState(State.Idle, new IdleState(this));
        _states.AddState(State.Horizontal, new HorizontalState(this));
        _states.AddState(State.Vertical, new VerticalState(this));
        _states.AddState(State.Selected, new SelectedState(this));
    }

    private void OnDestroy()
    {
        _instance = null;
    }

    public override void CallUpdate()
    {
        base.CallUpdate();
        _states.Update();
    }

    private abstract class BaseState : SimpleState<TilesSelectionBoardTool>
    {
        public BaseState(string name, TilesSelectionBoardTool owner) : base(name, owner)
        {
        }

        public virtual void OnCameraClick(CameraController.CameraClickEvent click)
        {
        }

        protected virtual bool ShouldDrawBounds()
        {
            return true;
        }

        /// <summary>
        /// Horizontal and Vertical recompute _drawBounds first and call this last, so the indicator
        /// and highlight show the current frame's box.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (ShouldDrawBounds())
            {
                Indicators.DrawBounds(_owner._drawBounds, quaternion.identity);
                UpdateHighlight();
            }
        }

        /// <summary>
        /// Remembering the region lets the next call clear the old highlight while setting the new
        /// one.
        /// </summary>
        protected void UpdateHighlight()
        {
            BoardBuilder.UpdateHighlight(_owner._prevDrawBounds, _owner._drawBounds);
            _owner._prevDrawBounds = _owner._drawBounds;
        }

        public virtual void OnCopy()
        {
            BoardBuilder.CopyAssetsInSelection(BoardBuilder.MakeSelectionAtPointInTime(_owner._drawBounds));
        }

        public virtual void OnPaste()
        {
        }

        public virtual void OnCut()
        {
            BoardBuilder.CutAssetsInSelection(BoardBuilder.MakeSelectionAtPointInTime(_owner._drawBounds));
        }

        public virtual void OnDelete()
        {
            // The selection is taken before leaving the tool, whose End clears the highlight and
            // resets to Idle, and is applied afterwards; the fog actions keep the same order.
            var args = BoardBuilder.MakeSelectionAtPointInTime(_owner._drawBounds);
            _owner.SwitchToOwnDefaultTool();
            BoardBuilder.DeleteAssetsInSelection(args);
        }
        
        public void OnAddFog()
        {
            var args = BoardBuilder.MakeSelectionAtPointInTime(_owner._drawBounds);
            _owner.SwitchToOwnDefaultTool();
            // Fog uses the bounds of the selection snapshot, not _drawBounds directly.
            BoardSessionManager.Board.AddFog(args.Selection.Bounds);
        }
        public void OnRemoveFog()
        {
            var args = BoardBuilder.MakeSelectionAtPointInTime(_owner._drawBounds);
            _owner.SwitchToOwnDefaultTool();
            BoardSessionManager.Board.RemoveFog(args.Selection.Bounds);
        }
    }

    private class IdleState : BaseState
    {
        public IdleState(TilesSelectionBoardTool owner) : base("Idle State", owner)
        {
        }

        public override void Begin()
        {
            base.Begin();
            _owner._verticalHeight = 0.02f;
        }

        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            // Only a left-button press starts a box.
            if (click.interactionType == CameraController.ClickEventInteraction.DOWN && click.buttonID == 0)
            {
                if (CameraController.Raycast.GetRayPoint(out var hit))
                {
                    // The start is lifted 0.05 above the hit point. When the ray hits nothing, it
                    // is lifted above the mouse's build-height position instead.
                    _owner._beginPos = (Vector3) (hit.point + new float3(0f, 0.05f, 0f));
                }
                else
                {
                    _owner._beginPos = (Vector3) (MouseManager.CalculateBuildHeightPosition() +
                                                  new float3(0f, 0.05f, 0f));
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
        public HorizontalState(TilesSelectionBoardTool owner) : base("Horizontal State", owner)
        {
        }

        private float _timer;

        public override void Begin()
        {
            base.Begin();
            _timer = 0.0f;
        }

        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            // The 0.2 second minimum stops a quick press and release from confirming at once; the
            // footprint is then confirmed by a later release.
            if (click.interactionType == CameraController.ClickEventInteraction.UP && click.buttonID == 0 &&
                _timer > 0.2f)
            {
                _owner._states.SwitchState(State.Vertical);
            }

            base.OnCameraClick(click);
        }

        public override void Update()
        {
            _timer += Time.deltaTime;

            Ray ray = CameraController.GetCameraRay();
            // A downward normal with distance d gives the plane y = d, here 0.02 above the start
            // point by default.
            Plane plane = new Plane(Vector3.down, _owner._beginPos.y + _owner._verticalHeight);

            Vector3 beginPos = _owner._beginPos;
            // If the ray misses the plane, the end falls back to the start, which gives a
            // zero-size box.
            if (plane.Raycast(ray, out var t))
            {
                beginPos = ray.GetPoint(t);
            }

            _owner._endPos = beginPos;
            
            // Only x and z are clamped; y keeps the plane height. For example, a start at (0, 1,
            // 0) with a hit at (30, 1.02, -5) gives an end of (16, 1.02, -5).
            _owner._endPos.x = Mathf.Clamp(_owner._endPos.x,_owner._beginPos.x- _owner._clampSizeX,_owner._beginPos.x+ _owner._clampSizeX);
            _owner._endPos.z = Mathf.Clamp(_owner._endPos.z,_owner._beginPos.z- _owner. _clampSizeZ,_owner._beginPos.z+ _owner._clampSizeZ);
            
            // Growing a zero-size box from the start to the end gives correct min and max
            // whichever way the mouse moved.
            _owner._drawBounds = new Bounds(_owner._beginPos, Vector3.zero);
            _owner._drawBounds.Encapsulate(_owner._endPos);
            
            base.Update();
        }
        
        /// <summary>
        /// Copy, paste, delete and cut do nothing here. The fog actions are non-virtual and keep
        /// the base behaviour.
        /// </summary>
        public override void OnCopy()
        {
        }

        public override void OnPaste()
        {
        }

        public override void OnDelete()
        {
        }
        
        public override void OnCut()
        {
        }
    }

    private class VerticalState : BaseState
    {
        public VerticalState(TilesSelectionBoardTool owner) : base("Vertical State", owner)
        {
        }

        private Plane _verticalPlane;
        
        public override void Begin()
        {
            // Built once on entry through the footprint's end, facing along the camera's forward
            // direction, so vertical mouse motion maps to height.
            _verticalPlane = new Plane(CameraController.Forward, _owner._endPos);
            base.Begin();
        }

        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            // A left tap fixes the height and moves on to Selected.
            if (click.interactionType == CameraController.ClickEventInteraction.TAP && click.buttonID == 0)
            {
                _owner._states.SwitchState(State.Selected);
            }

            base.OnCameraClick(click);
        }

        public override void Update()
        {
            Ray ray = CameraController.GetCameraRay();

            Vector3 beginPos = _owner._beginPos;
            if (_verticalPlane.Raycast(ray, out var t))
            {
                beginPos = ray.GetPoint(t);
            }

            // Stored as an absolute y, then clamped. For example, a start y of 1 with 16 limits
            // the end y to -15..17.
            _owner._verticalHeight = beginPos.y;

            _owner._endPos.y = _owner._verticalHeight;
            _owner._endPos.y = Mathf.Clamp(_owner._endPos.y,_owner._beginPos.y- _owner._clampSizeY,_owner._beginPos.y+ _owner._clampSizeY);
            
            _owner._drawBounds = new Bounds(_owner  ._beginPos, Vector3.zero);
            _owner._drawBounds.Encapsulate(_owner._endPos);
            base.Update();
        }
    }

    private class SelectedState : BaseState
    {
        public SelectedState(TilesSelectionBoardTool owner) : base("Selected State", owner)
        {
        }

        /// <summary>
        /// Refreshed whenever a handle edit is committed, and cleared in End.
        /// </summary>
        private DataModel.LinkedSelection? _selection;

        public override void Begin()
        {
            base.Begin();
            // Snapshots the box and sizes the volume to it before the handle callbacks are
            // attached.
            _selection = BoardBuilder.MakeSelectionAtPointInTime(_owner._drawBounds);
            _owner._volume.Setup(_owner._drawBounds, true);
            _owner._volume.gameObject.SetActive(true);
            _owner._volume.OnValueChangedCallback = UpdateValue;
            _owner._volume.OnValueChangedEndCallback = CommitValue;
            
            
        }

        /// <summary>
        /// While a handle is dragged, only the box and highlight change; CommitValue retakes the
        /// selection once the drag ends.
        /// </summary>
        private void UpdateValue(Bounds bound)
        {
            _owner._drawBounds = bound;
            UpdateHighlight();
        }

        private void CommitValue(Bounds bound)
        {
            _owner._drawBounds = bound;
            _selection = BoardBuilder.MakeSelectionAtPointInTime(_owner._drawBounds);
        }

        public override void OnCameraClick(CameraController.CameraClickEvent click)
        {
            // A right tap drops the box and returns to Idle.
            if (click.interactionType == CameraController.ClickEventInteraction.TAP && click.buttonID == 1)
            {
                _owner._states.SwitchState(State.Idle);
            }

            base.OnCameraClick(click);
        }

        public override void End()
        {
            _selection = null;
            // Detaching the callbacks keeps the hidden volume from changing _drawBounds after this
            // state ends.
            _owner._volume.OnValueChangedCallback = null;
            _owner._volume.OnValueChangedEndCallback = null;
            _owner._volume.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Per-frame drawing is off here; the highlight changes only through UpdateValue.
        /// </summary>
        protected override bool ShouldDrawBounds()
        {
            return false;
        }
    }

    private enum State
    {
        Idle,
        Horizontal,
        Vertical,
        Selected
    }
}
