/*
 * Drives the board camera rig. A root transform moves on the y = 0 plane, a rotator child carries
 * height and yaw, a tilt transform carries pitch, and the camera's local offset and field of view
 * follow a zoom curve. Each LateUpdate checks whether player control must be limited and runs the
 * current state, which writes the shared _target and zoom values. It then applies zoom and any
 * timed move transitions, clamps _target to the play-area box and places the transforms. Mouse
 * buttons become CameraClickEvent broadcasts, both from per-frame polling and from tap callbacks,
 * and the nested RaycastHandler resolves the nearest usable hit under the mouse while skipping the
 * cut and hide volumes.
 */
using System;
using Bounce.Singletons;
using DataModel;
using Unity.Mathematics;
using UnityEngine;
using static BouncePhysics;
using System.IO;
using Bounce.Unmanaged;
using Unity.Collections;
using UnityEngine.InputSystem;
using CollisionFilter = Unity.Physics.CollisionFilter;
using RigidBody = Unity.Physics.RigidBody;
using PlayerFocusPoint = Runtime.Scripts.Board.Sync.PlayerFocusPoint;

/// <summary>
/// Singleton behaviour. Most static members return a neutral value when HasInstance is false, but
/// SetTarget, LookAtTarget, LookAtTargetXZ, SetHeight, PreviewCutsceneState,
/// TransitionToHeightAndSetCutPlane and Shaker read Instance directly, so they need a live
/// instance.
/// </summary>
public class CameraController : SimpleSingletonBehaviour<CameraController>
{
    [SerializeField] public ComputeShader CullingComputeShader;

    /// <summary>
    /// Keyed by ControlState. The four states are registered in OnSetupInternals and stepped once
    /// per frame from LateUpdate through _stateM.Update().
    /// </summary>
    private SimpleStateMachine<SimpleState, ControlState> _stateM =
        new SimpleStateMachine<SimpleState, ControlState>();

    [Header("ZOOM SETTINGS ::")] 
    [SerializeField] private float _mouseWheelSpeedMultiplier = 3f;

    /// <summary>
    /// Current zoom in 0..1, eased each frame toward _targetZoomLerpValue. Passed through
    /// _zoomCurve, it places the camera between _minZoomPos and _maxZoomPos and picks the field of
    /// view between _minFov and _maxFov.
    /// </summary>
    private float _zoomLerpValue = 0.5f;
    /// <summary>
    /// Zoom goal, kept in 0..1 by Mathf.Clamp01. Scroll up (positive y) lowers it: with the default
    /// multiplier of 3, a scroll reading of 0.05 takes 0.5 down to 0.35.
    /// </summary>
    private float _targetZoomLerpValue = 0.5f;

    [Header("LookAt")]
    [SerializeField] private AnimationCurve _lookAtCurve = new AnimationCurve();
    /// <summary>
    /// Seconds for LookAtControlState to blend to its target. Zero or less makes that state switch
    /// straight to manual control on its first update.
    /// </summary>
    [SerializeField] private float _lookAtTransitionTime = 1f;

    /// <summary>
    /// Upper bound in degrees for the tilt transform's X rotation, applied by ManualControlState
    /// together with _minTilt.
    /// </summary>
    [SerializeField] private float _maxTilt = 80f;
    [SerializeField] private float _minTilt = 40f;
    /// <summary>
    /// Written every frame by the states: 2 in AutoControlState and 17.5 in ManualControlState.
    /// </summary>
    private float _camLerpSpeed = 8f;
    private float _camLerpTargetSpeed = 2f;
    /// <summary>
    /// Yaw degrees per unit of viewport drag. A drag across the full screen width (delta 1) turns
    /// 180 degrees at the default. Stick input uses it scaled by 0.8.
    /// </summary>
    [SerializeField] private float _cameraRotationSpeed = 180f;

    private Vector3 _worldPos = Vector3.zero;

    /// <summary>
    /// State keys. PLAYER_CONTROL_LIMITED is entered automatically from LateUpdate whenever
    /// WhatPlayerControlIsAllowed reports less than Full.
    /// </summary>
    public enum ControlState
    {
        AUTOCONTROL,
        MANUALCONTROL,
        LOOKAT,
        PLAYER_CONTROL_LIMITED
    }
    
    /// <summary>
    /// Follows the auto target until the right or middle mouse button is pressed
    /// </summary>
    public class AutoControlState : SimpleState<CameraController>
    {
        /// <summary>
        /// Copy of the last auto target that was applied. _target is only overwritten when
        /// _autoTarget changes, so other writes to _target survive until the next change.
        /// </summary>
        private Vector3 _localAutoTarget;

        public AutoControlState(CameraController owner) : base("AutoControlState", owner)
        {
        }

        public override void Update()
        {
            _owner._camLerpTargetSpeed = 2f;

            // The first update after _autoTarget changes copies it into _target. Later frames
            // leave _target alone.
            if (_localAutoTarget != _owner._autoTarget)
            {
                _owner._target = _owner._autoTarget;
                _localAutoTarget = _owner._autoTarget;
            }
            
            // A right or middle press hands the camera to the player.
            if (Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
            {
                _owner._stateM.SwitchState(ControlState.MANUALCONTROL);
            }
        }
    }
    
    /// <summary>
    /// Same as AutoControlState but after a certain time it blends back to manual control
    /// </summary>
    public class LookAtControlState : SimpleState<CameraController>
    {
        private Vector3 _localAutoTarget;
        /// <summary>
        /// Normalised blend progress. It starts at 0 in Begin and grows by deltaTime /
        /// _lookAtTransitionTime each frame.
        /// </summary>
        private float _timer;
        private Vector3 _beginTarget;

        public LookAtControlState(CameraController owner) : base("LookAtControlState", owner)
        {
        }

        /// <summary>
        /// Records where the blend starts. Re-entering the state restarts from the current _target.
        /// </summary>
        public override void Begin()
        {
            _beginTarget = _owner._target;
            _timer = 0f;
        }

        public override void Update()
        {
            // The state exits on the frame after progress passes 1. With a 1 s transition at 60
            // fps that is about 61 updates, and the last blended frame samples the curve slightly
            // past 1.
            if (_owner._lookAtTransitionTime <= 0 || _timer > 1f)
            {
                _owner._stateM.SwitchState(ControlState.MANUALCONTROL);
                return;
            }
            else
            {
                _timer += Time.deltaTime / _owner._lookAtTransitionTime;
            }

            // The curve maps progress to a blend weight between the start and the auto target.
            // Height is then pinned to CameraHeight, so only x and z blend.
            _owner._target = Vector3.Lerp(_beginTarget, _owner._autoTarget, _owner._lookAtCurve.Evaluate(_timer));
            _owner._target.y = CameraHeight;
        }
    }

    /// <summary>
    /// Limits player's control of the camera in certain circumstances
    /// </summary>
    public class PlayerControlLimitedState : SimpleState<CameraController>
    {
        /// <summary>
        /// Camera pose captured when the state begins. It is used whenever no valid cutscene focus
        /// is driving the camera.
        /// </summary>
        private CutsceneData _cameraStateOnBegin;
        
        public PlayerControlLimitedState(CameraController owner) : base("CutsceneState", owner)
        {
        }

        public override void Begin()
        {
            if (HasInstance)
                _cameraStateOnBegin = Instance.GetCutsceneState();
        }

        public override void Update()
        {
            // Leaving happens here as soon as full control returns. Entering is decided in
            // LateUpdate.
            AllowedControl allowedControl = CameraController.WhatPlayerControlIsAllowed();
            if (allowedControl == AllowedControl.Full)
            {
                _owner._stateM.SwitchState(ControlState.MANUALCONTROL);
                return;
            }

            CutsceneData cutsceneData = GetCamState();
            // Position and zoom come from the cutscene data every frame, overriding any player
            // input.
            _owner._target = cutsceneData.Position;
            _owner._targetZoomLerpValue = cutsceneData.Zoom;

            // The root is placed directly, without easing. The y value here is overwritten later
            // by LateUpdate, which puts the root back on y = 0.
            _owner.transform.localPosition = _owner._target;

            // AllowedControl has only Full and None, and Full has already returned, so rotation,
            // tilt and rotator height are forced from the data whenever execution reaches this
            // point.
            if (allowedControl == AllowedControl.None)
            {
                _owner._camRotator.transform.localRotation = Quaternion.Euler(0, cutsceneData.RotationEuler, 0);
                _owner._tiltTransform.localRotation = Quaternion.Euler(cutsceneData.TiltEuler, 0, 0);
                _owner._camRotator.transform.localPosition = new Vector3(0, _owner._target.y, 0);
            }

            // Going through CameraHeight clamps negative heights to 0 and raises
            // OnGroundHeightChange. Zoom snaps to its target with no easing.
            CameraHeight = _owner._target.y;
            _owner._zoomLerpValue = _owner._targetZoomLerpValue;
        }

        /// <summary>
        /// Uses the live CutsceneFocus only when it is valid and, if a PlayMode exists, that
        /// PlayMode is in its Cutscene state. Otherwise it returns the snapshot taken in Begin.
        /// </summary>
        public CutsceneData GetCamState()
        {
            if (!CutsceneManager.CutsceneFocus.IsValid)
                return _cameraStateOnBegin;

            if (PlayMode.HasInstance)
            {
                if (!PlayMode.Instance.CurrentStateIs<PlayMode.Cutscene>())
                    return _cameraStateOnBegin;
            }

            return CutsceneManager.CutsceneFocus;
        }
    }

    /// <summary>
    /// Main player state
    /// </summary>
    public class ManualControlState : SimpleState<CameraController>
    {
        private Matrix4x4 _rotationMatrix;
        private Vector3 _rotationPoint;

        private Plane _plane = new Plane(Vector3.up, 0f);
        /// <summary>
        /// Query filter for the "Explorer" and "Explorer Props" layers. It is checked before the
        /// hide plane is moved after a height change.
        /// </summary>
        private CollisionFilter _explorerQuery;

        private const float _MANUALTIMEOUT = 0.33f;
        /// <summary>
        /// Seconds, in unscaled time, since the last pan or rotate input. Each such input resets it
        /// to 0.
        /// </summary>
        private float _timeout;

        private Vector3 delta;

        private Vector3 previousDeltaPos;

        /// <summary>
        /// Accumulated tilt in degrees, clamped to [_minTilt, _maxTilt]. It starts at 0, so the
        /// first rotate input snaps it up to _minTilt (40 by default).
        /// </summary>
        private float _tilt = 0f;

        public ManualControlState(CameraController owner) : base("ManualControlState", owner)
        {
            _explorerQuery = BouncePhysicsLayers.GetQueryFilterByLayerNames("Explorer", "Explorer Props");
        }

        /// <summary>
        /// Sets up AlignedDelta once. Its projection intersects the mouse ray with a vertical plane
        /// through the rotator that faces the rotator's forward, so drags under the vertical
        /// modifier yield world deltas that include height.
        /// </summary>
        public override void Begin()
        {
            if (!_owner.AlignedDelta.HasCamera)
            {
                _owner.AlignedDelta.Setup(CameraController.GetCamera(),
                (Ray ray, ref float3 position) =>
                {
                    var p = new Plane(Forward, ControllerPosition);
                    p.Raycast(ray, out var enter);
                    var point = ray.GetPoint(enter);
                    position = point;
                    return point;
                });
            }
            
            base.Begin();
        }

        public override void Update()
        {
            // In the editor, GameSettings.NativeScreenSize is refreshed every frame from the
            // current screen size.
            if (Application.isEditor)
                GameSettings.NativeScreenSize = new int2(Screen.width, Screen.height);
            
            // Don't handle any camera move when the board tool requests to control it
            if (BoardToolManager.CurrentTool.HandleCameraMovement())
                return;

            float2 cameraMove = ControllerManager.CameraMove;

            //Move Camera
            _owner._camLerpTargetSpeed = 17.5f;

            // Pan speed grows with zoom. The curved zoom value picks between 8 and 30 units per
            // second; a curved value of 0.5 gives 19.
            float speed = Mathf.Lerp(8f, 30f, _owner._zoomCurve.Evaluate(_owner._zoomLerpValue));

            bool inputFieldFoundActive = MouseManager.IsInputFieldActive();

            // Axis input is ignored while a text field is active, so typing does not move the
            // camera.
            if (!inputFieldFoundActive)
            {
                // The dedicated vertical axis changes height by up to 10 units per second.
                float height = CameraHeight + ControllerManager.CameraVerticalMovement * Time.deltaTime * 10;

                // Free floating mod
                if (!ControllerManager.Modifiers.BtnVerticalMod.IsDown)
                {
                    _owner._target += Right * cameraMove.x * Time.deltaTime * speed;
                    _owner._target += Forward * cameraMove.y * Time.deltaTime * speed;
                }
                else
                {
                    height = CameraHeight + cameraMove.y * Time.deltaTime * 10;
                }

                // Only a real height change is applied. The CameraHeight setter clamps to 0 and
                // raises OnGroundHeightChange.
                if (height != CameraHeight)
                {
                    var hpos = _owner._camRotator.transform.position;
                    // The probe point sits 0.05 below the rotator.
                    hpos.y -= 0.05f;

                    CameraHeight = height;

                    // With auto-hide on, the hide plane is moved to the height found at the probe
                    // point only when a small box check there touches no Explorer body.
                    // FindAndSetHidePlaneHeightAtLocation also respects HidePlaneLocked.
                    if (_owner._autoHideOnRootMove && !BouncePhysics.CheckBox(hpos,
                                        Vector3.one * 0.24f,
                                        Quaternion.identity, _explorerQuery))
                        FindAndSetHidePlaneHeightAtLocation(hpos);

                }

				// The ground height is sent to shaders on every frame without an active input
				// field, whether or not it changed.
				Shader.SetGlobalFloat("G_FloorBuildHeight", _owner._cameraGroundHeight);

            }


            //Rotate Camera

            if (MouseManager.RightButton.IsDown() && !ControllerManager.Modifiers.BtnRotationMod.IsDown)
            {
                // With the vertical modifier, the AlignedDelta world delta is used: its x and z
                // move the target and its y lowers or raises the height.
                if (ControllerManager.Modifiers.BtnVerticalMod.IsDown)
                {
                    var delta = _owner.AlignedDelta.Delta;
                    
                    _owner._target -= new Vector3(delta.x, 0, delta.z);
                    CameraHeight -= delta.y;
                }
                else
                {
                    // The target moves opposite to the mouse's ground-plane delta.
                    _owner._target -= MouseManager.groundDelta;
                    _timeout = 0f;
               
                    // Deltas shorter than 0.01 (squared 0.0001) do not count, so holding the right
                    // button still does not report IsPanning.
                    if (MouseManager.groundDelta.sqrMagnitude > 0.0001f)
                        _owner._isPanning = true;
                }
            }

            // _isPanning is only cleared on release. It stays true for the rest of a drag even if
            // the mouse stops.
            if (MouseManager.RightButton.WasReleased())
                _owner._isPanning = false;
            
            CheckForCamRotation();

            _timeout += Time.unscaledDeltaTime;
        }

        public void CheckForCamRotation()
        {
            var rotationMove = (float2) ControllerManager.CameraRotate;
            
            // Reset each frame, then set again only by rotate input below.
            _owner._isRotating = false;
            
            // && binds tighter than ||, so this reads as: middle button held, or right button held
            // with the rotation modifier.
            if (MouseManager.MiddleButton.IsDown() || MouseManager.RightButton.IsDown() && ControllerManager.Modifiers.BtnRotationMod.IsDown)
            {
                var viewportDelta = MouseManager.ViewPortDelta;
                
                // Transform.Rotate defaults to local space. Because the rotator only carries yaw,
                // this turns the heading. A 0.1 viewport drag turns 18 degrees at the default
                // speed.
                _owner._camRotator.Rotate(Vector3.up, viewportDelta.x * _owner._cameraRotationSpeed);
                _timeout = 0f;
                
                // A vertical drag of 0.1 viewport height changes tilt by 18 degrees. Dragging up
                // reduces tilt, and the clamp keeps it within the serialized range.
                _tilt -= viewportDelta.y * 180;
                _tilt = Mathf.Clamp(_tilt, _owner._minTilt, _owner._maxTilt);

                _owner._tiltTransform.localEulerAngles = new Vector3(_tilt, 0, 0);
                _owner._isRotating = true;
            }

            // Constant true, so stick x is always negated before rotating.
            var isCameraInverted = true;

            if (!MouseManager.IsInputFieldActive())
            {
                if (rotationMove.x != 0.0f || rotationMove.y != 0.0f)
                {
                    // At full deflection with the default speed this turns 144 degrees per second
                    // (180 × 0.8). Tilt changes by up to 180 degrees per second.
                    _owner._camRotator.Rotate(Vector3.up, (isCameraInverted ? -rotationMove.x : rotationMove.x) * Time.deltaTime * _owner._cameraRotationSpeed * 0.8f);
                    _tilt -= rotationMove.y * Time.deltaTime * 180;

                    _tilt = Mathf.Clamp(_tilt, _owner._minTilt, _owner._maxTilt);
                    _owner._tiltTransform.localEulerAngles = new Vector3(_tilt, 0, 0);

                    _timeout = 0f;

                    // IsRotating is raised from the raw rotate value, not the processed one.
                    if (ControllerManager.CameraRotateRaw.sqrMagnitude > 0f)
                        _owner._isRotating = true;
                }
            }
        }
    }

    /// <summary>
    /// Snapshot of one mouse button event: screen position, camera ray, point on the y = 0 ground
    /// plane, build-plane point, UI hover flag, held duration and interaction kind.
    /// </summary>
    public struct CameraClickEvent
    {
        public int buttonID;
        public Vector2 position;
        public Ray ray;
        public Vector3 groundDelta;
        /// <summary>
        /// Distance along the ray to the ground plane, exactly as Plane.Raycast reported it. The
        /// hit result is not checked.
        /// </summary>
        public float groundPlaneDistance;
        public Vector3 groundPlanePoint;
        public bool isHoveringOverUI;
        public float clickTime;
        public Vector3 buildPlanePoint;
        
        /// <summary>
        /// True only for TAP, not for MULTI_TAP or the polled kinds.
        /// </summary>
        public bool isClick => interactionType == ClickEventInteraction.TAP;
        public ClickEventInteraction interactionType;


        public CameraClickEvent(int buttonID, Vector2 position, Ray ray, Vector3 groundDelta, float groundPlaneDistance,
            Vector3 groundPlanePoint, bool isHoveringOverUI, ClickEventInteraction interactionType, float clickTime,
            Vector3 buildPlanePoint)
        {
            this.buttonID = buttonID;
            this.position = position;
            this.ray = ray;
            this.groundDelta = groundDelta;
            this.groundPlaneDistance = groundPlaneDistance;
            this.groundPlanePoint = groundPlanePoint;
            this.isHoveringOverUI = isHoveringOverUI;
            this.interactionType = interactionType;
            this.clickTime = clickTime;
            this.buildPlanePoint = buildPlanePoint;
        }
    }

    [Header("CAMERA POINT TRANSITION :: ")] 
    [SerializeField] private float _cameraPointTransitionDuration = 1f;
    /// <summary>
    /// Timed interpolation between two points. The owner calls Update once per frame until HasEnded
    /// and then discards the object.
    /// </summary>
    public class CameraMoveRobot
    {
        private float3 _startPos;
        private float3 _endPos;
        private float _timer;
        private float _duration = 1f;

        public bool HasEnded { get; private set; }

        /// <summary>
        /// When true, the owner writes the interpolated y into the hide plane. When false, the
        /// robot only keeps time.
        /// </summary>
        public bool MoveCutPlane { get; private set; }

        public CameraMoveRobot(float3 startPos, float3 endPos, float duration, bool moveCutPlane)
        {
            _startPos = startPos;
            _endPos = endPos;
            _duration = duration;
            MoveCutPlane = moveCutPlane;
        }
        
        /// <summary>
        /// The curve is sampled at elapsed seconds, not at a 0..1 fraction. With a 2 s duration the
        /// final sample is curve(2).
        /// </summary>
        public float3 Update(AnimationCurve curve)
        {
            _timer += Time.deltaTime;
            // The timer is clamped so the last frame lands exactly on the duration. HasEnded
            // becomes true, and the final value is still returned on that frame.
            if (_timer >= _duration)
            {
                _timer = _duration;
                HasEnded = true;
            }

            return math.lerp(_startPos, _endPos, curve.Evaluate(_timer));
        }
        
        
    }

    /// <summary>
    /// Stack-only hit record, as required for a ref struct. It cannot be stored in fields of
    /// ordinary classes.
    /// </summary>
    public readonly ref struct CamHit
    {
        public readonly float3 point;
        public readonly float3 normal;
        public readonly float distance;

        public CamHit(float3 pos, float3 norm, float dist)
        {
            point = pos;
            normal = norm;
            distance = dist;
        }
    }

    [Header("MOUSE EVENTS ::")]
    private float _clickThreshold = 0.35f;
    private float _clickMagnitudeThreshold = 22f;
    /// <summary>
    /// Horizontal plane at y = 0 that click events are projected onto.
    /// </summary>
    private Plane _groundPlane = new Plane(Vector3.up, 0f);
    /// <summary>
    /// Map-space location of the root. LateUpdate refreshes it only after the root moves more than
    /// 0.66 map units from it.
    /// </summary>
    private Vector2 _currentReferenceTileLocation = new Vector2(0, 0);

    /// <summary>
    /// Normalised mouse position from the previous frame, used by CalculateScreenSpaceDelta.
    /// </summary>
    private Vector2 _prevSpaceDelta = Vector2.zero;
    
    private Vector3 _prevLocation = Vector3.zero;
    private float[] mouseDownTimer = new float[3];
    private Vector2[] mouseMoveAmount = new Vector2[] {
        Vector2.zero, 
        Vector2.zero, 
        Vector2.zero
    };

    /// <summary>
    /// DOWN, UP and WHILE_DOWN come from per-frame polling in CheckButtonForEvent. TAP and
    /// MULTI_TAP come from the button callbacks. NONE suppresses the event in
    /// ProcessButtonForEvent.
    /// </summary>
    public enum ClickEventInteraction
    {
        NONE,
        TAP,
        MULTI_TAP,
        DOWN,
        UP,
        WHILE_DOWN,
        HOLD_START,
        HOLD_END
    }

    /// <summary>
    /// Raised on every pressed, held and released frame of the three buttons and on each tap. Each
    /// call carries a new struct.
    /// </summary>
    public event System.Action<CameraClickEvent> OnCameraClick;

    /// <summary>
    /// Radius of the overlap sphere around the root in UpdateGroundHeight.
    /// </summary>
    private float _searchRadius = 3;

    private Collider[] _creaturesInArea = new Collider[50];
    /// <summary>
    /// Persistent native buffers of 50 entries, allocated in OnInstanceSetup and disposed in
    /// OnInstanceDestroy.
    /// </summary>
    private NativeArray<HitInfo> _creaturesInAreaHits;
    private NativeArray<RigidBody> _creaturesInAreaBodies;
    
    private CreatureBoardAsset[] _creatureBoardAssets = new CreatureBoardAsset[50];
    private float[] _creatureDistance = new float[50];
    [SerializeField] private SerializableCollisionQueryFilter _creatureLayer;

    /// <summary>
    /// False when no instance exists. Set by ManualControlState.CheckForCamRotation.
    /// </summary>
    public static bool IsRotating => HasInstance ? Instance._isRotating : false;

    public static bool IsPanning => HasInstance ? Instance._isPanning : false;

    /// <summary>
    /// Reports AUTOCONTROL when no instance exists.
    /// </summary>
    public ControlState CurrentState => HasInstance 
        ? _stateM.CurrentState 
        : ControlState.AUTOCONTROL;
    
    [Header("Gameplay Toggles")] 
    [SerializeField] private bool _autoHideOnRootMove = false;

    [Header("BuildLimitations")]
    [SerializeField] private BoardMatManager _boardMatt;
    
    #region Public Methods
    public static void SetCameraLayerMask(LayerMask mask)
    {
        if (HasInstance)
            GetCamera().cullingMask = mask;
    }

    /// <summary>
    /// Returns an empty mask when no instance exists.
    /// </summary>
    public static LayerMask GetCameraLayerMask()
    {
        if (HasInstance)
            return GetCamera().cullingMask;
        return (LayerMask) 0;
    }

    public static TS_CameraShaker Shaker => Instance._shaker;

    /// <summary>
    /// Reports 1 (fully zoomed out) when no instance exists.
    /// </summary>
    public static float ZoomLerpValue => HasInstance ? Instance._zoomLerpValue : 1f;

    public WaterPlane WaterPlane => waterPlane;

    /// <summary>
    /// Passed into the RaycastHandler created in Awake.
    /// </summary>
    [SerializeField] private SerializableCollisionQueryFilter _tileQuery;
    [SerializeField] private SerializableCollisionQueryFilter _explorerQuery;

    /// <summary>
    /// Only used to draw the debug ray in OnDrawGizmos.
    /// </summary>
    [ SerializeField ] private SerializableCollisionQueryFilter _testQuery;
    
    /// <summary>
    /// Owns two persistent 1000-entry native buffers that every query reuses. OnInstanceDestroy
    /// disposes it. All queries start from the mouse ray of the instance camera unless a ray or
    /// camera is given, and all use a 500-unit range.
    /// </summary>
    public class RaycastHandler : IDisposable
    {
        private CollisionFilter _tileQuery;
        private CollisionFilter _explorerQuery;
        private NativeArray<HitInfo> _rayHitBuffer = new NativeArray<HitInfo>(1000, Allocator.Persistent);
        private NativeArray<RigidBody> _rayHitBodies = new NativeArray<RigidBody>(1000, Allocator.Persistent);
        
        public RaycastHandler(CollisionFilter tileQuery, CollisionFilter explorerQuery)
        {
            _tileQuery = tileQuery;
            _explorerQuery = explorerQuery;
        }

        public void Dispose()
        {
            _rayHitBuffer.Dispose();
            _rayHitBodies.Dispose();
        }

        private readonly CollisionFilter _tilesAndPropsFilter = BouncePhysicsLayers.GetQueryFilterByLayerNames("Tile", "Props");
        /// <summary>
        /// Same as the filtered overload, using the query-all filter.
        /// </summary>
        public bool GetRayPoint(out HitInfo hitPoint)
        {
            return GetRayPoint(out hitPoint, BouncePhysicsLayers.QueryAll);
        }

        public bool GetRayPoint(out HitInfo hitPoint, CollisionFilter filter)
        {
            var hitCount = BouncePhysics.RaycastNonAlloc(GetCameraRay(), _rayHitBuffer, 500.0f, filter);
            var distance = 500.0f;
            return GetRayPointCommon(in distance, in hitCount, _rayHitBuffer, out hitPoint);
        }

        /// <summary>
        /// Limited to the Tile and Props layers. The placeable's unsafe pointer is passed through
        /// to the raycast call.
        /// </summary>
        public unsafe bool GetRayPointOnPlaceable(out HitInfo hitPoint, PlaceableRef placeableRef)
        {
            var hitCount = BouncePhysics.RaycastNonAlloc(GetCameraRay(), _rayHitBuffer, 500.0f, _tilesAndPropsFilter, placeableRef.GetUnsafePtr());
            var distance = 500.0f;
            return GetRayPointCommon(in distance, in hitCount, _rayHitBuffer, out hitPoint);
        }

        /// <summary>
        /// Sphere cast of the given radius. A supplied camera replaces the controller camera as the
        /// source of the mouse ray.
        /// </summary>
        public bool GetRayPoint(out HitInfo hitPoint, CollisionFilter filter, float radius, Camera cam = null)
        {
            var ray = GetCameraRay();
            
            if (cam != null)
                ray = cam.ScreenPointToRay(MouseManager.Position);
            
            var distance = 500.0f;
            var hitCount = BouncePhysics.SphereCastNonAlloc(ray, radius, _rayHitBuffer, distance, filter);
            return GetRayPointCommon(in distance, in hitCount, _rayHitBuffer, out hitPoint);
        }

        public bool GetRayPoint(Ray ray, out HitInfo hitPoint, CollisionFilter filter, float radius = 0f)
        {
            var distance = 500.0f;
            var hitCount = BouncePhysics.SphereCastNonAlloc(ray, radius, _rayHitBuffer, distance, filter);
            
            return GetRayPointCommon(in distance, in hitCount, _rayHitBuffer, out hitPoint);
        }

        
        /// <summary>
        /// Picks the nearest qualifying hit among the first hitCount entries. A hit on a body whose
        /// POI is the BoardMatManager qualifies on distance alone, and ties go to the later entry.
        /// Any other hit must lie outside the cut volume, be pickable, have its target outside the
        /// hide volume, be visible and be strictly nearer. Example: mat at 12 and a visible prop at
        /// 8 gives the prop; if the prop sits inside the cut box, the mat at 12 wins.
        /// </summary>
        private static bool GetRayPointCommon(in float distance, in int hitCount, NativeArray<HitInfo> hitBuffer, out HitInfo hitPoint)
        {
            var lastDistance = distance;
            var newHit = new HitInfo();
            var didHit = false;
            
            for (int i = 0; i < hitCount; i++)
            {
                var hit = hitBuffer[i];
                // The ?. means a hit without a physics body skips the mat check and goes on to the
                // general test.
                if (hit.GetPhysicsBody()?.POI is BoardMatManager)
                {
                    if (hit.distance <= lastDistance)
                    {
                        lastDistance = hit.distance;
                        newHit = hit;
                        didHit = true;
                    }
                }
            
                if (!CameraController.IsInsideCutoutVolume(hit.point) &&
                    hit.GetDidHitPickable() && !CameraController.IsInsideHideVolume(hit.GetTargetPosition()) 
                    && lastDistance > hit.distance && hit.GetTargetIsVisible())
                {
                    lastDistance = hit.distance;
                    newHit = hit;
                    didHit = true;
                }

            }

            // The chosen point is clamped into the play-area box. With no hit, the default HitInfo
            // is returned.
            hitPoint = didHit 
                ? ClampHitInfoToPlayAreaLimitedValue(ref newHit) 
                : new HitInfo();
            
            return didHit;
        }

        /// <summary>
        /// Takes the nearest hit outside both volumes, then succeeds only if the clamped hit has a
        /// target. If the nearest hit has no target, the result is false even when a farther hit
        /// has one.
        /// </summary>
        public bool FindFirstPhysicalObject(CollisionFilter filter, out HitInfo hitOut)
        {
            var newHit = new HitInfo();
            var distance = 500.0f;
            var didHit = false;
            
            var hitCount = BouncePhysics.RaycastNonAlloc(GetCameraRay(), _rayHitBuffer, distance, filter);

            for (int i = 0; i < hitCount; i++)
            {
                var hit = _rayHitBuffer[i];

                if (CameraController.IsInsideCutoutVolume(hit.point) || 
                    CameraController.IsInsideHideVolume(hit.GetTargetPosition()))
                    continue;

                if (hit.distance <= distance)
                {
                    distance = hit.distance;
                    newHit = hit;
                    didHit = true;
                }
            }

            if (didHit)
            {
                hitOut = ClampHitInfoToPlayAreaLimitedValue(ref newHit);
                return hitOut.HasTarget();
            }
            
            hitOut = new HitInfo();
            return false;
        }
        
        /// <summary>
        /// Like FindFirstPhysicalObject, but it also reads the rigid body for each hit so that tile
        /// hits can be filtered separately.
        /// </summary>
        public bool FindFirstInteractable(CollisionFilter filter, out HitInfo hitOut)
        {
            var newHit = new HitInfo();
            var distance = 500.0f;
            var didHit = false;

            var hitCount = BouncePhysics.RaycastNonAlloc(GetCameraRay(), _rayHitBuffer, _rayHitBodies, distance, filter);

            for (int i = 0; i < hitCount; i++)
            {
                var hit = _rayHitBuffer[i];
                
                if (CameraController.IsInsideHideVolume(hit.GetTargetPosition()))
                    continue;

                var hitBody = _rayHitBodies[i];
                
                // A hit counts as a tile when its collider's BelongsTo equals the tile filter's
                // CollidesWith exactly. Such hits are skipped when their target is inside the cut
                // volume. Other hits are only excluded by the hide volume.
                if(hitBody.Collider.IsCreated && (hitBody.Collider.Value.Filter.BelongsTo == _tileQuery.CollidesWith && IsInsideCutoutVolume(hit.GetTargetPosition())))
                    continue;
                
                if (hit.distance <= distance)
                {
                    distance = hit.distance;
                    newHit = hit;
                    didHit = true;
                }
            }

            if (didHit)
            {
                hitOut = ClampHitInfoToPlayAreaLimitedValue(ref newHit);
                return hitOut.HasTarget();
            }

            hitOut = new HitInfo();
            return false;
        }

        /// <summary>
        /// Sweeps a box with the bounds' extents from center + startOffset along dir. Accepted hits
        /// must be outside the cut volume and have a body that is outside the hide volume and whose
        /// CreatureBoardAsset is visible. distance shrinks to each accepted hit, so later hits must
        /// be strictly nearer.
        /// </summary>
        public bool BoxCast(out HitInfo hitPoint, Bounds bound, Vector3 dir, Vector3 startOffset, CollisionFilter filter, float distance = 500.0f, bool clampToPlayArea = true)
        {
            hitPoint = new HitInfo();

            var hitCount =
                BouncePhysics.BoxCastNonAlloc(bound.center + startOffset, 
                    bound.extents, dir, _rayHitBuffer, Quaternion.identity, distance, filter);

            bool didHit = false;

            for (var i = 0; i < hitCount; i++)
            {
                var hit = _rayHitBuffer[i];

                if (CameraController.IsInsideCutoutVolume(hit.point))
                    continue;
                
                var physicalBody = hit.GetPhysicsBody();
                
                // GetComponent<CreatureBoardAsset>() is dereferenced, so every body this filter
                // can hit must carry that component.
                if (physicalBody == null || CameraController.IsInsideHideVolume(physicalBody.Position) ||
                    !physicalBody.GetComponent<CreatureBoardAsset>().IsVisible || distance <= hit.distance) continue;
                
                distance = hit.distance;
                hitPoint = hit;

                hitPoint.point = ClampToPlayAreaLimitedValue(hitPoint.point);

                didHit = true;

            }

            if (didHit)
            {
                if(clampToPlayArea)
                    hitPoint.point = ClampToPlayAreaLimitedValue(hitPoint.point);
            }

            return didHit;
        }

    }

    public enum AllowedControl
    {
        Full,
        None
    }

    /// <summary>
    /// The cut volume is the world bounds of _occluderBox. Always false without an instance.
    /// </summary>
    public static bool IsInsideCutoutVolume(Vector3 point)
    {
        if (!HasInstance) return false;

        return Instance._occluderBox.WorldBounds.Contains(point);
    }

    /// <summary>
    /// The hide volume is the world bounds of the trigger occluder. Always false without an
    /// instance.
    /// </summary>
    public static bool IsInsideHideVolume(Vector3 point)
    {
        if (!HasInstance) return false;

        return Instance._triggerBox.GetWorldBounds().Contains(point);
    }

    public static Bounds GetHideVolumeBounds()
    {
        if (!HasInstance) return new Bounds();
        return Instance._triggerBox.GetWorldBounds();
    }

    public static void EnableCamCircleIndicator(bool value)
    {
        if (!HasInstance)
            return;

        Instance.circleIndicator.SetActive(value);
    }

    [Header("Indicator")]
    [SerializeField] private GameObject circleIndicator;

    /// <summary>
    /// Raises the static OnCutBoxChange with the resulting Active state.
    /// </summary>
    public void ToggleCutBox(bool value)
    {
        _occluderBox.Active = value;
        OnCutBoxChange?.Invoke(_occluderBox.Active);
    }

    [Header("Water")]
    [SerializeField] private WaterPlane waterPlane;

    public static event System.Action<bool> OnCutBoxChange;
    /// <summary>
    /// When true, FindAndSetHidePlaneHeightAtLocation does nothing, and transitions from
    /// MoveToPosition leave the hide plane alone unless forced. SetHidePlaneHeight ignores it.
    /// </summary>
    public static bool HidePlaneLocked;

    /// <summary>
    /// Returns 0 when there is no instance or no trigger box.
    /// </summary>
    public static float HidePlaneHeight
    {
        get
        {
            if (HasInstance && Instance._triggerBox != null)
                return Instance._triggerBox.Height;
            return 0;
        }
    }

    public static void SetHidePlaneSize(float2 size)
    {
        if (HasInstance && Instance._triggerBox != null)
            Instance._triggerBox.SetSize(size);
    }

    public static void SetHidePlaneSizeToDefault()
    {
        if (HasInstance && Instance._triggerBox != null)
            Instance._triggerBox.SetToDefaultSize();
    }

    public static GameObject CameraLight
    {
        get
        {
            if (HasInstance)
                return Instance._buildLight;
            return null;
        }
    }

    public static bool InInsideCutoutVolume(Vector3 point)
    {
        if (!HasInstance) return false;

        return Instance._occluderBox.WorldBounds.Contains(point);
    }

    /// <summary>
    /// OnGroundHeightChange fires from the CameraHeight setter. OnHideHeightChange fires from
    /// SetHidePlaneHeight and FindAndSetHidePlaneHeightAtLocation.
    /// </summary>
    public event Action<float> OnGroundHeightChange;
    public event Action<float> OnCutoutHeightChange;
    public event Action<float> OnHideHeightChange;

    [Header(":: CAMERA SHAKER ::")] 
    [SerializeField] 
    private TS_CameraShaker _shaker;
    
    [Header(":: OCCLUDER BOX ::")] 
    [SerializeField]
    private CutVolume _occluderBox;
    
    [Header(":: TRIGGER OCCLUDER BOX ::")]
    [SerializeField] private CameraTriggerOccluder _triggerBox;
    
    /// <summary>
    /// Local camera positions at zoom 0 and zoom 1. LateUpdate interpolates between them using
    /// _zoomCurve.
    /// </summary>
    [SerializeField] private Vector3 _minZoomPos;
    [SerializeField] private Vector3 _maxZoomPos;
    [SerializeField] private AnimationCurve _zoomCurve;

    /// <summary>
    /// Pitch pivot. Its local X rotation is the tilt.
    /// </summary>
    [SerializeField] private Transform _tiltTransform;
    
    [SerializeField] private float _minFov;
    [SerializeField] private float _maxFov;

    [SerializeField] private ScreengrabThumbnail _screenGrabObject;

    /// <summary>
    /// Sets the hide plane height and notifies listeners, regardless of HidePlaneLocked.
    /// </summary>
    public static void SetHidePlaneHeight(float height)
    {
        if (!HasInstance) return;

        Instance._triggerBox.SetHeight(height);
        
        Instance.OnHideHeightChange?.Invoke(height);
    }

    /// <summary>
    /// Samples the trigger box's height at pos and applies it. It does nothing without an instance
    /// or while HidePlaneLocked is set.
    /// </summary>
    public static void FindAndSetHidePlaneHeightAtLocation(Vector3 pos)
    {
        if (!HasInstance)
             return;

        if (HidePlaneLocked)
            return;

        var height = Instance._triggerBox.FindHeightAtPosition(pos);
        
        Instance._triggerBox.SetHeight(height);
        
        Instance.OnHideHeightChange?.Invoke(height);
    }

    public static float FindHidePlaneHeightAtLocation(Vector3 pos)
    {
        return HasInstance ? Instance._triggerBox.FindHeightAtPosition(pos) : 0f;
    }
    /// <summary>
    /// Writes the ground height field directly, bypassing the clamp to 0 and OnGroundHeightChange.
    /// Requires an instance.
    /// </summary>
    public static void SetHeight(float hight)
    {
        Instance._cameraGroundHeight = hight;
    }

    /// <summary>
    /// A point outside _boardPlayAreaLimiter moves to the nearest point of the box. The default box
    /// is centred at (0, 15, 0) with size 30, so it spans -15..15 in x and z and 0..30 in y; (20,
    /// 5, 0) becomes (15, 5, 0).
    /// </summary>
    private static Vector3 ClampToPlayAreaLimitedValue(Vector3 value)
    {
        if (HasInstance)
        {
            if (!Instance._boardPlayAreaLimiter.Contains(value))
            {
                value = Instance._boardPlayAreaLimiter.ClosestPoint(value);
            }
        }
        
        return value;
    }

    /// <summary>
    /// Rebuilds the HitInfo with the clamped point. Distance, normal, entity, body index and
    /// collider key are kept.
    /// </summary>
    private static HitInfo ClampHitInfoToPlayAreaLimitedValue(ref HitInfo hitInfo)
    {
        return new HitInfo((float3) ClampToPlayAreaLimitedValue(hitInfo.point), hitInfo.distance, hitInfo.normal,
            hitInfo.Entity, hitInfo.RigidBodyIndex, hitInfo.ColliderKey);
    }
    
    public static bool InInsidePlayAreaLimiter(Vector3 value)
    {
        return !HasInstance || Instance._boardPlayAreaLimiter.Contains(value);
    }
    
    /// <summary>
    /// Both boxes are axis-aligned, so containing the min and max corners means the whole bounds is
    /// inside. Without an instance the answer is true.
    /// </summary>
    public static bool InInsidePlayAreaLimiter(Bounds value)
    {
        return !HasInstance || Instance._boardPlayAreaLimiter.Contains(value.min) &&  Instance._boardPlayAreaLimiter.Contains(value.max);
    }

    [Header("SETUP ::")]
    
                     [SerializeField] private new Camera _camera;
    
    [SerializeField] private Transform _camTransform;
    [SerializeField] private Transform _camRotator;

    /// <summary>
    /// Height of the camera pivot above the ground plane. It is copied into _target.y each frame
    /// that control is not limited.
    /// </summary>
    private float _cameraGroundHeight;

    [SerializeField] private AnimationCurve _cameraLerpAccelerationCurve;
    
    /// <summary>
    /// Desired pivot position, written by the states, the transition robots and the Position
    /// setter. LateUpdate clamps it, then sends x and z to the root and y to the rotator.
    /// </summary>
    private Vector3 _target;
    /// <summary>
    /// Goal set by SetTarget and the LookAt methods. It is consumed by AutoControlState and
    /// LookAtControlState.
    /// </summary>
    private Vector3 _autoTarget;

    private bool _isRotating = false;
    private bool _isPanning = false;

    private float _focusDistanceTarget;
    private Vector2 _screenSpaceDelta;
    /// <summary>
    /// Spawned under the camera transform when the connection manager enters a room.
    /// </summary>
    private PlayerFocusPoint _playerFocusPoint;

    [SerializeField] private GameObject _buildLight;

    /// <summary>
    /// Right and Forward come from the yaw-only rotator, so they stay horizontal. World axes are
    /// used without an instance.
    /// </summary>
    public static Vector3 Right => HasInstance ? Instance._camRotator.right : Vector3.right;

    public static Vector3 Forward => HasInstance ? Instance._camRotator.forward : Vector3.forward;

    [SerializeField] private AnimationCurve _cameraPointTransitionCurve;

    /// <summary>
    /// Active position transition; null when idle. _heightMoveRobot runs alongside it for the hide
    /// plane.
    /// </summary>
    private CameraMoveRobot _cameraMoveRobot;
    private CameraMoveRobot _heightMoveRobot;
    
    /// <summary>
    /// Null without an instance, so callers must check before querying.
    /// </summary>
    public static RaycastHandler Raycast => !HasInstance ? null : Instance._raycast;
    RaycastHandler _raycast;
    [SerializeField] private Bounds _boardPlayAreaLimiter = new Bounds(new Vector3(0, 15f, 0), new Vector3(30, 30f, 30));

    
    /// <summary>
    /// Set up in ManualControlState.Begin and advanced at the end of every LateUpdate.
    /// </summary>
    private MouseManager.DeltaWorldCalc AlignedDelta = new MouseManager.DeltaWorldCalc();

    /// <summary>
    /// With a transition, two robots start. One moves _target from its current value to pos. The
    /// other eases from the trigger box's current local y to the hide-plane height found at pos,
    /// and writes the plane only if moveCutPlane. Without a transition, target and height jump at
    /// once, and the plane moves only when forced and unlocked.
    /// </summary>
    public static void MoveToPosition(Vector3 pos, bool transition = true, bool forceMoveCutPlane = false)
    {
        if (!HasInstance)
            return;
        
        if (transition)
        {
            // On the transition path, forcing overrides the lock.
            var moveCutPlane = forceMoveCutPlane || !HidePlaneLocked;

            var cutHeight = Instance._triggerBox.FindHeightAtPosition(pos);
            
            // Starting a new move replaces any robots still running.
            Instance._cameraMoveRobot = new CameraMoveRobot(Instance._target, pos, Instance._cameraPointTransitionDuration, false);
            Instance._heightMoveRobot = new CameraMoveRobot(new float3(0, Instance._triggerBox.transform.localPosition.y,0), new float3(0, cutHeight, 0), Instance._cameraPointTransitionDuration, moveCutPlane);
        }
        else
        {
            Instance._target = pos;
            CameraHeight = pos.y;
            
            if (forceMoveCutPlane && !HidePlaneLocked)
                FindAndSetHidePlaneHeightAtLocation(pos);
        }
    }

    /// <summary>
    /// The checks are ordered: GM mode always gets Full, even while waiting on a GM or during a
    /// focused cutscene.
    /// </summary>
    private static AllowedControl WhatPlayerControlIsAllowed()
    {
        // GM can take control all the time
        if (LocalClient.IsInGmMode) return AllowedControl.Full;

        // Block players controlling camera while waiting for GM to arrive
        if (BoardSessionManager.WaitingOnGm) return AllowedControl.None;

        // Block players controlling camera while a cutscene is focused
        if (PlayMode.HasInstance && PlayMode.Instance.CurrentState.Is<PlayMode.Cutscene>() && CutsceneManager.CutsceneFocus.IsValid)
            return AllowedControl.None;

        return AllowedControl.Full;
    }

    /// <summary>
    /// Root movement during the last frame. It is zero without an instance, or when the jump
    /// exceeded 5 units.
    /// </summary>
    public static Vector3 ControllerDeltaMovement
    {
        get => HasInstance ? Instance._deltaPos : Vector3.zero;
    }

    /// <summary>
    /// Keeps the root's x and z and moves the height, never forcing the hide plane.
    /// </summary>
    public static void MoveToHeight(float pos, bool transition)
    {
        var curr = Position;
        MoveToPosition(new Vector3(curr.x, pos, curr.z), transition, false);
    }

    /// <summary>
    /// Transitions to a height and always moves the hide plane, ignoring HidePlaneLocked. Requires
    /// an instance.
    /// </summary>
    public static void TransitionToHeightAndSetCutPlane(float pos, float cutPlaneHeight)
    {
        var curr = Position;
        curr.y = pos;

        Instance._cameraMoveRobot = new CameraMoveRobot(Instance._target, curr, Instance._cameraPointTransitionDuration, false);
        Instance._heightMoveRobot = new CameraMoveRobot(new float3(0, Instance._triggerBox.transform.localPosition.y,0), new float3(0, cutPlaneHeight, 0), Instance._cameraPointTransitionDuration, true);
    }
    
    Vector3 _prevPos = Vector3.zero;
    Vector3 _deltaPos = Vector3.zero;
    
    /// <summary>
    /// World position of the rotator, which includes the camera height, unlike the root.
    /// </summary>
    public static float3 ControllerPosition => !HasInstance ? float3.zero : Instance._camRotator.position;

    public static float3 CameraPosition =>
        !HasInstance ? float3.zero : Instance._camera.transform.position;

    /// <summary>
    /// Hands the zoom endpoints, field-of-view range and zoom curve to the thumbnail renderer
    /// before rendering the given pose.
    /// </summary>
    public static void RenderThumbnail(Action<Texture2D> callback, CutsceneData state)
    {
        if (HasInstance)
        {
            Instance._screenGrabObject.SetCutsceneRoot(Instance._minZoomPos, Instance._maxZoomPos, Instance._minFov, Instance._maxFov, Instance._zoomCurve, Instance._screenGrabObject);
            Instance._screenGrabObject.RenderThumbnail(callback, state);
        }
    }

    /// <summary>
    /// True when the mouse is inside the [0,1) viewport range of the camera on both axes.
    /// </summary>
    public static bool IsPointerOnCamera()
    {
        if (!HasInstance) return false;

        Vector2 viewportPoint = GetCamera().ScreenToViewportPoint(Input.mousePosition);
        var rect = new Rect(Vector2.zero, Vector2.one);
        return rect.Contains(viewportPoint);
    }
    
    #endregion Public Methods

    #region Getter / Setter

    /// <summary>
    /// Returns 0 without an instance. The setter clamps negative values to 0 (-2 becomes 0) and
    /// raises OnGroundHeightChange on every assignment, even when the value is unchanged.
    /// </summary>
    public static float CameraHeight
    {
        get => HasInstance ? Instance._cameraGroundHeight : 0f;
        set
        {
            if (HasInstance)
            {
                Instance._cameraGroundHeight = Mathf.Max(value, 0);
                Instance.OnGroundHeightChange?.Invoke(Instance._cameraGroundHeight);
            }
        }
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// Stores the auto target. When the flag is set, the state machine is switched to
    /// MANUALCONTROL. AutoControlState picks the target up only while it is the current state.
    /// </summary>
    public static void SetTarget(Vector3 target, bool switchToAutoControl = false)
    {
        Instance._autoTarget = target;

        if (switchToAutoControl)
        {
            Instance._stateM.SwitchState(ControlState.MANUALCONTROL);
        }
    }

    /// <summary>
    /// Stores the target and enters LOOKAT, which blends _target toward it and then returns to
    /// manual control.
    /// </summary>
    public static void LookAtTarget(Vector3 target)
    {
        Instance._autoTarget = target;

        Instance._stateM.SwitchState(ControlState.LOOKAT);
    }
    
    public static void LookAtCreature(CreatureGuid creatureGuid)
    {
        TryLookAtCreature(creatureGuid);
    }

    /// <summary>
    /// Prefers the live asset's position and falls back to the stored creature data. Returns false
    /// when neither is known.
    /// </summary>
    public static bool TryLookAtCreature(CreatureGuid creatureGuid)
    {
        if (CreaturePresenter.TryGetAsset(creatureGuid, out CreatureBoardAsset creature))
        {
            MoveToPosition(creature.Transform.position, transition: true);
            return true;
        }
        else if (CreatureManager.TryGetCreatureData(creatureGuid, out CreatureDataV2 data))
        {
            MoveToPosition(data.Position, transition: true);
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// The supplied y is ignored: the look-at state pins height to CameraHeight.
    /// </summary>
    public static void LookAtTargetXZ(Vector2 target)
    {
        Instance._autoTarget = new Vector3(target.x, Position.y, target.y);

        Instance._stateM.SwitchState(ControlState.LOOKAT);
    }

    public static float GetZoomTransition()
    {
        if (!HasInstance)
            return 0f;

        return Instance._zoomCurve.Evaluate(Instance._zoomLerpValue);
    }

    /// <summary>
    /// Falls back to Camera.main when no instance exists.
    /// </summary>
    public static Camera GetCamera()
    {
        return !HasInstance ? Camera.main : Instance._camera;
    }

    public static Transform CameraTransform => !HasInstance ? null : Instance._camTransform;

    public static void SetCamera(Camera camera)
    {
        if (HasInstance)
            Instance._camera = camera;
    }

    /// <summary>
    /// The getter returns the root, whose y is 0 after each LateUpdate. The setter writes _target,
    /// which takes effect on the next LateUpdate.
    /// </summary>
    public static Vector3 Position
    {
        get
        {
            if (HasInstance)
                return Instance.transform.position;

            Debug.LogWarning("Camera Controller was not created when Position as being retrieved");
            return Vector3.zero;
        }

        set
        {
            if (HasInstance)
                Instance._target = value;
        }
    }

    /// <summary>
    /// Applies a cutscene pose at once, without easing. The root goes to y = 0 and the height goes
    /// to the rotator, matching what LateUpdate does.
    /// </summary>
    public static void PreviewCutsceneState(CutsceneData state)
    {
        var newPos = new Vector3(state.Position.x, 0, state.Position.z);

        Instance.transform.position = newPos;
        Instance._target = state.Position;
        CameraHeight = state.Position.y;
        Instance._camRotator.localRotation = Quaternion.Euler(0, state.RotationEuler, 0);
        Instance._camRotator.localPosition = new Vector3(0, state.Position.y, 0);
        Instance._zoomLerpValue = state.Zoom;
        Instance._targetZoomLerpValue = state.Zoom;
        Instance._tiltTransform.localRotation = Quaternion.Euler(state.TiltEuler, 0, 0);
        Instance._triggerBox.SetHeight(state.HidePlaneHeight);
    }

    /// <summary>
    /// Rebuilds a CutsceneData from the rig: root x and z, rotator height, tilt and yaw in Euler
    /// degrees, zoom and hide-plane height. It mirrors PreviewCutsceneState.
    /// </summary>
    public CutsceneData GetCutsceneState()
    {
        var pos = Instance.transform.localPosition;
        var posVert = Instance._camRotator.localPosition;
        var rot = Instance._camRotator.localRotation;
        var tiltRot = Instance._tiltTransform.localRotation.eulerAngles.x;
        return new CutsceneData(new float3(pos.x, posVert.y, pos.z), tiltRot, rot.eulerAngles.y, Instance._zoomLerpValue, _triggerBox.Height);
    }

    private void PhotonConnectionManager_OnStateChange(PhotonSimpleSingletonStateMBehaviour<PhotonConnectionManager>.State newState)
    {
        if (newState.Is<PhotonConnectionManager.InRoom>())
        {
            _playerFocusPoint = PlayerFocusPoint.Spawn(_camTransform);
        }
    }

    #endregion Static Methods

    /// <summary>
    /// Each handler is removed before being added, so a second setup does not subscribe it twice.
    /// The rig starts in manual control.
    /// </summary>
    protected override void OnSetupInternals()
    {
        PhotonConnectionManager.OnStateChange -= PhotonConnectionManager_OnStateChange;
        PhotonConnectionManager.OnStateChange += PhotonConnectionManager_OnStateChange;
        
        _stateM.AddState(ControlState.AUTOCONTROL, new AutoControlState(this));
        _stateM.AddState(ControlState.MANUALCONTROL, new ManualControlState(this));
        _stateM.AddState(ControlState.LOOKAT, new LookAtControlState(this));
        _stateM.AddState(ControlState.PLAYER_CONTROL_LIMITED, new PlayerControlLimitedState(this));
        _boardMatt.SetMatSize(_boardPlayAreaLimiter.size);

        _stateM.SwitchState(ControlState.MANUALCONTROL);
    }

    /// <summary>
    /// Uses the same remove-then-add pattern for the mouse callbacks. The native buffers allocated
    /// here are released in OnInstanceDestroy.
    /// </summary>
    protected override void OnInstanceSetup()
    {
        MouseManager.LeftButton.OnTap -= LeftButton_OnTap;
        MouseManager.LeftButton.OnTap += LeftButton_OnTap;
        MouseManager.LeftButton.OnMultiTap -= LeftButton_OnMultiTap;
        MouseManager.LeftButton.OnMultiTap += LeftButton_OnMultiTap;

        MouseManager.RightButton.OnTap -= RightButton_OnTap;
        MouseManager.RightButton.OnTap += RightButton_OnTap;
        MouseManager.RightButton.OnMultiTap -= RightButton_OnMultiTap;
        MouseManager.RightButton.OnMultiTap += RightButton_OnMultiTap;

        MouseManager.MiddleButton.OnTap -= MiddleButton_OnTap;
        MouseManager.MiddleButton.OnTap += MiddleButton_OnTap;
        MouseManager.MiddleButton.OnMultiTap -= MiddleButton_OnMultiTap;
        MouseManager.MiddleButton.OnMultiTap += MiddleButton_OnMultiTap;
        
        ControllerManager.ToolControls.BtnGotoBoardCenter.OnButtonDown += BtnGotoBoardCenterOnOnButtonDown;

        _creaturesInAreaHits = new NativeArray<HitInfo>(50, Allocator.Persistent);
        _creaturesInAreaBodies = new NativeArray<RigidBody>(50, Allocator.Persistent);
        
        // Initial hide-plane height.
        SetHidePlaneHeight(50);

        ActiveCameraManager.ActiveCamera = _camera;
    }

    /// <summary>
    /// Unsubscribes every handler added in setup and releases the native buffers and the
    /// RaycastHandler.
    /// </summary>
    protected override void OnInstanceDestroy()
    {
        MouseManager.LeftButton.OnTap -= LeftButton_OnTap;
        MouseManager.LeftButton.OnMultiTap -= LeftButton_OnMultiTap;

        MouseManager.RightButton.OnTap -= RightButton_OnTap;
        MouseManager.RightButton.OnMultiTap -= RightButton_OnMultiTap;

        MouseManager.MiddleButton.OnTap -= MiddleButton_OnTap;
        MouseManager.MiddleButton.OnMultiTap -= MiddleButton_OnMultiTap;
        
        ControllerManager.ToolControls.BtnGotoBoardCenter.OnButtonDown -= BtnGotoBoardCenterOnOnButtonDown;
        
        PhotonConnectionManager.OnStateChange -= PhotonConnectionManager_OnStateChange;
        
        _creaturesInAreaHits.Dispose();
        _creaturesInAreaBodies.Dispose();

        _raycast.Dispose();
    }

    /// <summary>
    /// Writes the root position followed by a zero short. DeserializeIntoCurrentSession reads the
    /// same two values in the same order.
    /// </summary>
    public void Serialize(BinaryWriter bw)
    {
        bw.Write(Position);
        bw.Write((short)0);
    }

    public void DeserializeIntoCurrentSession(BinaryReader br)
    {
        // Assigning Position sets _target, so the camera moves on the next LateUpdate after it is
        // clamped to the play area.
        Position = br.ReadVector3();
        br.ReadInt16();
    }

    /// <summary>
    /// Sends the camera to the board origin through the look-at blend.
    /// </summary>
    private void BtnGotoBoardCenterOnOnButtonDown(InputAction.CallbackContext obj)
    {
        LookAtTargetXZ(Vector2.zero);
    }

    /// <summary>
    /// False with empty bounds when there is no instance or occluder box.
    /// </summary>
    public static bool TryGetCutVolume(out CutVolume cutVolume, out Bounds worldBounds)
    {
        cutVolume = HasInstance ? Instance._occluderBox : null;
        if (cutVolume == null)
        {
            worldBounds = new Bounds();
            return false;
        }

        cutVolume = Instance._occluderBox;
        worldBounds = cutVolume.WorldBounds;
        return true;
    }

    /// <summary>
    /// Uses the controller camera. Without an instance it returns a default Ray.
    /// </summary>
    public static Ray GetCameraRay()
    {
        if (HasInstance)
            return Instance._camera.ScreenPointToRay(MouseManager.Position);
        
        return new Ray();
    }

    #region PRIVATE
    
       
    /// <summary>
    /// The handler is built in Awake, so it exists before any LateUpdate or external query. The
    /// serializable filters convert to collision filters here.
    /// </summary>
    private void Awake()
    {
        _raycast = new RaycastHandler(_tileQuery, _explorerQuery);
    }
    
    /// <summary>
    /// Editor aid: draws the mouse ray and marks where it hits using _testQuery.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (HasInstance)
        {

            var ray = GetCameraRay();
            var filter = _testQuery;
            Debug.DrawRay(ray.origin, math.normalize(ray.direction) * 100, Color.magenta);

            if (BouncePhysics.Raycast(ray, out var hit, 100, filter))
            {
                DebugExtension.DebugWireSphere(hit.point, color: Color.red, radius: .1f, duration: 0, depthTest: true);

            }
        }
    }
    
    /// <summary>
    /// Order matters here. The control check and the height sync run before the state update. Zoom
    /// and transitions follow it, then clamping and transform placement. Click events come after
    /// the rig has moved, and AlignedDelta updates last.
    /// </summary>
    private void LateUpdate()
    {
        //Check Restrictions , Switch State
        var allowedState = WhatPlayerControlIsAllowed();
        // Entering the limited state is decided here; the state itself decides when to leave.
        if (_stateM.CurrentState != ControlState.PLAYER_CONTROL_LIMITED && allowedState != AllowedControl.Full)
        {
            _stateM.SwitchState(ControlState.PLAYER_CONTROL_LIMITED);
        }
        else
        {
            //Calculate Ground Height
            UpdateGroundHeight();
            if (Vector2.Distance(_currentReferenceTileLocation, Explorer.ConvertV3ToMapV2(transform.position)) >
                0.66f)
                _currentReferenceTileLocation = Explorer.ConvertV3ToMapV2(transform.position);
            // While control is full, height always comes from CameraHeight, so writes to _target.y
            // by other code are replaced.
            _target.y = CameraHeight;
        }

        CalculateScreenSpaceDelta();
        
        _stateM.Update();

        //Apply Zoom
        if (!MouseManager.IsHoveringOverUI && IsPointerOnCamera() && BoardToolManager.HasInstance &&
            !BoardToolManager.CurrentTool.IgnoreCameraZoom())
            _targetZoomLerpValue =
                Mathf.Clamp01(_targetZoomLerpValue + -Mouse.current.scroll.ReadValue().y *
                    _mouseWheelSpeedMultiplier);
        // Eases at rate 10 × deltaTime, about 17% of the remaining gap per frame at 60 fps. While
        // control is limited, the limited state sets zoom directly instead.
        if (allowedState == AllowedControl.Full)
            _zoomLerpValue = Mathf.Lerp(_zoomLerpValue, _targetZoomLerpValue, Time.deltaTime * 10);
        
        // Near full zoom (above 0.95), if the tool opts in, the hide volume is disabled. Otherwise
        // it is re-enabled every frame.
        if (_zoomLerpValue > 0.95 && BoardToolManager.CurrentTool.UseCameraZoomWithHideVolume())
            _triggerBox.SetActive(false);
        else
            _triggerBox.SetActive(true);
        
        _camTransform.localPosition = Vector3.Lerp(_minZoomPos, _maxZoomPos, _zoomCurve.Evaluate(_zoomLerpValue));
        _camera.fieldOfView = Mathf.Lerp(_minFov, _maxFov, _zoomCurve.Evaluate(_zoomLerpValue));

        //Camera point transition        
        if (_cameraMoveRobot != null && allowedState == AllowedControl.Full)
        {
            // The robot is dropped one frame after it ends; its final value was applied on the
            // frame before.
            if (_cameraMoveRobot.HasEnded)
            {
                _cameraMoveRobot = null;
            }
            else
            {
                _target = _cameraMoveRobot.Update(_cameraPointTransitionCurve);


                CameraHeight = _target.y;
            }
        }
        
        if (_heightMoveRobot != null && allowedState == AllowedControl.Full)
        {
            if (_heightMoveRobot.HasEnded)
            {
                _heightMoveRobot = null;
            }
            else if(_heightMoveRobot.MoveCutPlane)
            {
                // When moveCutPlane is set, the robot's y drives the hide plane.
                SetHidePlaneHeight(_heightMoveRobot.Update(_cameraPointTransitionCurve).y);
            }
            else
            {
                // Without cut-plane movement, the robot is still advanced so that it ends in step
                // with the position robot.
                _heightMoveRobot.Update(_cameraPointTransitionCurve);
            }
        }


        // Every source of _target, including the states, robots and setters, ends up inside the
        // play-area box.
        _target = ClampToPlayAreaLimitedValue(_target);
        
        // The root stays on the ground plane. Height lives on the rotator.
        transform.position = new Vector3(_target.x, 0, _target.z);

        _camRotator.localPosition = new Vector3(0, _target.y, 0);

        // The camera aims half a unit above the pivot.
        _camTransform.LookAt(_camRotator.position + Vector3.up * .5f);

        // Buttons are polled after the rig has moved, so event rays use this frame's camera pose.
        CheckButtonForEvent(MouseManager.LeftButton, 0);
        CheckButtonForEvent(MouseManager.RightButton, 1);
        CheckButtonForEvent(MouseManager.MiddleButton, 2);

        Vector3 pos = transform.position;
        Shader.SetGlobalVector("_CamRootPos", (Vector3)ControllerPosition);
        _deltaPos = pos - _prevPos;
        _prevPos = pos;
        // Jumps longer than 5 units, such as teleports, report a zero delta.
        _deltaPos = _deltaPos.magnitude > 5f ? Vector3.zero : _deltaPos;
        
        if(GetCamera().enabled)
            WaterPlane.CheckIfShouldBeUnderWater(GetCamera().transform.position, GetCamera());

        AlignedDelta.UpdateDelta();

    }

    /// <summary>
    /// Sets _focusDistanceTarget. With no creature in range, it is the distance from the root to
    /// the camera.
    /// </summary>
    private void UpdateGroundHeight()
    {
        //Gets the ground height for focusing
        int creaturesInArea = BouncePhysics.OverlapSphereNonAlloc(transform.position, _searchRadius, _creaturesInAreaHits, _creaturesInAreaBodies,
            _creatureLayer);
        
        creaturesInArea = 0;
        
        if (creaturesInArea > 0)
        {
            int closest = -1;
            float closestDist = 3000;
            Vector3 avrgPos = Vector3.zero;
            int counting = 0;
            for (int i = 0; i < creaturesInArea; i++)
            {
                CreatureBoardAsset cba = _creaturesInArea[i].gameObject.GetComponent<CreatureBoardAsset>();
                if (cba!= null)
                {
                    _creatureBoardAssets[i] = cba;
                    if (cba.IsGrounded)
                    {
                        _creatureDistance[i] = Vector3.Distance(cba.PlacedPosition, transform.position);

                        if (closestDist > _creatureDistance[i])
                        {
                            closest = i;
                            closestDist = _creatureDistance[i];
                        }
                    }
                    else
                    {
                        _creatureDistance[i] = -1;
                    }
                }
            }

            for (int i = 0; i < creaturesInArea; i++)
            {
                if (_creatureDistance[i] != -1)
                {
                    counting++;

                    float position = 0;
                    if (closest != -1)
                    {
                        avrgPos += (Vector3.Lerp(_creatureBoardAssets[closest].PlacedPosition,
                            _creatureBoardAssets[i].PlacedPosition, 1 - position));
                    }
                    else
                    {
                        avrgPos += (_creatureBoardAssets[closest].PlacedPosition);
                    }
                }
            }

            if (counting > 0)
            {
                avrgPos /= counting;
                _focusDistanceTarget = Vector3.Distance(avrgPos + Vector3.up, _camTransform.position);
            }
        }
        else
        {
            _focusDistanceTarget = Vector3.Distance(transform.position, _camTransform.position);
        }
        //Gets the ground height for focusing end
    }

    /// <summary>
    /// Normalises the mouse position to screen fractions. The delta is previous minus current:
    /// moving from x = 960 to 1152 on a 1920-wide screen takes 0.5 to 0.6 and gives -0.1.
    /// </summary>
    private void CalculateScreenSpaceDelta()
    {
        Vector2 screenQuad = new Vector2(
            MouseManager.Position.x == 0 ? 0f : MouseManager.Position.x / Screen.width,
            MouseManager.Position.y == 0 ? 0f : MouseManager.Position.y / Screen.height);
        
        _screenSpaceDelta = _prevSpaceDelta - screenQuad;
        
        _prevSpaceDelta = screenQuad;

    }

    /// <summary>
    /// Editor aid marking the two zoom endpoints in world space.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawSphere(transform.TransformPoint(_minZoomPos), .5f);
        Gizmos.DrawSphere(transform.TransformPoint(_maxZoomPos), .5f);
    }

    /// <summary>
    /// The tap callbacks all route to ProcessButtonForEvent with the button index (0 left, 1 right,
    /// 2 middle) and the tap kind.
    /// </summary>
    private void MiddleButton_OnMultiTap(InputAction.CallbackContext obj)
    {
        ProcessButtonForEvent(obj, 2, ClickEventInteraction.MULTI_TAP);
    }

    private void MiddleButton_OnTap(InputAction.CallbackContext obj)
    {
        ProcessButtonForEvent(obj, 2, ClickEventInteraction.TAP);
    }

    private void LeftButton_OnMultiTap(InputAction.CallbackContext obj)
    {
        ProcessButtonForEvent(obj, 0, ClickEventInteraction.MULTI_TAP);
    }

    private void RightButton_OnMultiTap(InputAction.CallbackContext obj)
    {
        ProcessButtonForEvent(obj, 1, ClickEventInteraction.MULTI_TAP);
    }

    private void RightButton_OnTap(InputAction.CallbackContext obj)
    {
        ProcessButtonForEvent(obj, 1, ClickEventInteraction.TAP);
    }

    private void LeftButton_OnTap(InputAction.CallbackContext obj)
    {
        ProcessButtonForEvent(obj, 0, ClickEventInteraction.TAP);
    }

    /// <summary>
    /// Builds a click event from the current mouse ray and its projection on the y = 0 plane. The
    /// callback's duration becomes clickTime, and NONE is never broadcast.
    /// </summary>
    private void ProcessButtonForEvent(InputAction.CallbackContext context, int buttonID,
        ClickEventInteraction interactionEvent)
    {
        if (interactionEvent == ClickEventInteraction.UP)
        {
            Debug.Log($"ButtonID: {buttonID}, Context: {context.phase}, {context.canceled}");
        }
        
        var isOverUI = MouseManager.IsHoveringOverUI;
        var ray = _camera.ScreenPointToRay(MouseManager.Position);

        // The hit result is not checked; the distance is used as reported.
        _groundPlane.Raycast(ray, out float distance);
        
        Vector3 hitPoint = ray.GetPoint(distance);

        if (interactionEvent != ClickEventInteraction.NONE)
        {
            OnCameraClick?.Invoke(
                new CameraClickEvent(
                    buttonID, 
                    MouseManager.Position, 
                    ray,
                    MouseManager.groundDelta,
                    distance, 
                    hitPoint,
                    isOverUI,
                    interactionEvent,
                    (float)context.duration,
                    MouseManager.CalculateBuildHeightPosition()));

        }
    }

    /// <summary>
    /// Polled once per frame per button, with priority pressed over released over held. An idle
    /// button sends nothing, and no event is built when no subscriber exists.
    /// </summary>
    private void CheckButtonForEvent(MouseManager.MouseButton button, int buttonID)
    {
        var isOverUI = MouseManager.IsHoveringOverUI;
        bool hasEvent = false;
        var eventType = ClickEventInteraction.WHILE_DOWN;

        if (button.WasPressed())
        {
            eventType = ClickEventInteraction.DOWN;
            hasEvent = true;
        }
        else if (button.WasReleased())
        {
            eventType = ClickEventInteraction.UP;
            hasEvent = true;
        }
        else if (button.IsDown())
        {
            hasEvent = true;
        }
        
        // Subscribers receive DOWN once, WHILE_DOWN on each following held frame, then UP once,
        // each with the button's current held duration.
        if (hasEvent && OnCameraClick != null)
        {
            var ray = _camera.ScreenPointToRay(MouseManager.Position);
            
            _groundPlane.Raycast(ray, out float distance);
            Vector3 hitPoint = ray.GetPoint(distance);

            OnCameraClick?.Invoke(
                new CameraClickEvent(
                    buttonID, 
                    MouseManager.Position, 
                    ray,
                    MouseManager.groundDelta,
                    distance, 
                    hitPoint,
                    isOverUI,
                    eventType,
                    button.Duration,
                    MouseManager.CalculateBuildHeightPosition()));
        }
    }

    #endregion PRIVATE

}
