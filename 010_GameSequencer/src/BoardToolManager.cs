/*
 * Singleton that owns the active board tools in three slots, normal, camera and expander, and
 * drives them each frame with focus changes, updates and cursor visibility. Input events
 * subscribed in Start and OnEnable are mostly routed to the normal tool, whose answers such as
 * ShouldRightClickGoBack or ShouldToggleExitMenu decide the outcome. SwitchToTool finds tools
 * among this object's child components by type and replaces a slot only after the old tool agrees
 * through TrySwitch, ending it before the new one begins. A nested interactor hit-tests the
 * in-game GUI layer in LateUpdate while the normal tool asks for it.
 */
using System;
using Bounce;
using Bounce.Unmanaged;
using Newtonsoft.Json.Linq;
using TaleSpire;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Profiling;
using UnityEngine.InputSystem;
using Bounce.TaleSpire.AssetManagement;
using Lansarex.TaleSpire.Runtime;
using WebSocketSharp;
using Unity.Mathematics;
using Unity.Physics;

using Bounce.ManagedCollections;

[SingletonResource("_BoardToolManager")]
public class BoardToolManager : SingletonBehaviour<BoardToolManager>
{
    /// <summary>
    /// Chooses which slot SwitchToTool replaces; only Normal raises the switch event, shows the
    /// help bar and changes UI mouse input.
    /// </summary>
    public enum Type
    {
        Normal, Camera, Expander
    }

    [SerializeField] private BoardTool _currentBoardTool;
    /// <summary>
    /// Not serialized, so it stays null until a Camera switch, and Start has nothing to begin for
    /// it.
    /// </summary>
    private BoardTool _cameraBoardTool;

    [SerializeField] private BoardTool _expanderBoardTool;

    [SerializeField] private BuildPlane _buildPlane;

    [SerializeField] private SerializableCollisionQueryFilter _moveToMask;

    #region Public Properties
    public MovableHandle MovableHandle { get; private set; }

    public static event System.Action<BoardTool> OnSwitchTool;
    public static BoardTool CurrentTool
    {
        get {
            // Returns null before the singleton exists, so callers need no instance check.
            if (SingletonBehaviour<BoardToolManager>.HasInstance)
            {
                return SingletonBehaviour<BoardToolManager>.Instance._currentBoardTool;
            }
            return null;
        } 
    }

    public static BuildPlane BuildPlane
    {
        get
        {
            if (SingletonBehaviour<BoardToolManager>.HasInstance)
            {
                return SingletonBehaviour<BoardToolManager>.Instance._buildPlane;
            }
            return null;
        }
    }

    public static bool IsUIExpanded
    {
        // True only while the expander slot holds an ExpandedUIBoardTool.
        get { return SingletonBehaviour<BoardToolManager>.HasInstance && SingletonBehaviour<BoardToolManager>.Instance._expanderBoardTool is ExpandedUIBoardTool; }
    }
    #endregion

    #region In-game GUI Interactor
    /// <summary>
    /// Tracks which in-game GUI body is under the cursor and feeds it hover, press, release, drag
    /// and click calls; one is created in Start and driven from LateUpdate.
    /// </summary>
    public class InGameGUIInteractor
    {
        private static CollisionFilter _iggFilter;
        
        public const int _INGAMEGUI_LAYER = 16;

        private InGameGUI _currentGUI;

        public static CollisionFilter InGameGuiQueryFilter
        {
            get
            {
                // A zero CollidesWith mask marks the default struct, so the filter is built from
                // the layer name on first use and cached after that.
                if (_iggFilter.CollidesWith == 0)
                {
                    _iggFilter = BouncePhysicsLayers.GetQueryFilterByLayerNames(new[] { "In-game Gui" });
                }
                return _iggFilter;
            }
        }

        private bool _enabled = true;

        public InGameGUIInteractor()
        {
            // Taps reach the current GUI as clicks straight from MouseManager, apart from
            // CheckForInGameGUI, but only while enabled and a target exists.
            MouseManager.LeftButton.OnTap += LeftButton_OnTap;
            MouseManager.RightButton.OnTap += RightButton_OnTap;
        }

        private void LeftButton_OnTap(InputAction.CallbackContext obj)
        {
            if (_enabled && _currentGUI != null)
            {
                _currentGUI.Click((int)MouseManager.MouseButtonValue.Left);
            }
        }

        private void RightButton_OnTap(InputAction.CallbackContext obj)
        {
            if (_enabled && _currentGUI != null)
            {
                _currentGUI.Click((int)MouseManager.MouseButtonValue.Right);
            }
        }

        public void Enable(bool value)
        {
            // Disabling ends the hover with the left button id, the only button LateUpdate checks,
            // and forgets the target, so a later enable starts over with a fresh HoverEnter.
            if (!value)
            {
                if(_currentGUI != null) 
                    _currentGUI.HoverExit((int)MouseManager.MouseButtonValue.Left);
                _currentGUI = null;
            }

            _enabled = value;
        }

        public void CheckForInGameGUI(MouseManager.MouseButton button, int buttonID)
        {
            // Targets change only while the button is up, so a press that starts on one GUI keeps
            // sending Drag to it after the cursor leaves. On the frame of a release over another
            // GUI, the old one gets Cancel and HoverExit, and the new one HoverEnter and then
            // CursorUp below.
            if (!_enabled)
            {
                return;
            }

            BouncePhysics.HitInfo hit;
            // The nearest body of the in-game GUI layer, as the GM's right click finds a block: GetRayPoint takes only
            // the board's pickables it sees drawn (tiles, props, creatures), which a GUI body is not.
            if (CameraController.Raycast.FindFirstPhysicalObject(InGameGuiQueryFilter, out hit))
            {
                BouncePhysicsBody go;
                if (hit.TryGetTargetAsGameObject(out go))
                {
                    // The component is looked up on the body's POI object; a hit on a body without
                    // InGameGUI leaves the current target as it was.
                    InGameGUI ignGUI = go.POI.GetComponent<InGameGUI>();

                    if (ignGUI != null && _currentGUI != ignGUI && button.IsDown() == false)
                    {
                        if (_currentGUI != null)
                        {
                            if (button.WasReleased())
                            {
                                _currentGUI.Cancel(buttonID);
                            }
                            _currentGUI.HoverExit(buttonID);
                        }
                        
                        _currentGUI = ignGUI;
                        _currentGUI.HoverEnter(buttonID);
                    }
                }
            }
            else if (_currentGUI != null && button.IsDown() == false)
            {
                // Nothing is hit and the button is up: a release on this frame cancels the press
                // before the hover ends.
                if (button.WasReleased())
                {
                    _currentGUI.Cancel(buttonID);
                }
                _currentGUI.HoverExit(buttonID);

                _currentGUI = null;
            }

            // Press, release and hold are tested separately rather than as exclusive cases, so one
            // frame may send more than one of these calls.
            if (_currentGUI == null)
                return;

            if (button.WasPressed())
            {
                _currentGUI.CursorDown(buttonID);
            }

            if (button.WasReleased())
            {
                _currentGUI.CursorUp(buttonID);
            }

            if (button.IsDown())
            {
                _currentGUI.Drag(buttonID);
            }
        }
    }

    /// <summary>
    /// Created in Start; LateUpdate uses it every frame.
    /// </summary>
    private InGameGUIInteractor _ingameGUI;

    #endregion

    #region Public Methods

    public void DrawShapes()
    {
        if (_currentBoardTool != null)
        {
            _currentBoardTool.DrawShapes();
        }
    }
    #endregion

    #region Private Methods
    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnInstanceDestroy()
    {
        // Pairs with the Photon subscription made in Start; the subscriptions from OnEnable are
        // undone in OnDisable.
        PhotonConnectionManager.OnStateChange -= PhotonConnectionManager_OnStateChange;
    }

    public void Start()
    {
        // Each handler is removed before it is added, so it is attached at most once.
        CameraController.Instance.OnCameraClick -= Instance_OnCameraClick;
        CameraController.Instance.OnCameraClick += Instance_OnCameraClick;

        PlayMode.OnStateChange -= Instance_OnGameStateChange;
        PlayMode.OnStateChange += Instance_OnGameStateChange;

        PhotonConnectionManager.OnStateChange -= PhotonConnectionManager_OnStateChange;
        PhotonConnectionManager.OnStateChange += PhotonConnectionManager_OnStateChange;

        MouseManager.RightButton.OnTap += RightButton_OnTap;
        _ingameGUI = new InGameGUIInteractor();

        // Tools assigned in the inspector are begun here; the camera slot starts empty.
        if (_currentBoardTool != null)
        {
            _currentBoardTool.CallBegin();
        }

        if (_expanderBoardTool != null)
        {
            _expanderBoardTool.CallBegin();
        }
    }

    void EnablePhotoMode(InputAction.CallbackContext context, ControllerManager.Button.ButtonInputState state)
    {
        // The toggle acts on release: photo mode exits to the default tool, and any other tool
        // switches to photo mode.
        if (state == ControllerManager.Button.ButtonInputState.Up)
        {
            if (_currentBoardTool is PhotoModeBoardTool)
            {
                SwitchToTool<DefaultBoardTool>();
            }
            else
            {
                SwitchToTool<PhotoModeBoardTool>();
            }    
        }
    }

    public void OnEnable()
    {
        ControllerManager.OnEscapePress -= ControllerManager_OnEscapePress;
        ControllerManager.OnEscapePress += ControllerManager_OnEscapePress;
        ControllerManager.BtnEnablePhotoMode.OnButtonEvent -= EnablePhotoMode;
        ControllerManager.BtnEnablePhotoMode.OnButtonEvent += EnablePhotoMode;

        ControllerManager.Modifiers.BtnGMOverviewModifier.OnButtonEvent -= BtnGMOverView;
        ControllerManager.Modifiers.BtnGMOverviewModifier.OnButtonEvent += BtnGMOverView;

        ControllerManager.General.ActEvOpenChatInput.OnPerformed -= OnOpenChatInputPerformed;
        ControllerManager.General.ActEvOpenChatInput.OnPerformed += OnOpenChatInputPerformed;

        BoardBuilder.OnBuildModeToggle -= OnBuildingModeToggle;
        BoardBuilder.OnBuildModeToggle += OnBuildingModeToggle;
        
        ControllerManager.ToolControls.ActEvSampleGrid.OnPerformed -= OnSampleGridHeight;
        ControllerManager.ToolControls.ActEvSampleGrid.OnPerformed += OnSampleGridHeight;
    }

    private void OnSampleGridHeight(InputAction.CallbackContext obj)
    {
        // Skipped while the pointer is over UI; otherwise the height of the first hit under
        // _moveToMask becomes the build plane height, and a miss leaves it unchanged.
        if (MouseManager.IsHoveringOverUI) return;
        
        if (CameraController.Raycast.GetRayPoint(out var hit, _moveToMask))
        {
            BuildPlane.SetHeight(hit.point.y);
        }
    }

    private void OnBuildingModeToggle(bool obj)
    {
        // this sometimes gets stuck as always in the availability shader, so we make sure to reset it on build toggle
        Creature.AvailabilityShader.SetAvailabilityShader(!obj);

    }

    private void OnOpenChatInputPerformed(InputAction.CallbackContext obj)
    {
        // Opens chat only from a tool that allows it and is not already chat input, and only when
        // MouseManager reports more than 0.3 s since an input field was active.
        if (!(_currentBoardTool is ChatInputBoardTool) && _currentBoardTool.AllowOpenChatUI)
        {
            if (MouseManager.TimeSinceInputFieldActive() > 0.3f)
            {
                SwitchToTool<ChatInputBoardTool>();
            }
        }
    }

    void BtnGMOverView(InputAction.CallbackContext context, ControllerManager.Button.ButtonInputState upDown)
    {

        // The text layers follow the modifier directly, on while down and off on release, whatever
        // the client's mode; the GM overlay opens on press only in GM mode and closes on release
        // if it is enabled.
        bool enableTextLayer = (upDown == ControllerManager.Button.ButtonInputState.Down);
        ToolIndicatorUI.TextLayerEnabled = enableTextLayer;
        CreaturePresenter.TextLayerEnabled = enableTextLayer;
        
        if (upDown == ControllerManager.Button.ButtonInputState.Down && LocalClient.IsInGmMode)
        {
            SingletonBehaviour<GmOverlayManager>.Instance.ToggleOpen();
        }
        else if (upDown == ControllerManager.Button.ButtonInputState.Up && GmOverlayManager.IsEnabled)
        {
            SingletonBehaviour<GmOverlayManager>.Instance.ToggleClose();
        }
    }

    private void ControllerManager_OnEscapePress()
    {
        // Needs key input enabled and a normal tool. Tools that ask for it toggle the main menu;
        // otherwise Back runs unless the camera is panning.
        if (ControllerManager.KeyInputEnabled() && _currentBoardTool != null)
        {
            if (_currentBoardTool.ShouldToggleExitMenu())
            {
                GUIManager.ToggleMainMenu();
            }
            else if (!CameraController.IsPanning && _currentBoardTool != null)
            {
                _currentBoardTool.Back();
            }
        }
    }

    public void OnDisable()
    {
        ControllerManager.OnEscapePress -= ControllerManager_OnEscapePress;
        ControllerManager.BtnEnablePhotoMode.OnButtonEvent -= EnablePhotoMode;
        ControllerManager.Modifiers.BtnGMOverviewModifier.OnButtonEvent -= BtnGMOverView;
        
        ControllerManager.General.ActEvOpenChatInput.OnPerformed -= OnOpenChatInputPerformed;

        BoardBuilder.OnBuildModeToggle -= OnBuildingModeToggle;
        ControllerManager.ToolControls.ActEvSampleGrid.OnPerformed -= OnSampleGridHeight;
    }

    private void RightButton_OnTap(InputAction.CallbackContext obj)
    {
        // A right tap goes back by default, since ShouldRightClickGoBack returns true unless a
        // tool overrides it.
        if (_currentBoardTool != null && _currentBoardTool.ShouldRightClickGoBack())
        {
            _currentBoardTool.Back();
        }
    }

    private void PhotonConnectionManager_OnStateChange(PhotonConnectionManager.State newState)
    {
        // Each time the connection reaches the in-room state, a new handle is spawned and replaces
        // the property's value.
        if (newState.Is<PhotonConnectionManager.InRoom>())
        {
            MovableHandle = MovableHandle.Spawn();
        }
    }

    public static void EnableTools(bool active)
    {
        // Does nothing without an instance. False switches to DisableBoardTool and true to
        // DefaultBoardTool, even away from some other tool; the equality checks skip the switch,
        // and with it OnSwitchToSelf, when the target is already current.
        if (SingletonBehaviour<BoardToolManager>.HasInstance == false)
            return;

        if (active == false)
        {
            if (SingletonBehaviour<BoardToolManager>.Instance._currentBoardTool != SingletonBehaviour<BoardToolManager>.Instance.GetTool<DisableBoardTool>())
            {
                SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<DisableBoardTool>();
            }
        }
        else
        {
            if (SingletonBehaviour<BoardToolManager>.Instance._currentBoardTool != SingletonBehaviour<BoardToolManager>.Instance.GetTool<DefaultBoardTool>())
            {
                SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<DefaultBoardTool>();
            }
        }
    }

    public static bool ShowCursorInCurrentTool {
        get { 
            // Defaults to showing the cursor when there is no manager or no normal tool.
            return !SingletonBehaviour<BoardToolManager>.HasInstance || SingletonBehaviour<BoardToolManager>.Instance._currentBoardTool == null || SingletonBehaviour<BoardToolManager>.Instance._currentBoardTool.ShowCursor; 
        } 
    }
    /// <summary>
    /// Edge flag, so OnLoseFocus and OnGainFocus fire once per change in UI hover rather than every
    /// frame.
    /// </summary>
    private bool _hasFocus = true;

    private void Instance_OnGameStateChange(PlayMode.State state)
    {
        // Entering a cutscene forces clients not in GM mode back to the default tool.
        if (state.Is<PlayMode.Cutscene>() && !LocalClient.IsInGmMode)
        {
            SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<DefaultBoardTool>();
        }
    }

    private void Instance_OnCameraClick(CameraController.CameraClickEvent obj)
    {
        if (_currentBoardTool != null)
        {
            // Clicks over UI are dropped unless the tool opts in through ReceiveEventsOnUIHover;
            // camera and expander tools never receive clicks from here.
            if (obj.isHoveringOverUI == false || _currentBoardTool.ReceiveEventsOnUIHover())
            {
                _currentBoardTool.CallCameraClick(obj);
            }
        }
    }

    private void Update()
    {
        // Focus calls reach the normal and camera tools but not the expander.
        if (MouseManager.IsHoveringOverUI && _hasFocus)
        {
            _hasFocus = false;
            if (_currentBoardTool != null)
            {
                _currentBoardTool.OnLoseFocus();
            }
            if (_cameraBoardTool != null)
            {
                _cameraBoardTool.OnLoseFocus();
            }
        }
        if (!MouseManager.IsHoveringOverUI && _hasFocus == false)
        {
            _hasFocus = true;
            if (_currentBoardTool != null)
            {
                _currentBoardTool.OnGainFocus();
            }
            if (_cameraBoardTool != null)
            {
                _cameraBoardTool.OnGainFocus();
            }
        }

        // Order each frame: focus change first, then updates for the normal, camera and expander
        // tools, then cursor visibility.
        if (_currentBoardTool != null)
        {
            _currentBoardTool.CallUpdate();
        }
        if (_cameraBoardTool != null)
        {
            _cameraBoardTool.CallUpdate();
        }
        if (_expanderBoardTool != null)
        {
            _expanderBoardTool.CallUpdate();
        }

        HandleCursorVisibility();
    }

    private void LateUpdate()
    {
        if (_currentBoardTool != null)
        {
            _currentBoardTool.CallLateUpdate();
        }

        // The tool's late update runs first, so it can change what CheckForInGameGUI returns this
        // frame. Only the left button drives in-game GUI hover and press, and a false answer
        // disables the interactor and ends any hover.
        if(_currentBoardTool != null && _currentBoardTool.CheckForInGameGUI())
        {
            _ingameGUI.Enable(true);
            _ingameGUI.CheckForInGameGUI(MouseManager.LeftButton, (int)MouseManager.MouseButtonValue.Left);
        }
        else
        {
            _ingameGUI.Enable(false);
        }
    }
    #endregion

    #region Public Methods

    public static void ReleaseCreatureBoardAsset(CreatureBoardAsset creatureBoardAsset)
    {
        // A tool returning true from OnReleaseCreatureBoardAsset is sent Back.
        BoardTool currentBoardTool = SingletonBehaviour<BoardToolManager>.Instance._currentBoardTool;
        if (currentBoardTool != null && currentBoardTool.OnReleaseCreatureBoardAsset(creatureBoardAsset))
        {
            currentBoardTool.Back();
        }
    }


    public void HandleCursorVisibility()
    {
        // While the camera rotates, the cursor visibility is left as it is.
        if(CameraController.IsRotating)
            return;

        MouseManager.ShowCursor(ShowCursorInCurrentTool);
    }

    [Header("Debug")]
    [SerializeField]
    private bool debugGUI = false;
    private void OnGUI()
    {
        // Editor-only debug labels, shown when debugGUI is set.
        if (debugGUI && Application.isEditor)
        {
            GUILayout.Space(80);
            GUILayout.Label(_currentBoardTool.ToString());
            GUILayout.Space(40);
            GUILayout.Label(ControllerManager.CameraMove.ToString());
            GUILayout.Label("Internal State " + _currentBoardTool.InternalState);
            if (!MouseManager.IsHoveringOverUI)
            {
                GUILayout.Label("Can take input");
            }
        }
    }

    public void SwitchToTool<T>(Type type = Type.Normal) where T : BoardTool
    {
        // Trace: switching the normal slot from tool A to B finds B among the children and asks
        // A.TrySwitch<B>(). If A allows it, A ends, UI mouse input is re-enabled, the cursor is
        // unconfined and B begins. Then UI mouse input is disabled if B asks, OnSwitchTool is
        // raised and B's help bar is shown. A refusal leaves A in place with no notice.
        BoardTool currentTool = _currentBoardTool;
        switch (type)
        {
            case Type.Camera:
                currentTool = _cameraBoardTool;
                break;
            case Type.Expander:
                currentTool = _expanderBoardTool;
                break;
        }

        // The search also covers this object and, by Unity's default, skips inactive children; a
        // missing tool logs a warning and nothing changes.
        T newTool = gameObject.GetComponentInChildren<T>();
        if (newTool == null)
        {
            Debug.LogWarning("COULD NOT FIND THE TOOL YOU'RE LOOKING FOR IN THE TRANSFORM HIERARCHY");
            return;
        }
        
        // Reselecting the current tool calls OnSwitchToSelf instead of ending and beginning it
        // again.
        if (newTool == currentTool)
        {
            currentTool.OnSwitchToSelf();
            return;
        }

        if (currentTool == null || currentTool.TrySwitch<T>())
        {
            if (currentTool != null)
            {
                currentTool.CallEnd();

                if (type == Type.Normal)
                {
                    MouseManager.EnableUIMouseInput(true);
                }
            }
            switch (type)
            {
                case Type.Normal:
                    MouseManager.ConfineCursor(false);
                    _currentBoardTool = newTool;
                    _currentBoardTool.CallBegin();
                    if (_currentBoardTool.DisableUIInteraction())
                    {
                        MouseManager.EnableUIMouseInput(false);
                    }

                    OnSwitchTool?.Invoke(newTool);

                    UI_HelpBar.DisplayHelpCollection(_currentBoardTool.CallHelpBarCollection(), 0);
                    break;
                case Type.Camera:
                    _cameraBoardTool = newTool;
                    _cameraBoardTool.CallBegin();
                    break;
                case Type.Expander:
                    _expanderBoardTool = newTool;
                    _expanderBoardTool.CallBegin();
                    break;
            }
        }
    }

    public T GetTool<T>() where T : BoardTool
    {
        // Returns the first matching component on this object or its children, or null, whether or
        // not it sits in a slot.
        return gameObject.GetComponentInChildren<T>();
    }

    public bool IsCurrentTool<T>()
    {
        // Checks only the normal slot; T may be a base class or interface.
        return _currentBoardTool is T;
    }
    #endregion
}
