/*
 * Builds one static GameInput the first time an instance wakes: it enables three action maps,
 * applies saved binding overrides and wires actions to handlers. The nested Button and ActionEvent
 * wrappers turn actions into events that stay silent while a text input field is active, and they
 * reset their action when application focus changes. Each frame, Update feeds the raw keyboard
 * camera axes into InputDampening smoothers, and static properties expose the smoothed values,
 * returning zero when no instance exists. Double-click handlers pick what lies under the cursor
 * and move the camera there, or set the build plane height. SafeDivide helpers return zero instead
 * of dividing by zero.
 */
using System;
using static BouncePhysics;
using DataModel;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Physics;
using Debug = UnityEngine.Debug;

public class ControllerManager : SingletonBehaviour<ControllerManager>
{
    
    #region Attributes
    
    /// <summary>
    /// Static, so it outlives any single instance. Awake creates and wires it only while it is
    /// null, so a later instance's Awake skips all of that setup.
    /// </summary>
    private static GameInput _gameInput;
    
    [SerializeField]
    private SerializableCollisionQueryFilter _creatureQuery;

    [SerializeField]
    private SerializableCollisionQueryFilter _moveToMask;

    /// <summary>
    /// Each dampener smooths one keyboard axis. Awake's started/canceled handlers switch its
    /// Magnitude between 3 (while the key is held) and 8 (after release), and Update feeds it the
    /// raw value every frame. The vertical and rotation dampeners carry their scalar in x.
    /// </summary>
    private InputDampening keyboardMovement = new InputDampening();
    private InputDampening verticalMovement = new InputDampening();
    private InputDampening rotationMovement = new InputDampening();
    private InputDampening keyboardPhotoModeMovement = new InputDampening();
    private InputDampening verticalPhotoMovement = new InputDampening();
    private InputDampening rotationPhotoMovement = new InputDampening();
    /// <summary>
    /// Pointer position captured when a double-click starts. When the gesture completes, it is
    /// compared with the current position so a click that drifted more than 50 units is ignored.
    /// </summary>
    private Vector2 _currentMouseTapPosition = Vector2.zero;
    
    #endregion
    
    #region Public API
    
    public static event Action<InputAction> OnInputRebind;

    /// <summary>
    /// Lets other code tell subscribers that an action was rebound. It is a no-op when nobody has
    /// subscribed.
    /// </summary>
    public static void CallInputRebind(InputAction obj)
    {
        OnInputRebind?.Invoke(obj);
    }

    /// <summary>
    /// Raw, unsmoothed move vector read straight from the action, unlike CameraMove, which goes
    /// through the dampener.
    /// </summary>
    public static Vector2 KeyboardMove
    {
        get
        {
            if (!HasInstance)
                return Vector2.zero;
            
            return _gameInput.InGameMap.KbCameraMove.ReadValue<Vector2>();
        }
    }

    public static Vector2 CameraMove
    {
        get
        {
            if (!HasInstance)
                return Vector2.zero;
            
            return Instance.keyboardMovement.Value;
        }
    }

    public static Vector2 CameraPhotoModeMove
    {
        get
        {
            if (!HasInstance)
                return Vector2.zero;
            
            return Instance.keyboardPhotoModeMovement.Value;
        }
    }

    public static Vector2 CameraRotate
    {
        get
        {
            if (!HasInstance)
                return Vector2.zero;
            
            return Instance.rotationMovement.Value;
        }
    }

    public static Vector2 CameraPhotoRotate
    {
        get
        {
            if (!HasInstance)
                return Vector2.zero;
            
            return Instance.rotationPhotoMovement.Value;
        }
    }

    /// <summary>
    /// Reads InGameMap.CameraRotate, which is a different action from the KbCameraRotate that feeds
    /// rotationMovement.
    /// </summary>
    public static Vector2 CameraRotateRaw
    {
        get
        {
            if (!HasInstance)
                return Vector2.zero;

            return _gameInput.InGameMap.CameraRotate.ReadValue<Vector2>();
        }
    }

    /// <summary>
    /// The dampener was fed a float, which Update(float) stores in x with y set to 0, so only x is
    /// meaningful here.
    /// </summary>
    public static float CameraVerticalMovement
    {
        get
        {
            if (!HasInstance)
                return 0;

            return Instance.verticalMovement.Value.x;
        }
    }
    
    public static float CameraPhotoVerticalMovement
    {
        get
        {
            if (!HasInstance)
                return 0;

            return Instance.verticalPhotoMovement.Value.x;
        }
    }

    /// <summary>
    /// Turns the General map off while the application is unfocused and back on when focus returns.
    /// It goes through the GameInput property, which yields null when no instance exists.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            GameInput.General.Disable();
            return;
        }
        
        GameInput.General.Enable();
    }

    /// <summary>
    /// Yields null when no instance exists, even if _gameInput was already built. Update checks for
    /// this null before reading actions.
    /// </summary>
    public static GameInput GameInput
    {
        get
        {
            if (!HasInstance)
                return null;
            
            return _gameInput;
        }
    }

    /// <summary>
    /// Receives 1 to 4, one number for each QuickTool action bound in Awake.
    /// </summary>
    public static event Action<int> OnToolHotKeyPush;

    public static event Action OnBuildTogglePress;

    public static event Action OnEscapePress;

    #endregion
    
    /// <summary>
    /// Serializes the current binding overrides to JSON for GameSettings. Awake loads the same JSON
    /// on startup and applies it.
    /// </summary>
    public static void SaveKeyBindings()
    {
        if (HasInstance && _gameInput != null)
        {
            GameSettings.SaveKeybindingJson(_gameInput.SaveBindingOverridesAsJson());
        }
    }

    /// <summary>
    /// True when no MouseManager exists or no input field is focused. The build-toggle and back
    /// handlers use this as their gate.
    /// </summary>
    public static bool KeyInputEnabled()
    {
        return !MouseManager.HasInstance || !MouseManager.IsInputFieldActive();
    }

    #region UTILITY

    /// <summary>
    /// Maps an action's started phase to a down event and its canceled phase to an up event, and
    /// also exposes the pressed state for polling.
    /// </summary>
    public class Button
    {
        public enum ButtonInputState
        {
            Down,
            Up
        }

        private InputAction _action;

        public event Action<InputAction.CallbackContext> OnButtonDown;
        public event Action<InputAction.CallbackContext> OnButtonUp;

        public event Action<InputAction.CallbackContext, ButtonInputState> OnButtonEvent;

        /// <summary>
        /// Polled state. It reports false while an input field is active or before Setup, even if
        /// the key is physically held.
        /// </summary>
        public bool IsDown =>
            !MouseManager.IsInputFieldActive() && _action != null && _action.IsPressed();

        /// <summary>
        /// The lambdas attached here are never removed, so each call adds another started/canceled
        /// pair to the action.
        /// </summary>
        public void Setup(InputAction action)
        {
            _action = action;
           
            action.started += context =>
            {
                if (!MouseManager.IsInputFieldActive())
                {
                    OnButtonDown?.Invoke(context);
                    OnButtonEvent?.Invoke(context, ButtonInputState.Down);
                }
            };

            action.canceled += context =>
            {
                if (!MouseManager.IsInputFieldActive())
                {
                    OnButtonUp?.Invoke(context);
                    OnButtonEvent?.Invoke(context, ButtonInputState.Up);
                }
            };

            // Removing before adding leaves exactly one focus subscription for this Button, even
            // if Setup runs again. On a focus change the action is reset, which cancels any press
            // that was in progress.
            MouseManager.OnApplicationFocusChange -= MouseManagerOnOnApplicationFocusChange;
            MouseManager.OnApplicationFocusChange += MouseManagerOnOnApplicationFocusChange;
            
            // Clears any in-progress phase so the wrapper starts from an idle action.
            _action.Reset();
        }

        /// <summary>
        /// Drops only the subscribers. The action hooks stay in place, so later presses reach
        /// nobody until new handlers subscribe.
        /// </summary>
        public void Clear()
        {
            OnButtonDown = null;
            OnButtonUp = null;
            OnButtonEvent = null;
        }

        private void MouseManagerOnOnApplicationFocusChange(bool obj)
        {
            _action.Reset();
        }
    }

    /// <summary>
    /// Forwards the action's performed and canceled phases, using the same input-field gate and
    /// focus reset as Button.
    /// </summary>
    public class ActionEvent
    {
        private InputAction _action;
        
        public event Action<InputAction.CallbackContext> OnPerformed;

        /// <summary>
        /// Same as OnButtonUp, just called different for action events
        /// </summary>
        public event Action<InputAction.CallbackContext> OnCancelled;

        public void Setup(InputAction action)
        {
            _action = action;
            
            // Uses method groups rather than lambdas, but these are likewise never unsubscribed.
            _action.performed += Performed;
            _action.canceled += Cancelled;
            
            MouseManager.OnApplicationFocusChange -= MouseManagerOnOnApplicationFocusChange;
            MouseManager.OnApplicationFocusChange += MouseManagerOnOnApplicationFocusChange;
            
            _action.Reset();
        }

        public void Clear()
        {
            OnPerformed = null;
            OnCancelled = null;
        }

        private void Performed(InputAction.CallbackContext context)
        {
            if (!MouseManager.IsInputFieldActive())
                OnPerformed?.Invoke(context);
        }

        private void Cancelled(InputAction.CallbackContext context)
        {
            if (!MouseManager.IsInputFieldActive())
                OnCancelled?.Invoke(context);
        }
        
        private void MouseManagerOnOnApplicationFocusChange(bool obj)
        {
            _action?.Reset();
        }
    }

    public static class Modifiers
    {
        public static readonly Button BtnVerticalMod = new Button();
        public static readonly Button BtnRotationMod = new Button();
        public static readonly Button BtnSelectionModifier = new Button();
        public static readonly Button BtnSlideObjectModifier = new Button();
        public static readonly Button BtnSnapObjectModifier = new Button();
        public static readonly Button BtnGMOverviewModifier = new Button();
        public static readonly Button BtnExpandMenu = new Button();

        /// <summary>
        /// Reads the static _gameInput, so it must run after Awake has created it, as the call
        /// order in Awake ensures.
        /// </summary>
        internal static void Setup()
        {
            BtnVerticalMod.Setup(_gameInput.InGameMap.ElevationObjectModifier);
            BtnRotationMod.Setup(_gameInput.InGameMap.RotateObjectModifier);
            BtnSelectionModifier.Setup(_gameInput.InGameMap.SelectionModifier);
            BtnSlideObjectModifier.Setup(_gameInput.InGameMap.SlideObjectModifier);
            BtnSnapObjectModifier.Setup(_gameInput.InGameMap.SnapObjectModifier);
            BtnGMOverviewModifier.Setup(_gameInput.InGameMap.GMOverview);
            BtnExpandMenu.Setup(_gameInput.InGameMap.ExpandUI);
        }
    }

    public static class ToolControls
    {
        public static readonly Button BtnRenameSelected = new Button();

        public static readonly Button BtnGotoBoardCenter = new Button();

        public static readonly Button BtnOpenAssetBrowser = new Button();

        public static readonly ActionEvent BtnRotate90 = new ActionEvent();

        public static readonly ActionEvent Copy = new ActionEvent();

        public static readonly ActionEvent Paste = new ActionEvent();

        public static readonly ActionEvent Cut = new ActionEvent();

        public static readonly ActionEvent Delete = new ActionEvent();

        public static readonly ActionEvent Undo = new ActionEvent();

        public static readonly ActionEvent Redo = new ActionEvent();

        public static readonly ActionEvent ActEvSampleGrid = new ActionEvent();

        public static readonly ActionEvent AddFog = new ActionEvent();
        
        public static readonly ActionEvent RemoveFog = new ActionEvent();

        /// <summary>
        /// Binds every tool shortcut wrapper to its InGameMap action. It depends on _gameInput
        /// existing, like the other group Setup methods.
        /// </summary>
        internal static void Setup()
        {
            BtnRenameSelected.Setup(_gameInput.InGameMap.RenameSelected);
            BtnGotoBoardCenter.Setup(_gameInput.InGameMap.GotoBoardCenter);
            BtnOpenAssetBrowser.Setup(_gameInput.InGameMap.OpenAssetBrowser);
            BtnRotate90.Setup(_gameInput.InGameMap.Rotate90Degrees);
            Copy.Setup(_gameInput.InGameMap.Copy);
            Paste.Setup(_gameInput.InGameMap.Paste);
            Cut.Setup(_gameInput.InGameMap.Cut);
            Delete.Setup(_gameInput.InGameMap.Delete);
            Undo.Setup(_gameInput.InGameMap.Undo);
            Redo.Setup(_gameInput.InGameMap.Redo);
            AddFog.Setup(_gameInput.InGameMap.AddFogToSelectedRegion);
            RemoveFog.Setup(_gameInput.InGameMap.RemoveFogFromSelectedRegion);
            ActEvSampleGrid.Setup(_gameInput.InGameMap.SampleGridHeight);
        }
    }

    public static class CreatureControls
    {
        public static readonly Button BtnToggleFlyingCreature = new Button();

        public static readonly Button BtnToggleHideCreature = new Button();
        
        public static readonly Button BtnTeleportCreature = new Button();

        public static readonly Button BtnMoveCreatureModifier = new Button();

        public static readonly ActionEvent ActEvCreatureMove = new ActionEvent();

        public static readonly ActionEvent ActEvCamMove = new ActionEvent();

        /// <summary>
        /// Binds creature toggles, the movement modifier and the creature and camera movement
        /// actions. ActEvCamMove shares KbCameraMove with the keyboardMovement dampener.
        /// </summary>
        internal static void Setup()
        {
            BtnToggleFlyingCreature.Setup(_gameInput.InGameMap.ToggleFlyingOnSelected);
            BtnToggleHideCreature.Setup(_gameInput.InGameMap.ToggleHideCreature);
            BtnTeleportCreature.Setup(_gameInput.InGameMap.TeleportCreature);
            BtnMoveCreatureModifier.Setup(_gameInput.InGameMap.CreatureMovementModifier);
            ActEvCreatureMove.Setup(_gameInput.InGameMap.CreatureMovement);
            ActEvCamMove.Setup(_gameInput.InGameMap.KbCameraMove);
        }
    }

    public static class UIHotKeyControls
    {
        public static readonly Button BtnSampleForLibrary = new Button();

        public static readonly Button BtnToggleFlashLight = new Button();

        public static readonly Button BtnPlayAsPlayer = new Button();
        
        public static readonly Button BtnPlayAsGM = new Button();

        internal static void Setup()
        {
            BtnSampleForLibrary.Setup(_gameInput.InGameMap.SampleAssetForLibrary);
            BtnToggleFlashLight.Setup(_gameInput.InGameMap.ToggleFlashLight);
            BtnPlayAsPlayer.Setup(_gameInput.InGameMap.PlayAsPlayer);
            BtnPlayAsGM.Setup(_gameInput.InGameMap.PlayAsGM);
        }
    }

    public static class General
    {
        public static readonly ActionEvent ActEvOpenChatInput = new ActionEvent();

        internal static void Setup()
        {
            ActEvOpenChatInput.Setup(_gameInput.InGameMap.OpenChatInput);
        }
    }

    #endregion

    /// <summary>
    /// All input wiring happens inside the null check, so it runs only for the instance that first
    /// finds no GameInput. base.Awake runs for every instance afterwards.
    /// </summary>
    protected override void Awake()
    {
        if (_gameInput == null)
        {
            _gameInput = new GameInput();
            _gameInput.InGameMap.Enable();
            _gameInput.General.Enable();
            _gameInput.MouseMap.Enable();

            // Applies overrides saved by SaveKeyBindings before any handler is attached, so the
            // rebound keys are active from the start.
            var overrides = GameSettings.LoadKeyBindingJson();
            _gameInput.LoadBindingOverridesFromJson(overrides);
            Debug.Log($"Loading overrides: {overrides}");

            #region Camera

            // While a key is held, the lerp factor is deltaTime*3, and after release it is
            // deltaTime*8. At 60 fps (deltaTime about 0.0167) that closes about 5% of the gap per
            // frame while held and about 13% after release, so motion builds gently and stops
            // quickly.
            _gameInput.InGameMap.KbCameraMove.started += ctx => keyboardMovement.Magnitude = 3f;
            _gameInput.InGameMap.KbCameraMove.canceled += ctx => keyboardMovement.Magnitude = 8f;
            _gameInput.InGameMap.KbCameraRotate.started += ctx => rotationMovement.Magnitude = 3f;
            _gameInput.InGameMap.KbCameraRotate.canceled += ctx => rotationMovement.Magnitude = 8f;
            _gameInput.InGameMap.KbCameraVertical.started += ctx => verticalMovement.Magnitude = 3f;
            _gameInput.InGameMap.KbCameraVertical.canceled += ctx => verticalMovement.Magnitude = 8f;

            _gameInput.PhotoMode.KbCameraMove.started += ctx => keyboardPhotoModeMovement.Magnitude = 3f;
            _gameInput.PhotoMode.KbCameraMove.canceled += ctx => keyboardPhotoModeMovement.Magnitude = 8f;
            _gameInput.PhotoMode.KbCameraRotate.started += ctx => rotationPhotoMovement.Magnitude = 3f;
            _gameInput.PhotoMode.KbCameraRotate.canceled += ctx => rotationPhotoMovement.Magnitude = 8f;
            _gameInput.PhotoMode.KbCameraVertical.started += ctx => verticalPhotoMovement.Magnitude = 3f;
            _gameInput.PhotoMode.KbCameraVertical.canceled += ctx => verticalPhotoMovement.Magnitude = 8f;

            // Remembers where the first tap landed so the completion handler can measure drift.
            _gameInput.InGameMap.DoubleClick.started += ctx =>
            {
                _currentMouseTapPosition = MouseManager.Position;
            };

            _gameInput.InGameMap.DoubleClick.performed += ctx =>
            {
                // A double-click whose pointer moved more than 50 MouseManager.Position units
                // between start and completion is treated as two separate clicks.
                if (Vector2.Distance(_currentMouseTapPosition, MouseManager.Position) > 50)
                    return;

                // Clicks over UI are ignored, as are clicks when no camera raycaster exists,
                // because every later step depends on it.
                if (MouseManager.IsHoveringOverUI || CameraController.Raycast == null)
                    return;
                
                // Pixel picking reports what kind of object lies under the cursor, along with the
                // hit creature or placeable used by the branches below.
                PixelPickingManager.PickedKind kind = PixelPickingManager.TryGetPicked(
                    out Unity.Mathematics.float3 hitPos,
                    out DataModel.PlaceableRef hitPlaceable,
                    out CreatureBoardAsset hitCreature,
                    out Component hitComponent);

                // Prioritize the picked object under the cursor.
                if (kind == PixelPickingManager.PickedKind.CreatureBoardAsset)
                {
                    // A creature hit moves the camera to the creature's own position rather than
                    // to the clicked pixel.
                    CameraController.MoveToPosition(hitCreature.transform.position);
                    return;
                }

                if (kind == PixelPickingManager.PickedKind.Placeable)
                {
                    // Use a precise ray-physics hit against the exact placeable collider to yield an exact point.
                    if (CameraController.Raycast.GetRayPointOnPlaceable(out HitInfo preciseHit, hitPlaceable))
                    {
                        CameraController.MoveToPosition(preciseHit.point);
                        return;
                    }
                }

                // Fall back to coarse grid/terrain raycast selection.
                if (CameraController.Raycast.GetRayPoint(out HitInfo hitInfo, _moveToMask))
                {
                    CameraController.MoveToPosition(hitInfo.point);
                }
            };

            // Moves the build plane to the height of the point hit by the coarse raycast.
            _gameInput.InGameMap.DoubleClickAlt.performed += ctx =>
            {
                if (MouseManager.IsHoveringOverUI)
                    return;

                if (CameraController.Raycast.GetRayPoint(out HitInfo hitInfo, _moveToMask))
                {
                    BoardToolManager.BuildPlane.SetHeight(hitInfo.point.y);
                }
            };

            #endregion

            #region Tool Hotkeys

            // These fire whether or not an input field is active. Only ToggleBuildingMode and
            // GoBack check KeyInputEnabled.
            _gameInput.InGameMap.QuickTool1.performed += ctx => { OnToolHotKeyPush?.Invoke(1); };
            _gameInput.InGameMap.QuickTool2.performed += ctx => { OnToolHotKeyPush?.Invoke(2); };
            _gameInput.InGameMap.QuickTool3.performed += ctx => { OnToolHotKeyPush?.Invoke(3); };
            _gameInput.InGameMap.QuickTool4.performed += ctx => { OnToolHotKeyPush?.Invoke(4); };

            _gameInput.InGameMap.ToggleBuildingMode.performed += ctx =>
            {
                if (KeyInputEnabled())
                    OnBuildTogglePress?.Invoke();
            };

            _gameInput.General.GoBack.performed += ctx =>
            {
                if (KeyInputEnabled())
                    OnEscapePress?.Invoke();
            };

            #endregion

            // Each mouse button is set up with both its InGameMap action and its MouseMap action.
            MouseManager.LeftButton.Setup(_gameInput.InGameMap.MouseLeftButton, _gameInput.MouseMap.LMB);
            MouseManager.RightButton.Setup(_gameInput.InGameMap.MouseRightButton, _gameInput.MouseMap.RMB);
            MouseManager.MiddleButton.Setup(_gameInput.InGameMap.MouseMiddleButton, _gameInput.MouseMap.MMB);
            
            // The photo-mode toggle lives in the General map, while the double-click wrapper
            // listens to the PhotoMode map's DoubleClick.
            BtnEnablePhotoMode.Setup(_gameInput.General.PhotoModeToggle);
            ActEvLeftDoubleClick.Setup(_gameInput.PhotoMode.DoubleClick);
            

            // The group Setup calls read _gameInput, so they come after its creation. Being inside
            // the null check, they run only once, which keeps the wrappers from stacking handlers.
            Modifiers.Setup();
            CreatureControls.Setup();
            UIHotKeyControls.Setup();
            ToolControls.Setup();
            General.Setup();
        }

        base.Awake();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public static readonly Button BtnEnablePhotoMode = new Button();

    public static readonly ActionEvent ActEvLeftDoubleClick = new ActionEvent();

    /// <summary>
    /// Every frame, each dampener moves toward the current raw reading. In-game rotation reads a
    /// float, so only x is smoothed, whereas photo-mode rotation reads a Vector2 and smooths both
    /// axes.
    /// </summary>
    private void Update()
    {
        if (GameInput != null)
        {
            keyboardMovement.Update(GameInput.InGameMap.KbCameraMove.ReadValue<Vector2>());
            rotationMovement.Update(GameInput.InGameMap.KbCameraRotate.ReadValue<float>());
            verticalMovement.Update(GameInput.InGameMap.KbCameraVertical.ReadValue<float>());
            
            keyboardPhotoModeMovement.Update(GameInput.PhotoMode.KbCameraMove.ReadValue<Vector2>());
            rotationPhotoMovement.Update(GameInput.PhotoMode.KbCameraRotate.ReadValue<Vector2>());
            verticalPhotoMovement.Update(GameInput.PhotoMode.KbCameraVertical.ReadValue<float>());
        }
    }

    /// <summary>
    /// Returns 0 when either operand is zero. For example, (6, 3) gives 2, while both (6, 0) and
    /// (0, 5) give 0.
    /// </summary>
    public static float SafeDivide(float number, float number2)
    {
        if (number != 0 && number2 != 0)
        {
            return number / number2;
        }

        return 0;
    }

    /// <summary>
    /// Divides component by component, so a zero in one component does not affect the others. For
    /// example, (4, 6) / (2, 0) gives (2, 0).
    /// </summary>
    public static float2 SafeDivide(float2 number, float2 number2)
    {
        number.x = SafeDivide(number.x, number2.x);
        number.y = SafeDivide(number.y, number2.y);
        return number;
    }

    public static float3 SafeDivide(float3 number, float3 number2)
    {
        number.x = SafeDivide(number.x, number2.x);
        number.y = SafeDivide(number.y, number2.y);
        number.z = SafeDivide(number.z, number2.z);
        return number;
    }

    /// <summary>
    /// Divides by the frame's deltaTime to turn a per-frame amount into a per-second rate. A zero
    /// deltaTime, as happens when timeScale is 0, yields 0 instead of infinity.
    /// </summary>
    public static float SafeDeltaDivide(float number)
    {
        return SafeDivide(number, Time.deltaTime);
    }

    /// <summary>
    /// Applies the scalar deltaTime division to each component separately.
    /// </summary>
    public static float2 SafeDeltaDivide(float2 number)
    {
        number.x = SafeDeltaDivide(number.x);
        number.y = SafeDeltaDivide(number.y);
        return number;
    }

    public static float3 SafeDeltaDivide(float3 number)
    {
        number.x = SafeDeltaDivide(number.x);
        number.y = SafeDeltaDivide(number.y);
        number.z = SafeDeltaDivide(number.z);
        return number;
    }

    /// <summary>
    /// Moves a 2D value toward its target a little each frame, with a speed set by the magnitude,
    /// and snaps to the target once it is close enough.
    /// </summary>
    private class InputDampening
    {
        private float2 _value = float2.zero;
 
        public float2 Value => _value;
        
        private float _magnitude = 8f;

        public float Magnitude
        {
            set => _magnitude = value;
        }
        
        public void Update(float2 value)
        {
            // While typing, the value drops to zero at once rather than decaying, so keystrokes
            // never move the camera.
            if(MouseManager.IsInputFieldActive())
            {
                _value = float2.zero;
                return;
            }
            
            // math.lerp does not clamp its factor. If deltaTime*magnitude exceeds 1 (deltaTime
            // above 0.125 s at magnitude 8), the value steps past the target.
            _value = math.lerp(_value, value, Time.deltaTime * _magnitude);

            // Snaps once the value is within 0.05, so it reaches the target exactly instead of
            // only approaching it. For example, with a target of 1 and a current value of 0.96,
            // the gap is 0.04, so the value becomes 1.
            if (math.length(_value - value) < 0.05f)
                _value = value;
        }

        /// <summary>
        /// Scalar axes are carried in x with y set to 0, which is why the vertical properties read
        /// Value.x.
        /// </summary>
        public void Update(float value)
        {
            Update(new float2(value, 0));
        }
    }
}
