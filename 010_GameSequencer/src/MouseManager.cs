/*
 * A singleton behaviour that tracks the mouse for the game: a software or hardware cursor
 * position, whether the pointer is over UI, whether a text field has focus, a cursor icon chosen
 * from priority slots, a label that follows the cursor, and how far the cursor moved across a
 * ground plane. Update runs the UI and input-field checks, the lock warp, the software-cursor
 * step, the viewport delta and the label layout; LateUpdate then computes the ground deltas and
 * publishes one as a global shader vector. OnApplicationFocus raises the static
 * OnApplicationFocusChange event, which the nested button and delta helpers subscribe to so they
 * can drop stale state. The lock flag, lock position and icon slots are static, so they are shared
 * by every caller.
 */
using System;
using System.Collections.Generic;
using Bounce.Singletons;
using Bounce.TaleSpire.AssetManagement;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.UI;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using Cursor = UnityEngine.Cursor;


public class MouseManager : SimpleSingletonBehaviour<MouseManager>
{
    /// <summary>
    /// Handed to CursorIcon at setup and indexed by the integer value of MouseTypeIcon, so its
    /// entries must follow the enum order.
    /// </summary>
    [SerializeField]
    MouseIcon[] MouseCursors;

    /// <summary>
    /// False when no instance exists; otherwise it holds the value from the last OnApplicationFocus
    /// call, which starts as true.
    /// </summary>
    public static bool HasFocus
    {
        get { return HasInstance && Instance._hasFocus; }
    }

    bool _hasFocus = true;
    bool _showCursor = true;
    /// <summary>
    /// Set through LockCursor. Update warps the OS cursor back to _lockPosition each frame only
    /// while this is set and the cursor is hidden.
    /// </summary>
    static bool _mouseLock;
    
    /// <summary>
    /// Chooses the source of Position: the Input System mouse when true, or the position Update
    /// builds from raw axes when false.
    /// </summary>
    [SerializeField]
    bool _hardwareCursor;
    [SerializeField] private AnimationCurve _movementAccCurve;

    [SerializeField]
    Texture2D _defaultCursor;
    
    [SerializeField]
    TextMeshProUGUI _cursorText;

    [SerializeField]
    RectTransform _cursorTextTransformPivot;

    [SerializeField]
    RectTransform _TextTransform;
    
    [SerializeField]
    InputSystemUIInputModule _inputModule;

    EventSystem _eSys;
    /// <summary>
    /// Scratch objects reused by UpdateIfOverUI each frame; the list is cleared before every
    /// raycast so old hits do not count.
    /// </summary>
    static PointerEventData _tempPointerEventDataForOverUiCheck;
    private static readonly List<RaycastResult> _tempRaycastResultsForOverUiCheck = new List<RaycastResult>();

    /// <summary>
    /// Cache for the per-frame ground delta; after CalculateGroundDelta it holds the projection of
    /// the previous screen position.
    /// </summary>
    Vector3 _lastCursorWorldPos = Vector3.zero;
    Vector2 _lastCursorScreenPos = Vector2.zero;
    
    private bool _isOverUI = false;
    private bool _showText  = false;
    private bool _lockCursor  = false;
    
    /// <summary>
    /// Kept apart from the per-frame pair so the per-second delta has its own previous sample and
    /// cache.
    /// </summary>
    Vector3 _lastFixedCursorWorldPos = Vector3.zero;
    static float2 _lockPosition = float2.zero;
    
    Vector3 _groundDelta = Vector3.zero;
    
    Vector2 _lastFixedCursorScreenPos = Vector2.zero;
    
    Vector3 _groundDeltaPerSecond = Vector3.zero;
    public Vector3 GroundDeltaPerSecond => _groundDeltaPerSecond;
    
    bool hasMouseBeenMovedThisFrame = false;
    
    /// <summary>
    /// Rewritten with the current unscaled time on every frame a text field is focused, so it ends
    /// up holding the last frame it was focused.
    /// </summary>
    float _timeInputFieldWentFalse = 0f;
    bool _inputFieldActive = false;

    /// <summary>
    /// Software cursor with the origin at the top-left (y grows downward); Update clamps it to the
    /// screen.
    /// </summary>
    Vector2 _cursorGUIPos = new Vector2(0f, 0f);
    /// <summary>
    /// The same point with the origin at the bottom-left, which Position returns when the hardware
    /// cursor is off.
    /// </summary>
    Vector2 _cursorPos = new Vector2( 0f, 0f);
    Vector2 _deltaPosition = new Vector2(Screen.width * .5f, Screen.height * .5f);
	
	/// <summary>
	/// Property ID looked up once and reused by LateUpdate for every SetGlobalVector call.
	/// </summary>
	readonly int _shaderGroundDelta = Shader.PropertyToID("G_GroundDelta");

    /// <summary>
    /// Raised from OnApplicationFocus with the new focus state, before the ground deltas are reset.
    /// </summary>
    public static event Action<bool> OnApplicationFocusChange;

    #region Input

    /// <summary>
    /// Three cases: with no instance it falls back to the legacy Input.mousePosition; in software
    /// mode it returns _cursorPos (bottom-left origin); in hardware mode it reads the Input System
    /// mouse.
    /// </summary>
    public static Vector2 Position
    {
		get
		{
            if (!HasInstance)
            {
                return Input.mousePosition;
            }
            if(!Instance._hardwareCursor)
            {
                return Instance._cursorPos;
            }
            return Mouse.current.position.ReadValue();
		}
    }
	

    public static bool IsHoveringOverUI =>  HasInstance && Instance._isOverUI;

    public static float TapTime => InputSystem.settings.defaultTapTime;

    /// <summary>
    /// Uses Camera.main when no CameraController singleton exists.
    /// </summary>
    static Camera MainCamera
    {
        get => !SimpleSingletonBehaviour<CameraController>.HasInstance ? Camera.main : CameraController.GetCamera();
    }
    
    /// <summary>
    /// Reads Mouse.current without checking for an instance, unlike ScreenSpaceDelta, which returns
    /// zero when there is none.
    /// </summary>
    public static Vector2 Delta => Mouse.current.delta.ReadValue();

    public static Vector3 groundDelta => HasInstance ? Instance._groundDelta : Vector3.zero;
	
	public static Vector2 ScreenSpaceDelta => HasInstance ? Mouse.current.delta.ReadValue() : Vector2.zero;

    /// <summary>
    /// Measured in viewport units, where 1 spans the full screen width or height.
    /// </summary>
    public static float2 ViewPortDelta => HasInstance ? Instance._viewportDelta.Delta : float2.zero;

    /// <summary>
    /// The button ids of click events: 0 left, 1 right, 2 middle.
    /// </summary>
    public enum MouseButtonValue { Left = 0, Right = 1, Middle = 2 }

    /// <summary>
    /// Wraps two actions. _inputAction carries the interactions (tap, hold, multi-tap) that raise
    /// the events, and _mouseAction answers IsDown. WasPressed and WasReleased bypass both and read
    /// the raw button control.
    /// </summary>
    public abstract class MouseButton
    {
        protected static Mouse Mouse => Mouse.current;

        float _startTime;

        public float Duration => Time.time - _startTime;

        public event Action<InputAction.CallbackContext> OnTap;
        
        public event Action<InputAction.CallbackContext> OnMultiTap;
        public event Action<InputAction.CallbackContext> OnHold;
        public event Action<InputAction.CallbackContext> OnHoldStart;
        public event Action<InputAction.CallbackContext> OnHoldCancelled;

        protected InputAction _inputAction;
        protected InputAction _mouseAction;
        
        /// <summary>
        /// Each handler is removed before it is added, so calling Setup again with the same actions
        /// does not make events fire twice. The final Reset calls cancel any interaction already
        /// under way.
        /// </summary>
        public void Setup(InputAction action, InputAction mouseAction)
        {
            _inputAction = action;
            _mouseAction = mouseAction;
            _mouseAction.performed -= MouseActionOnPerformed;
            _mouseAction.canceled -= MouseActionOnCanceled;
            _mouseAction.started -= MouseActionOnStarted;

            _mouseAction.performed += MouseActionOnPerformed;
            _mouseAction.canceled += MouseActionOnCanceled;
            _mouseAction.started += MouseActionOnStarted;
            
            _inputAction.performed -= _inputAction_performed;
            _inputAction.canceled -= _inputAction_canceled;
            _inputAction.started -= _inputAction_started;

            _inputAction.performed += _inputAction_performed;
            _inputAction.canceled += _inputAction_canceled;
            _inputAction.started += _inputAction_started;
            OnApplicationFocusChange -= FocusChanged;
            OnApplicationFocusChange += FocusChanged;
            _inputAction.Reset();
            _mouseAction.Reset();
        }

        private void MouseActionOnStarted(InputAction.CallbackContext obj)
        {
            
        }
        
        private void MouseActionOnCanceled(InputAction.CallbackContext obj)
        {
            
        }
        
        private void MouseActionOnPerformed(InputAction.CallbackContext obj)
        {
            
        }

        /// <summary>
        /// Runs on both focus gain and loss. Resetting cancels an ongoing press, so one that began
        /// before the change cannot complete as a tap or hold afterwards.
        /// </summary>
        void FocusChanged(bool value)
        {
           
            _inputAction?.Reset();
            _mouseAction?.Reset();
        }
		/// <summary>
		/// Records the start time that Duration measures from. Hold start is forwarded only when
		/// the starting interaction is a hold.
		/// </summary>
		void _inputAction_started(InputAction.CallbackContext obj)
		{
			_startTime = Time.time;
			if(obj.interaction is HoldInteraction)
			{
				OnHoldStart?.Invoke(obj);
			}
		}

		void _inputAction_canceled(InputAction.CallbackContext obj)
		{
			if(obj.interaction is HoldInteraction)
			{
				OnHoldCancelled?.Invoke(obj);
			}
		}

		/// <summary>
		/// A single action can carry several interactions; context.interaction tells which one
		/// completed, so only the matching event is raised.
		/// </summary>
		void _inputAction_performed(InputAction.CallbackContext obj)
		{
			if(obj.interaction is HoldInteraction)
			{
				OnHold?.Invoke(obj);
			}

			if(obj.interaction is TapInteraction)
			{
				OnTap?.Invoke(obj);
			}

			if(obj.interaction is MultiTapInteraction)
			{
				OnMultiTap?.Invoke(obj);
			}
		}

		/// <summary>
		/// Returns false until Setup has supplied the action.
		/// </summary>
		public bool IsDown()
		{
			if(_mouseAction == null)
			{
				return false;
			}

			return _mouseAction.IsPressed();
        }

        /// <summary>
        /// Uses the frame-based pressed flag of the raw button, so it works without Setup.
        /// </summary>
        public bool WasPressed()
        {
            return CurrentButton() != null && CurrentButton().wasPressedThisFrame;
        }

        public bool WasReleased()
        {
            return CurrentButton() != null && CurrentButton().wasReleasedThisFrame;
        }
        
        protected abstract ButtonControl CurrentButton();
    }

    public class RightMouseButton : MouseButton
    {
        protected override ButtonControl CurrentButton()
        {
            return Mouse.rightButton;
        }
    }

    public class LeftMouseButton : MouseButton
    {
        protected override ButtonControl CurrentButton()
        {
            return Mouse.leftButton;
        }
    }

    public class MiddleMouseButton : MouseButton
    {
        protected override ButtonControl CurrentButton()
        {
            return Mouse.middleButton;
        }
    }
    
    /// <summary>
    /// Shared static instances; every subscriber to their events sees the same button state.
    /// </summary>
    public static readonly MouseButton LeftButton   = new LeftMouseButton();
    public static readonly MouseButton RightButton  = new RightMouseButton();
    public static readonly MouseButton MiddleButton = new MiddleMouseButton();
    
    /// <summary>
    /// Ground motion with the projection supplied by the caller. Both the current and the previous
    /// screen positions are cast through the camera this frame, so camera motion alone gives zero
    /// delta. The result is clamped to length 3: a world difference of (4,0,0) becomes (3,0,0).
    /// </summary>
    public class DeltaWorldCalc
    {
        public delegate float3 SetPositionDelegate(Ray ray, ref float3 worldPosition);

        Camera _camera;

        float3 _lastCursorWorldPos = float3.zero;

        float2 _lastCursorScreenPos;

        public float3 Delta { get; private set; } = float3.zero;

        SetPositionDelegate OnSetPosition;

        public bool HasCamera => _camera != null;

        /// <summary>
        /// Takes the previous screen position from Position, so the first UpdateDelta measures only
        /// movement made after Setup.
        /// </summary>
        public void Setup(Camera camera, SetPositionDelegate onSetPosition)
        {
            _camera = camera;
            OnApplicationFocusChange -= OnApplicationFocusChangeCall;
            OnApplicationFocusChange += OnApplicationFocusChangeCall;
            Delta = float3.zero;
            _lastCursorScreenPos = Position;
            OnSetPosition = onSetPosition;
        }

        private void OnApplicationFocusChangeCall(bool obj)
        {
            Delta = float3.zero;
            _lastCursorScreenPos = Position;
        }

        public float3 UpdateDelta()
        {
            float3 ground = SetLastCursorWorldPos(Position) - SetLastCursorWorldPos(_lastCursorScreenPos);
            Delta            = Vector3.ClampMagnitude(ground, 3.0f);
            _lastCursorScreenPos    = Position;
            return Delta;
        }

        /// <summary>
        /// The delegate receives the cached point by ref and its return value replaces it. Without
        /// a camera the cached point is returned twice, so UpdateDelta yields zero.
        /// </summary>
        Vector3 SetLastCursorWorldPos(float2 pos)
        {
            if (_camera != null)
            {
                var ray    = _camera.ScreenPointToRay((Vector2) pos);
                _lastCursorWorldPos = OnSetPosition(ray, ref _lastCursorWorldPos);
            }

            return _lastCursorWorldPos;
        }
    }


    /// <summary>
    /// The same calculation as DeltaWorldCalc, but it projects onto the shared groundPlane.
    /// </summary>
    public class GroundDelta
    {
        Camera _camera;

        float3 _lastCursorWorldPos = float3.zero;

        float2 _lastCursorScreenPos;

        public float3 Delta { get; private set; } = float3.zero;

        public void Setup(Camera camera)
        {
            _camera = camera;
            OnApplicationFocusChange -= OnApplicationFocusChangeCall;
            OnApplicationFocusChange += OnApplicationFocusChangeCall;
            Delta = float3.zero;
            _lastCursorScreenPos = Position;
        }

        private void OnApplicationFocusChangeCall(bool obj)
        {
            Delta = float3.zero;
            _lastCursorScreenPos = Position;
        }

        public void UpdateDelta()
        {
            float3 ground = SetLastCursorWorldPos(Position) - SetLastCursorWorldPos(_lastCursorScreenPos);
            Delta            = Vector3.ClampMagnitude(ground, 3.0f);
            _lastCursorScreenPos    = Position;
        }

        Vector3 SetLastCursorWorldPos(float2 pos)
        {
            if (_camera != null)
            {
                var ray    = _camera.ScreenPointToRay((Vector2) pos);
                // The hit flag is ignored. A ray parallel to the plane gives distance 0, so the
                // ray origin is used as the point.
                groundPlane.Raycast(ray, out float distance);
                _lastCursorWorldPos = ray.GetPoint(distance);
            }

            return _lastCursorWorldPos;
        }
    }
    
    readonly ViewportDeltaCalc _viewportDelta = new ViewportDeltaCalc();

    /// <summary>
    /// Reads the legacy Input.mousePosition rather than Position and converts it to viewport
    /// coordinates. For example, a move from x 480 to 960 on a 1920-wide screen gives a delta x of
    /// 0.25.
    /// </summary>
    class ViewportDeltaCalc
    {
        float2 _delta = float2.zero;
        public float2 Delta
        {
            get => _delta;
            private set => _delta = value;
        }
        float2 _lastPos;

        public void Setup()
        {
            OnApplicationFocusChange -= OnApplicationFocusChangeCall;
            OnApplicationFocusChange += OnApplicationFocusChangeCall;
            Delta = float2.zero;
            _lastPos = Position;
        }

        /// <summary>
        /// Resets only when a CameraController exists; otherwise the delta and last position are
        /// left as they were.
        /// </summary>
        private void OnApplicationFocusChangeCall(bool obj)
        {
            if (SimpleSingletonBehaviour<CameraController>.HasInstance)
            {
                var camera = CameraController.GetCamera();
                var v      = (float3) camera.ScreenToViewportPoint(Input.mousePosition);
                _delta   = float2.zero;
                _lastPos = v.xy;
            }
        }

        /// <summary>
        /// With no CameraController both values are zeroed. With a CameraController but no
        /// ControllerManager neither branch runs, so the previous delta stays in place.
        /// </summary>
        public void UpdateDelta()
        {
            if (!SimpleSingletonBehaviour<CameraController>.HasInstance)
            {
                _delta   = float2.zero;
                _lastPos = float2.zero;
            }
            

            if (ControllerManager.HasInstance && SimpleSingletonBehaviour<CameraController>.HasInstance)
            {
                var camera = CameraController.GetCamera();
                var v      = (float3) camera.ScreenToViewportPoint(Input.mousePosition);
                _delta   = v.xy - _lastPos;
                _lastPos = v.xy;
            }
        }
    }
    
    #endregion

    [Serializable]
    internal class MouseIcon
    {
        public Texture2D cursorTexture;
        public Vector2 cursorOffset;
    }

    /// <summary>
    /// Ten priority slots each hold an icon or None. The shown cursor is the one in the
    /// highest-numbered non-None slot.
    /// </summary>
    public static class CursorIcon
    {
        public enum MouseTypeIcon
        {
            None,
            Default,
            Grab,
            Vertical,
            Rotation,
            Selection,
            Sample,
            SamplerEmpty,
            ResizeVertical,
            GrabMoveHorizontal,
            GrabFreeMovement,
            PropToCreature,
            SelectProp,
            LinkAdd,
            SelectToLink,
        }

        /// <summary>
        /// Named slots: both above slot 5 (hovering over UI), a drag above a hover.
        /// </summary>
        public static class Priority
        {
            public const int Prop = 6;
            public const int Chapters = 8;
        }

        static MouseIcon[] _cursorIcons = null;
        /// <summary>
        /// Indexed directly by priority, so a priority outside 0 to 9 throws
        /// IndexOutOfRangeException.
        /// </summary>
        static readonly MouseTypeIcon[] PriorityArray = new MouseTypeIcon[10];
        static MouseIcon _currentMouseIcon;
        
        internal static void SetupMouseIconArray(MouseIcon[] cursorIcons)
        {
            _cursorIcons = cursorIcons;
        }

        public static void SetIcon(MouseTypeIcon icon, int priority = 0)
        {
            PriorityArray[priority] = icon;
            SetIconBasedOnPriority();
        }
        
        public static void ClearIconAtPriority(int priority)
        {
            PriorityArray[priority] = MouseTypeIcon.None;
            SetIconBasedOnPriority();
        }
        
        public static void ClearAllPriorityLevels()
        {
            for (int i = 0; i < PriorityArray.Length; i++)
            {
                PriorityArray[i] = MouseTypeIcon.None;
            }
            SetIconBasedOnPriority();
        }

        /// <summary>
        /// The loop keeps the last non-None slot, so the highest index wins: with Default in 0,
        /// Default in 5 and Grab in 6, Grab is shown. When every slot is None, None (value 0) maps
        /// to the first icon. SetCursor is called only when the chosen entry differs by reference
        /// from the current one.
        /// </summary>
        static void SetIconBasedOnPriority()
        {
            MouseTypeIcon cur = MouseTypeIcon.None;
            for (int i = 0; i < PriorityArray.Length; i++)
            {
                if (PriorityArray[i] != MouseTypeIcon.None)
                {
                    cur = PriorityArray[i];
                }
            }
            if (TryGetIcon(cur, out var icon))
            {
                if (_currentMouseIcon != icon)
                {
                    Cursor.SetCursor(icon.cursorTexture, icon.cursorOffset, CursorMode.Auto);
                    _currentMouseIcon = icon;
                }
            }
        }

        /// <summary>
        /// The enum value is clamped into the array bounds. With five icons, SelectToLink (14) maps
        /// to index 4; with no icons nothing changes.
        /// </summary>
        static bool TryGetIcon(MouseTypeIcon iconType, out MouseIcon icon)
        {
            if (_cursorIcons == null || _cursorIcons.Length == 0)
            {
                icon = null;
                return false;
            }
            
            var iconTypeInt = (int) iconType;
                
            icon = _cursorIcons[Mathf.Clamp(iconTypeInt, 0, _cursorIcons.Length - 1)];
            return true;
        }
    }


    public static event Action<bool> MouseFocusChangedCallback;

    #region Fields

    public static bool IsInputFieldActive()
    {
        if (!HasInstance)
            return false;

        return Instance._inputFieldActive;
    }

    /// <summary>
    /// Returns zero when no instance exists, and zero or near it while a field is focused, because
    /// the timestamp is refreshed every frame.
    /// </summary>
    public static float TimeSinceInputFieldActive()
    {
        if (!HasInstance)
            return 0f;

        return Time.unscaledTime - Instance._timeInputFieldWentFalse;
    }
    #endregion
    
    /// <summary>
    /// Expects an EventSystem on the same GameObject. Default in slot 0 acts as the base icon, and
    /// every other slot overrides it.
    /// </summary>
    protected override void OnSetupInternals()
    {
        _eSys = GetComponent<EventSystem>();
        _tempPointerEventDataForOverUiCheck = new PointerEventData(_eSys);
        CursorIcon.SetupMouseIconArray(MouseCursors);
        CursorIcon.SetIcon(CursorIcon.MouseTypeIcon.Default, 0);
    }

    protected override void OnInstanceDestroy()
    {
        ClearMouseState();
    }

    void OnDisable()
    {
        ClearMouseState();
    }

    void Awake()
    {
        _viewportDelta.Setup();
    }

    /// <summary>
    /// The EventSystem is forced back to this one every frame. While unfocused, everything after
    /// the early return is skipped, so the cursor, over-UI state and label stay frozen.
    /// </summary>
    void Update()
    { 
        if (!ReferenceEquals(EventSystem.current, _eSys))
		{
			EventSystem.current = _eSys;
		}
        if (!_hasFocus)
            return;
        
        UpdateIfOverUI();
        UpdateIfActiveInputField();
        
        if (_mouseLock && !_showCursor)
        {
            SetCursorPosition(_lockPosition);
        }
        
        // The raw axis is scaled by screen height and twice the frame time, and y is negated for
        // the top-down GUI space. For example, axis 0.5 at 1080 high and 60 fps moves 0.5 × 1080 ×
        // (2/60) = 18 pixels.
        Vector2 rawMouse = new Vector2(Input.GetAxisRaw("Mouse X"),  -Input.GetAxisRaw("Mouse Y")) * Screen.height * (Time.deltaTime * 2);
        Vector2 currMouse = _cursorGUIPos + rawMouse;

        _deltaPosition += rawMouse;
        _deltaPosition = new Vector2(_deltaPosition.x, Screen.height - _deltaPosition.y);
        
        // Keeps the software cursor inside the screen, from 0 to Screen.width and from 0 to
        // Screen.height.
        if (currMouse.x < 0)
        {
            currMouse.x = 0;
        }
        if (currMouse.x > Screen.width)
        {
            currMouse.x = Screen.width;
        }
        if (currMouse.y < 0)
        {
            currMouse.y = 0;
        }
        if (currMouse.y > Screen.height)
        {
            currMouse.y = Screen.height;
        }
        
        // While _lockCursor is set, the integrated position is discarded and the cursor stays
        // where it was.
        if(!_lockCursor)
            _cursorGUIPos = currMouse;

        _cursorPos = new Vector2(_cursorGUIPos.x, Screen.height - _cursorGUIPos.y);
        
        // In hardware mode the GUI position is resynced to the OS cursor, so switching to software
        // mode continues from where the OS cursor is.
        if (_hardwareCursor)
        {
            _cursorGUIPos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        }
        Cursor.visible = _showCursor;
        _viewportDelta.UpdateDelta();
        UpdateText();
    }

    /// <summary>
    /// Runs after every Update, so camera movement made this frame is included. The per-frame
    /// ground delta is published to shaders as G_GroundDelta.
    /// </summary>
    void LateUpdate()
    {
        CalculateGroundDelta();
        Shader.SetGlobalVector(_shaderGroundDelta, groundDelta);

        CalculatePerSecondGroundDelta();
    }

    public static void ShowCursor(bool show = true)
    {
        if (HasInstance)
            Instance._showCursor = show;
    }
	
	/// <summary>
	/// Has no effect when no instance exists. Unlocking leaves _lockPosition unchanged; the warp
	/// only runs while the cursor is also hidden.
	/// </summary>
	public static void LockCursor(bool lockValue, float2 lockPosition)
    {
		if(HasInstance)
		{
            if (lockValue)
			{
                _lockPosition = lockPosition;
				_mouseLock = true;
			}
			else
			{
				_mouseLock = false;
			}
		}
    }

    public static void ConfineCursor(bool value)
    {
        if(value)
        {
            Cursor.lockState = CursorLockMode.Confined;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
        }
    }
    
    
    /// <summary>
    /// On gain in software mode, the OS cursor is hidden and locked so that only the integrated
    /// cursor moves. In hardware mode, the default texture is applied with hotspot (0,0) and the
    /// cursor is freed. On loss the cursor is always unlocked.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        _hasFocus = focus;
        if (focus)
        {
            if (!_hardwareCursor)
            {
                Cursor.visible     = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
            else
			{
				UnityEngine.Cursor.SetCursor(_defaultCursor, new Vector2(0f, 0f), UnityEngine.CursorMode.Auto);
				UnityEngine.Cursor.lockState = CursorLockMode.None;
			}
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
        }

        OnApplicationFocusChange?.Invoke(focus);

        // After focus loss, the ground deltas are zeroed and the cached world points are refreshed
        // from the current position.
        if (!focus)
        {
            ResetGroundDelta();
            ResetPerSecondGroundDelta();
        }
    }

    public static void UseHardwareCursor(bool value)
    {
        Instance._hardwareCursor = value;
    }

    public static string GetMouseText()
    {
        // Returns null when no instance exists.
        return HasInstance ? Instance._cursorText.text : null;
    }

    public static void ShowMouseText(string text, bool show = true)
    {
        if (HasInstance)
        {
            Instance.ShowText(text, show);
        }
    }
    
    private void ShowText(string text, bool show)
    {
        _cursorText.text = text;
        _showText = show;
        
    }
    
    /// <summary>
    /// The label is hidden by setting its visible character count to zero rather than disabling it,
    /// and its font scales with the UI scale. Past 75% of the width, the pivot flips so the text
    /// extends to the left. Below 20% of the height (bottom-up coordinates), the text aligns to the
    /// top. For example, (1700,100) on 1920×1080 gives (0.885,0.093), which yields pivot x 1.1 and
    /// TopRight.
    /// </summary>
    private void UpdateText()
    {
        if (_cursorText == null)
        {
            return;
        }

        if (_showText)
        {
            _cursorText.maxVisibleCharacters = 1000;
            _cursorText.fontSize = GameSettings.UIScale * 14f;
        }
        else
        {
            _cursorText.maxVisibleCharacters = 0;
        }

        Vector2 cursorPosVP = new Vector2(Mathf.InverseLerp(0,Screen.width,Position.x), Mathf.InverseLerp(0, Screen.height,Position.y));
        
        if (cursorPosVP.x > 0.75f)
        {
            _cursorTextTransformPivot.pivot = new Vector2(1.1f, _cursorTextTransformPivot.pivot.y);
            _cursorText.alignment = cursorPosVP.y < 0.2f ? TextAlignmentOptions.TopRight : TextAlignmentOptions.BottomRight;
        }
        else
        {
            _cursorTextTransformPivot.pivot = new Vector2(-0.1f, _cursorTextTransformPivot.pivot.y);
	        _cursorText.alignment = cursorPosVP.y < 0.2f ? TextAlignmentOptions.TopLeft : TextAlignmentOptions.BottomLeft;
        }

        _TextTransform.anchoredPosition = Position;
    }

    /// <summary>
    /// Moves only the software GUI position, with the world point converted to the top-down y; the
    /// OS cursor is not warped.
    /// </summary>
    public static void SetWorldPosition(Vector3 worldPos)
    {
        if (HasInstance)
        {
            Vector2 result = MainCamera.WorldToScreenPoint(worldPos);
            
            Instance._cursorGUIPos = new Vector2(result.x, Screen.height - result.y);
        }
    }

    public static float3 CalculateBuildHeightPosition()
    {
	    return CalculateBuildHeightPosition(out var d);
    }
    /// <summary>
    /// The -1 is always overwritten by the distance that Raycast writes. That distance is 0 for a
    /// parallel ray and negative when the plane lies behind the camera.
    /// </summary>
    public static float3 CalculateBuildHeightPosition(out float distance)
    {
	    distance = -1;

	    var ray  = MainCamera.ScreenPointToRay(Position);
	    // A plane with normal down and distance h contains the points where -y + h = 0, so it lies
	    // at y = BuildPlane.Height.
	    var buildPlane = new Plane(Vector3.down, BoardToolManager.BuildPlane.Height);
	    buildPlane.Raycast(ray, out var d);

	    var pos       = ray.GetPoint(d);
	    distance = d;
	    return pos;
    }
    

    public static Vector3 GetLastCursorWorldPosition()
    {
        return HasInstance ? Instance._lastCursorWorldPos : Vector3.zero;
    }


    /// <summary>
    /// pos uses a bottom-left origin. The warp receives the y-flipped, fullscreen-scaled point,
    /// while the position control is set directly to pos, so Position reads the target before the
    /// next OS event arrives.
    /// </summary>
    public static void SetCursorPosition(float2 pos)
	{
        float2 offset = pos;
        offset.y = Screen.height - offset.y;
        offset = OffsetMouseForFullscreen(offset);
        Mouse.current.WarpCursorPosition(offset);
        InputState.Change(Mouse.current.position, pos); // force the update of the raycasts next frame;
    }

    public static void SetCursorWorldPosition(float3 pos)
    {
        var cameraPoint = MainCamera.WorldToScreenPoint(pos);
        SetCursorPosition(new float2(cameraPoint.x, cameraPoint.y));
    }
    
    /// <summary>
    /// Writes the per-frame cache; SetFixedLastCursorWorldPos is identical but writes the
    /// per-second cache.
    /// </summary>
    Vector3 SetLastCursorWorldPos(Vector2 pos)
    {
        if (MainCamera != null)
        {
            var ray    = MainCamera.ScreenPointToRay(pos);
            groundPlane.Raycast(ray, out float distance);
            _lastCursorWorldPos = ray.GetPoint(distance);
        }

        return _lastCursorWorldPos;
    }

    Vector3 SetFixedLastCursorWorldPos(Vector2 pos)
    {
        if (MainCamera != null)
        {
            var ray    = MainCamera.ScreenPointToRay(pos);
            groundPlane.Raycast(ray, out float distance);
            _lastFixedCursorWorldPos = ray.GetPoint(distance);
        }

        return _lastFixedCursorWorldPos;
    }

    /// <summary>
    /// Windowed mode passes through unchanged. Otherwise the point is scaled by the ratio of native
    /// size to current size: at 3840×2160 native and 1920×1080 current, (100,50) becomes (200,100).
    /// A zero size returns the input unchanged, avoiding a division by zero.
    /// </summary>
    private static float2 OffsetMouseForFullscreen(float2 inputMouse)
    {
        if (Screen.fullScreenMode == FullScreenMode.Windowed)
        {
            return inputMouse;
        }
		
        var goalScreenSize = (float2)GameSettings.NativeScreenSize;
        var currentScreenSize = new float2(Screen.width, Screen.height);

        if (goalScreenSize.x == 0 || goalScreenSize.y == 0 || currentScreenSize.x == 0 || currentScreenSize.y == 0)
        {
            return inputMouse;
        }

        return inputMouse * (goalScreenSize / currentScreenSize);
    }

    /// <summary>
    /// Plane(up, d) holds the points where y = -d, so with d = -CameraHeight the plane sits at y =
    /// CameraHeight; for example, a height of 2 puts it at y = 2. With no CameraController it sits
    /// at y = 0.
    /// </summary>
    private static Plane groundPlane
    {
        get { return new Plane(Vector3.up, SimpleSingletonBehaviour<CameraController>.HasInstance ? -CameraController.CameraHeight : 0); }
    }

    #region N&N YAY!
    
    /// <summary>
    /// The right operand is evaluated last, so afterwards _lastCursorWorldPos, which
    /// GetLastCursorWorldPosition returns, holds the previous screen position projected through
    /// this frame's camera.
    /// </summary>
    private void CalculateGroundDelta()
    {
        var ground = SetLastCursorWorldPos(Position) - SetLastCursorWorldPos(_lastCursorScreenPos);
        _groundDelta            = Vector3.ClampMagnitude(ground, 3.0f);
        _lastCursorScreenPos    = Position;
    }

    private void ResetGroundDelta()
    {
        _groundDelta = Vector3.zero;
        SetLastCursorWorldPos(Position);
    }
    

    /// <summary>
    /// The clamp is applied before the division by frame time, so the speed is capped at 3/dt; at
    /// 60 fps that is 180 units per second.
    /// </summary>
    private void CalculatePerSecondGroundDelta()
    {
        var ground = SetFixedLastCursorWorldPos(Position) - SetFixedLastCursorWorldPos(_lastFixedCursorScreenPos);
        _groundDeltaPerSecond        = Vector3.ClampMagnitude(ground, 3.0f) / Time.deltaTime;
        _lastFixedCursorScreenPos    = Position;
    }
    
    private void ResetPerSecondGroundDelta()
    {
        _groundDeltaPerSecond = Vector3.zero;
        SetFixedLastCursorWorldPos(Position);
    }
    
    #endregion

    /// <summary>
    /// Turns UI pointer input on or off; it does nothing without an instance or an input module.
    /// </summary>
    public static void EnableUIMouseInput(bool enable)
    {
        if (!HasInstance)
            return;

        if (Instance._inputModule != null)
            Instance._inputModule.enabled = enable;
    }

    /// <summary>
    /// A field counts as active only when the selected object has a TMP_InputField that reports
    /// isFocused; a selected field that has lost focus does not count.
    /// </summary>
    void UpdateIfActiveInputField()
    {
        bool selectedObjectIsNotNull = false;
        var selectedObject = EventSystem.current.currentSelectedGameObject;

        if (selectedObject != null)
        {
            var tMP_InputField = selectedObject.GetComponent<TMP_InputField>();

            selectedObjectIsNotNull = tMP_InputField != null && tMP_InputField.isFocused;
        }

        if (selectedObjectIsNotNull)
        {
            _timeInputFieldWentFalse = Time.unscaledTime;
        }
        
        _inputFieldActive = selectedObjectIsNotNull;
    }

    /// <summary>
    /// Any hit from any raycaster registered with the EventSystem counts as over UI. The slot 5
    /// icon changes only when the state flips, so it is not reset every frame.
    /// </summary>
    void UpdateIfOverUI()
    {
        _tempRaycastResultsForOverUiCheck.Clear();
        _tempPointerEventDataForOverUiCheck.position = Position;
        EventSystem.current.RaycastAll(_tempPointerEventDataForOverUiCheck, _tempRaycastResultsForOverUiCheck);
        var isNotOverUI = _tempRaycastResultsForOverUiCheck.Count == 0;
		
        // Only update if value has changed
        if (_isOverUI != !isNotOverUI)
        {
            if (!isNotOverUI)
            {
                CursorIcon.SetIcon(CursorIcon.MouseTypeIcon.Default, 5);
            }
            else
            {
                CursorIcon.ClearIconAtPriority(5);
            }

            _isOverUI = !isNotOverUI;
        }
    }
    
    /// <summary>
    /// Frees and shows the OS cursor so that a disabled or destroyed manager does not leave it
    /// locked or hidden.
    /// </summary>
    private static void ClearMouseState()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
}
