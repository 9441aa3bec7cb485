/*
 * Runs a photo-mode camera with four control styles, each a nested state that drives its own rig
 * of transforms and then copies the result onto one shared Camera. Every frame, Update refreshes
 * the ground-drag delta first, and LateUpdate then runs the active state and checks the final
 * camera position against the water plane. The public input methods pass keys and double clicks to
 * whichever state is active. EnablePhotoMode toggles the whole object, and OnEnable and OnDisable
 * swap it with the gameplay camera and UI drawing. On the first opening, or when the gameplay
 * camera is far from the active target, the grid rig is reset from the gameplay camera's cutscene
 * state and the free rig is aligned to it.
 */
using System;
using Bounce.Singletons;
using Tweening;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.InputSystem;

public class PhotoMode : MonoBehaviour
{
    /// <summary>
    /// The first four values are in the same order as State.States, which lets the code cast
    /// between the two enums directly. COUNT has no state and only serves as the upper bound for
    /// the int overload of SwitchCameraControls.
    /// </summary>
    public enum CameraControlStyle
    {
        GridCam,
        FreeCam,
        OrthoCam,
        CineCam,
        COUNT,
    }

    [Serializable]
    public class FloatChangedEvent : UnityEvent<float>
    {
    }

    /// <summary>
    /// The grid, ortho and free states raise this every frame, each on its own scale: grid sends
    /// the target height, free sends the root's world y, and ortho sends (_height - 251) * 0.05.
    /// </summary>
    [SerializeField]
    private FloatChangedEvent OnCamHeightChange;

    /// <summary>
    /// The grid rig splits its pose across transforms: Root holds the ground x and z, Translator
    /// holds the local height and yaw, Tilt holds the pitch, and gridCamPosition holds the zoom
    /// offset that the Camera copies.
    /// </summary>
    [Header("Grid Cam")]
    [SerializeField]
    private Transform gridCamRoot;
    [SerializeField]
    private Transform gridCamTranslator;
    [SerializeField]
    private Transform gridCamTilt;
    [SerializeField]
    private Transform gridCamPosition;
    [SerializeField]
    private float gridCamMouseWheelSpeedMultiplier;
    [SerializeField]
    private float3 gridCamMinZoomPos;
    [SerializeField]
    private float3 gridCamMaxZoomPos;
    /// <summary>
    /// Maps the smoothed zoom fraction to one blend factor, which then drives the zoom offset, the
    /// field of view and the pan speed together.
    /// </summary>
    [SerializeField]
    private AnimationCurve gridCamZoomCurve;
    /// <summary>
    /// These are the pitch limits, in degrees, that clamp _tilt for both mouse and key rotation.
    /// </summary>
    [SerializeField]
    private float gridCamMinTilt;
    [SerializeField]
    private float gridCamMaxTilt;
    [SerializeField]
    private float gridCamMinFov;
    [SerializeField]
    private float gridCamMaxFov;
    [SerializeField]
    private float gridRotationSpeed;
    [SerializeField]
    private GameObject gridCircleIndicator;

    [Header("Free Cam")]
    [SerializeField]
    private Transform freeCamRoot;
    [FormerlySerializedAs("freeRotator")]
    [SerializeField]
    private Transform freeTilt;
    /// <summary>
    /// FreeCamState and CineCamState both read this as their move-speed multiplier.
    /// </summary>
    [SerializeField]
    private float freeCamSpeed;

    [Header("Cine Cam")]
    [SerializeField]
    private Transform cineCamRoot;
    [SerializeField]
    private Transform cineTilt;

    [Header("Ortho Cam")]
    [SerializeField]
    private Transform orthoCamRoot;
    [FormerlySerializedAs("orthoCamRotator")]
    [SerializeField]
    private Transform orthoCamTilt;
    [SerializeField]
    private float orthoCamMoveSpeed = 10f;
    /// <summary>
    /// Each scroll unit changes the ortho height by this value times 10.
    /// </summary>
    [SerializeField]
    private float orthoCamScrollSpeed = 0.0005f;
    [SerializeField]
    private float2 orthoZoomClamp = new float2(1f, 10f);

    [Header("Camera")] [SerializeField]
    private Camera camera;

    /// <summary>
    /// Carries the style before and after a switch. SwitchCameraControls raises it on every call,
    /// including when the style does not change.
    /// </summary>
    public static event Action<CameraControlStyle, CameraControlStyle> OnPhotoModeChangeFromTo;
    /// <summary>
    /// Raised with the value passed to EnablePhotoMode, after any rig repositioning.
    /// </summary>
    public static event Action<bool> OnPhotoModeToggle;

    public Camera GetCamera()
    {
        return camera;
    }

    /// <summary>
    /// The cast depends on CameraControlStyle and State.States sharing the same order.
    /// </summary>
    public CameraControlStyle GetCameraControlStyle()
    {
        return (CameraControlStyle)_stateMachine.CurrentState;
    }

    /// <summary>
    /// The effect depends on the style: grid sets the target height, ortho maps the value to its
    /// camera height, free moves its root's y, and cine ignores it.
    /// </summary>
    public void SetSpecificHeight(float height)
    {
        _stateMachine.GetState().SetSpecificHeight(height);
    }

    /// <summary>
    /// Converts the mouse position to viewport coordinates and tests them against the unit
    /// rectangle, so it is true only while the pointer lies over this camera's viewport.
    /// </summary>
    private bool IsPointerOnCamera()
    {
        Vector2 viewPos = camera.ScreenToViewportPoint(MouseManager.Position);
        Rect cameraRect = new Rect(Vector2.zero, Vector2.one);
        return cameraRect.Contains(viewPos);
    }

    /// <summary>
    /// Gives every input hook a no-op default, so each style overrides only the input it uses. The
    /// target position falls back to the camera's own position.
    /// </summary>
    private abstract class State : SimpleState<PhotoMode>
    {
        public enum States
        {
            GridCam,
            FreeCam,
            OrthoCam,
            CineCam,
        }

        protected Camera Camera => _owner.camera;

        public abstract Transform GetCameraTransform();

        protected State(string name, PhotoMode owner) : base(name, owner)
        {
        }

        public virtual void OnDirectionalKeys(float2 value)
        {
        }

        public virtual void OnRotationalKeys(float2 value)
        {
        }
        
        public virtual void OnDoubleLeftClick()
        {
        }

        /// <summary>
        /// EnablePhotoMode measures the gameplay camera's distance from this point to decide
        /// whether to reset the rigs.
        /// </summary>
        public virtual float3 CameraTargetPosition => Camera.transform.position;

        public virtual void SetSpecificHeight(float height)
        {
        }
    }

    /// <summary>
    /// Orbits a target point. _target.x and _target.z place Root on the ground, and _target.y
    /// becomes the Translator's local height.
    /// </summary>
    private class GridCamState : State
    {
        /// <summary>
        /// Each frame _zoomLerpValue eases toward _targetZoomLerpValue, and both stay within 0..1.
        /// </summary>
        private float _zoomLerpValue;
        private float _targetZoomLerpValue;
        private float3 _target;
        /// <summary>
        /// Holds the pitch in degrees, accumulated from input and clamped to MinTilt..MaxTilt.
        /// </summary>
        private float _tilt;

        private Transform Root => _owner.gridCamRoot;
        private Transform Tilt => _owner.gridCamTilt;
        private Transform Translator => _owner.gridCamTranslator;
        private Transform CameraPosition => _owner.gridCamPosition;
        private float3 GroundDelta => _owner._groundDelta.Delta;
        private float MinTilt => _owner.gridCamMinTilt;
        private float MaxTilt => _owner.gridCamMaxTilt;
        private float MinFov => _owner.gridCamMinFov;
        private float MaxFov => _owner.gridCamMaxFov;
        private float3 MinZoom => _owner.gridCamMinZoomPos;
        private float3 MaxZoom => _owner.gridCamMaxZoomPos;
        private float RotationSpeed => _owner.gridRotationSpeed;
        private float WheelSpeedMultiply => _owner.gridCamMouseWheelSpeedMultiplier;
        private AnimationCurve ZoomCurve => _owner.gridCamZoomCurve;

        public override float3 CameraTargetPosition => Translator.position;
        
        public GridCamState(PhotoMode owner) : base("GridCamState", owner)
        {
        }

        public override Transform GetCameraTransform()
        {
            return CameraPosition;
        }

        /// <summary>
        /// Only the stored target changes here; the next Update moves the Translator to the new
        /// height.
        /// </summary>
        public override void SetSpecificHeight(float height)
        {
            _target.y = height;
        }

        private float2 _directionalKeys = float2.zero;
        private float2 _rotationalKeys = float2.zero;
        /// <summary>
        /// Restricts queries to the tile, board mat and props layers.
        /// </summary>
        private CollisionFilter _boardMatAndTileFilter = BouncePhysicsLayers.GetQueryFilterByLayerNames(new string[] { "Tile", "Board Mat", "Props" });
        
        public override void OnDirectionalKeys(float2 value)
        {
            _directionalKeys = value;
        }
        
        public override void OnRotationalKeys(float2 value)
        {
            _rotationalKeys = value;
        }

        /// <summary>
        /// Holds the running double-click glide. The previous glide is destroyed before a new one
        /// starts, so two tweens never write _target at the same time.
        /// </summary>
        private Tween _moveTween;

        /// <summary>
        /// Casts from the cursor. On a hit, the target glides to the hit point over 0.3 s with an
        /// ease-out cubic, including its height, and Update follows the target each frame.
        /// </summary>
        public override void OnDoubleLeftClick()
        {
            if (CameraController.Raycast.GetRayPoint(out BouncePhysics.HitInfo info, _boardMatAndTileFilter, 0.02f, Camera))
            {
                _moveTween?.Destroy();

                _moveTween = Tween.to((Vector3)_target, (Vector3)info.point, 0.3f, Tween.EaseType.easeOutCubic,
                (tween) =>
                    {
                        _target = (Vector3)tween.Value;
                    });

            }
        }

        public override void Begin()
        {
            _owner.gridCircleIndicator.SetActive(true);
        }

        public override void End()
        {
            _owner.gridCircleIndicator.SetActive(false);
        }

        public override void Update()
        {
            if (!MouseManager.IsHoveringOverUI && _owner.IsPointerOnCamera())
            {
                // Scrolling up lowers the fraction toward MinZoom. For example, a fraction of 0.5
                // with scroll y 120 and a multiplier of 0.001 becomes 0.38; the result is clamped
                // to 0..1.
                _targetZoomLerpValue =
                    Mathf.Clamp01(_targetZoomLerpValue + -Mouse.current.scroll.ReadValue().y * WheelSpeedMultiply);
            }

            // Exponential smoothing: at a deltaTime of 0.016 the factor is 0.16, so each frame
            // closes 16% of the remaining gap.
            _zoomLerpValue = Mathf.Lerp(_zoomLerpValue, _targetZoomLerpValue, Time.deltaTime * 10);

            CameraPosition.localPosition =
                Vector3.Lerp(MinZoom, MaxZoom, ZoomCurve.Evaluate(_zoomLerpValue));

            Camera.fieldOfView = Mathf.Lerp(MinFov, MaxFov, ZoomCurve.Evaluate(_zoomLerpValue));

            if (MouseManager.RightButton.IsDown())
            {
                // While the right button is held, the target moves opposite to the ground delta
                // that was measured earlier this frame in Update.
                _target -= GroundDelta;
            }

            // Pan speed rises from 8 to 30 units per second as the curve output goes from 0 to 1;
            // for example, a curve value of 0.5 gives 19.
            var speedMult = Mathf.Lerp(8f, 30f, ZoomCurve.Evaluate(_zoomLerpValue));

            var keys = _directionalKeys;
            _target += (float3)Translator.right * keys.x * Time.deltaTime * speedMult;
            _target += (float3)Translator.forward * keys.y * Time.deltaTime * speedMult;

            // Root stays at ground level (y = 0), and the height is applied only through the
            // Translator's local y.
            Root.position = new Vector3(_target.x, 0f, _target.z);
            Translator.localPosition = new Vector3(0, _target.y, 0);

            // Aims at a point half a unit above the orbit point.
            CameraPosition.LookAt(Translator.position + Vector3.up * 0.5f);

            // The rig transforms are separate from the Camera, so the Camera copies the final rig
            // pose each frame.
            Camera.transform.SetPositionAndRotation(CameraPosition.position, CameraPosition.rotation);

            _owner.OnCamHeightChange?.Invoke(_target.y);

            CheckForCamRotation();
        }

        /// <summary>
        /// Sets position, yaw, tilt and zoom immediately. Both zoom fields get the same value so
        /// Update does not ease toward a different zoom.
        /// </summary>
        public void ApplyCutsceneCamState(CutsceneData state)
        {
            _target = new float3(state.Position.x, state.Position.y, state.Position.z);
            Root.transform.position = new float3(state.Position.x, 0f, state.Position.z);
            Translator.localPosition = new Vector3(0, state.Position.y, 0);
            Translator.localRotation = Quaternion.Euler(0, state.RotationEuler, 0);
            Tilt.localRotation = Quaternion.Euler(state.TiltEuler, 0, 0);

            _owner.gridCamPosition.transform.localPosition = Vector3.Lerp(MinZoom, MaxZoom, ZoomCurve.Evaluate(state.Zoom));
            _zoomLerpValue = state.Zoom;
            _targetZoomLerpValue = state.Zoom;
            _owner.gridCamPosition.transform.LookAt(Translator.position + Vector3.up * 0.5f);
        }

        /// <summary>
        /// Reads the rig back into the same shape that ApplyCutsceneCamState takes, using the
        /// target zoom fraction rather than the smoothed one.
        /// </summary>
        public CutsceneData GetCutsceneState()
        {
            var pos      = Root.transform.localPosition;
            var height   = Translator.localPosition.y;
            var rotation = Translator.localRotation;
            var tilt     = Tilt.localRotation.eulerAngles.x;
            return new CutsceneData(
                new float3(pos.x, height, pos.z),
                tilt,
                rotation.eulerAngles.y,
                _targetZoomLerpValue,
                -1);
        }

        /// <summary>
        /// While the middle button is held, yaw turns by the viewport delta x times RotationSpeed,
        /// and pitch changes by delta y times 180 degrees. For example, a delta y of 0.1 lowers the
        /// pitch by 18 degrees before clamping.
        /// </summary>
        public void CheckForCamRotation()
        {
            if (Input.GetMouseButton(2))
            {
                var delta = MouseManager.ViewPortDelta;
                Translator.Rotate(Vector3.up, delta.x * RotationSpeed);

                _tilt -= delta.y * 180f;
                _tilt =  Mathf.Clamp(_tilt, MinTilt, MaxTilt);
                Tilt.localEulerAngles = new Vector3(_tilt, 0, 0);
            }

            bool isInput = true;
            if (!MouseManager.IsInputFieldActive() && !_rotationalKeys.x.Equals(0f) || !_rotationalKeys.y.Equals(0f))
            {
                Translator.Rotate(Vector3.up, (isInput ? -_rotationalKeys.x : _rotationalKeys.x) * Time.deltaTime * RotationSpeed * 0.8f);

                // Key pitch runs at 180 degrees per second per unit of key input, clamped like the
                // mouse pitch.
                _tilt -= _rotationalKeys.y * Time.deltaTime * 180f;
                _tilt = Mathf.Clamp(_tilt, MinTilt, MaxTilt);
                Tilt.localEulerAngles = new Vector3(_tilt, 0, 0);
            }
        }


    }

    /// <summary>
    /// Update only copies the Tilt pose to the camera; there is no input handling here, so the pose
    /// changes only through SetCameraPosition.
    /// </summary>
    private class CineCamState : State
    {
        private float3 _target;

        private Transform Root => _owner.cineCamRoot;
        private Transform Tilt => _owner.cineTilt;
        private float MoveSpeedMultiplier => _owner.freeCamSpeed;

        /// <summary>
        /// Takes the point 5 units along the ray through the viewport centre, flattened to y = 0.
        /// </summary>
        public override float3 CameraTargetPosition
        {
            get
            {
                var pos = Camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)).GetPoint(5);
                pos.y = 0f;
                return pos;
            }
        }

        public override Transform GetCameraTransform()
        {
            return Tilt;
        }

        public CineCamState(PhotoMode owner) : base("FreeCamState", owner)
        {
        }

        /// <summary>
        /// _previousState holds the style being left, because SwitchState writes it before
        /// switching. The top-down ortho pose is not copied into this rig.
        /// </summary>
        public override void Begin()
        {
            if (_owner._previousState != PhotoMode.State.States.OrthoCam)
            {
                SetCameraPosition(Camera.transform);
            }
        }

        /// <summary>
        /// Splits the pose into yaw on Root and pitch on Tilt, taken from the local euler x, and
        /// drops any roll.
        /// </summary>
        public void SetCameraPosition(Transform t)
        {
            var cameraTransform = t.transform;
            var cameraForward = t.forward;
            Root.position = cameraTransform.position;
            Root.rotation = Quaternion.Euler(0, cameraTransform.eulerAngles.y, 0);
            Tilt.localRotation = Quaternion.Euler(cameraTransform.localRotation.eulerAngles.x, 0, 0);
        }

        /// <summary>
        /// Left empty so height requests do not move the cine rig.
        /// </summary>
        public override void SetSpecificHeight(float height)
        {
        }

        public override void Update()
        {
            Camera.transform.SetPositionAndRotation(Tilt.position, Tilt.rotation);
        }
    }

    /// <summary>
    /// Keeps Root on the ground, points Tilt straight down from _height, and keeps the clip planes
    /// in a tight band around that height. A 2-degree field of view seen from hundreds of units up
    /// gives a nearly parallel projection.
    /// </summary>
    private class OrthoCamState : State
    {
        private float3 _target;

        private Transform Root => _owner.orthoCamRoot;
        private Transform Tilt => _owner.orthoCamTilt;

        public override Transform GetCameraTransform()
        {
            return Tilt;
        }

        private float ScrollSpeedMultiplier => _owner.orthoCamScrollSpeed;
        private float MoveSpeedMultiplier => _owner.orthoCamMoveSpeed;
        private float3 GroundDelta => _owner._groundDelta.Delta;
        private float2 ZoomClamp => _owner.orthoZoomClamp;

        public override float3 CameraTargetPosition => Root.position;
        private float WheelSpeedMultiply => _owner.gridCamMouseWheelSpeedMultiplier;
        private CollisionFilter _boardMatAndTileFilter = BouncePhysicsLayers.GetQueryFilterByLayerNames(new string[] { "Tile", "Board Mat", "Props" });
        
        /// <summary>
        /// This is Tilt's local height above Root, kept within 251..1150.
        /// </summary>
        private float _height = 400f;
        private float _storedFov = 40f;
        
        private float2 _directionalKeys = float2.zero;

        public OrthoCamState(PhotoMode owner) : base("OrthoCamState", owner)
        {
        }

        public override void OnDirectionalKeys(float2 value)
        {
            _directionalKeys = value;
        }

        /// <summary>
        /// Casts a 0.5-radius sphere from the view centre out to 50 units, falling back to the
        /// point 10 units along the ray. It puts Root on the ground below that point and widens the
        /// shadow distance for the high camera. The current field of view is saved so End can
        /// restore it.
        /// </summary>
        public override void Begin()
        {
            base.Begin();
            var ray   = Camera.ViewportPointToRay(new Vector3(.5f, .5f, 0));
            var point = ray.GetPoint(10f);

            BouncePhysics.HitInfo hit = default;
            if (BouncePhysics.SphereCast(ray, 0.5f, out hit, 50, _boardMatAndTileFilter, false))
            {
                point = hit.point;
            }

            Root.transform.position = new Vector3(point.x, 0, point.z);

            QualitySettings.shadowDistance   = 1500;
            QualitySettings.shadowProjection = ShadowProjection.CloseFit;
            _storedFov                       = Camera.fieldOfView;
            Camera.fieldOfView               = 2;
        }

        /// <summary>
        /// Restores the perspective settings, default shadows, clip planes of 0.1..300 and the
        /// saved field of view.
        /// </summary>
        public override void End()
        {
            Camera.orthographic = false;
            GameSettings.SetDefaultShadow();
            Camera.farClipPlane  = 300;
            Camera.nearClipPlane = 0.1f;
            Camera.fieldOfView = _storedFov;
        }


        /// <summary>
        /// This is the inverse of the reported height (h - 251) * 0.05; for example, a value of 5
        /// gives 351.
        /// </summary>
        public override void SetSpecificHeight(float height)
        {
            _height = height*20 + 251;
        }

        public override void Update()
        {
            var keys = _directionalKeys;
            // Keys pan sideways at 6 and forward at 8 per second, then both are scaled by
            // MoveSpeedMultiplier. For example, keys (1, 0) at a speed of 10 with a deltaTime of
            // 0.02 move 1.2 units.
            float3 offset = Root.right   * keys.x;
            float3 z      = Root.forward * keys.y;
            z *= Time.deltaTime   * 8;
            offset *= Time.deltaTime * 6;

            _target = offset + z;
            _target *= MoveSpeedMultiplier;
            
            if (MouseManager.RightButton.IsDown())
            {
                _target -= GroundDelta;
            }

            Root.Translate(_target);

            // Reset every frame so the view always looks straight down.
            Tilt.forward = Vector3.down;

            if (!MouseManager.IsHoveringOverUI && _owner.IsPointerOnCamera())
            {
                // Scrolling up lowers the camera. For example, scroll 120 at a speed of 0.0005
                // lowers it by 0.6.
                _height += -Mouse.current.scroll.ReadValue().y * ScrollSpeedMultiplier * 10;
            }

            // With near = h - 250 and far = h + 250, the clamp keeps the near plane at least 1
            // unit away. The visible slab is 500 units deep and centred on ground level.
            _height = Mathf.Clamp(_height, 251, 1150);
            Tilt.transform.localPosition = new float3(0, _height, 0);
            Camera.farClipPlane          = _height  + 250;
            Camera.nearClipPlane         = _height  - 250;
            
            // The report runs from 0 at the lowest height to 44.95 at 1150.
            _owner.OnCamHeightChange?.Invoke((_height - 251) * 0.05f);
            
            Camera.transform.SetPositionAndRotation(Tilt.position, Tilt.rotation);
        }
    }

    /// <summary>
    /// Flies freely. Strafing follows Root.right, and forward motion follows Tilt.forward, so
    /// pitching up or down changes the altitude while moving.
    /// </summary>
    private class FreeCamState : State
    {
        private float3 _target;
        
        private Transform Root  => _owner.freeCamRoot;
        private Transform Tilt  => _owner.freeTilt;
        private float     MoveSpeedMultiplier => _owner.freeCamSpeed;
        
        public override float3 CameraTargetPosition
        {
            get
            {
                var pos = Camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)).GetPoint(5);
                pos.y = 0f;
                return pos;
            }
        }
        
        private float3 GroundDelta => _owner._groundDelta.Delta;

        public override Transform GetCameraTransform()
        {
            return Tilt;
        }
        
        private float2 _directionalKeys = float2.zero;
        /// <summary>
        /// Keeps the free cam's field of view across switches: End saves it, Begin restores it, and
        /// it starts at 40.
        /// </summary>
        private float _storedFov = 40f;

        public override void OnDirectionalKeys(float2 value)
        {
            _directionalKeys = value;
        }
        
        public FreeCamState(PhotoMode owner) : base("FreeCamState", owner)
        {
        }

        public override void Begin()
        {
            if (_owner._previousState != PhotoMode.State.States.OrthoCam)
            {
                SetCameraPosition(Camera.transform);    
            }
            Camera.fieldOfView = _storedFov;
        }

        public override void End()
        {
            _storedFov = Camera.fieldOfView;
            base.End();
        }

        public void SetCameraPosition(Transform t)
        {
            var cameraTransform = t.transform;
            var cameraForward = t.forward;
            Root.position = cameraTransform.position;
            Root.rotation = Quaternion.Euler(0, cameraTransform.eulerAngles.y, 0);
            Tilt.localRotation = Quaternion.Euler(cameraTransform.localRotation.eulerAngles.x, 0, 0);
        }
        
        public override void SetSpecificHeight(float height)
        {
            var pos = Root.position;
            pos.y       = height;
            Root.position = pos;
        }

        public override void Update()
        {
            var keys  = _directionalKeys;
            // Scales the viewport delta to degrees, so a drag across the full viewport turns 270
            // degrees.
            var delta = MouseManager.ViewPortDelta * 270;

            // As written, the condition is the right button alone, or the middle button only while
            // the pointer is not over UI.
            if (MouseManager.RightButton.IsDown() ||
                MouseManager.MiddleButton.IsDown() && !MouseManager.IsHoveringOverUI)
            {
                Root.rotation *= Quaternion.Euler(0, delta.x, 0);
                // Pitch builds up on Tilt without any clamp.
                Tilt.localRotation *= Quaternion.Euler(-delta.y, 0, 0);
            }

            float3 offset = Root.right   * keys.x;
            float3 z      = Tilt.forward * keys.y;
            z *= Time.deltaTime   * 8;
            offset *= Time.deltaTime * 6;

            // The offsets are world-space directions, so the translation uses Space.World.
            _target = (offset + z) * MoveSpeedMultiplier;
            Root.Translate(_target, Space.World);

            Camera.transform.SetPositionAndRotation(Tilt.position, Tilt.rotation);
            _owner.OnCamHeightChange?.Invoke(Root.position.y);
        }
    }

    private readonly SimpleStateMachine<State, State.States> _stateMachine = new SimpleStateMachine<State, State.States>();
    
    /// <summary>
    /// Holds the style that was left at the last real switch. The free and cine states read it in
    /// Begin.
    /// </summary>
    private State.States _previousState = State.States.GridCam;

    /// <summary>
    /// Updated in Update so that the states, which run in LateUpdate, read this frame's delta.
    /// </summary>
    private MouseManager.GroundDelta _groundDelta = new MouseManager.GroundDelta();

    /// <summary>
    /// When true, the next opening always resets the rigs and shows the grid indicator.
    /// </summary>
    private bool _firstTimeOpening = true;

    

    /// <summary>
    /// Hides photo mode at startup, registers one state per style, and starts in grid mode.
    /// </summary>
    private void Awake()
    {
        gridCircleIndicator.SetActive(false);
        gameObject.SetActive(false);
        _stateMachine.AddState(State.States.GridCam, new GridCamState(this));
        _stateMachine.AddState(State.States.FreeCam, new FreeCamState(this));
        _stateMachine.AddState(State.States.OrthoCam, new OrthoCamState(this));
        _stateMachine.AddState(State.States.CineCam, new CineCamState(this));

        _stateMachine.SwitchState(State.States.GridCam);
        
        _groundDelta.Setup(camera);
    }

    /// <summary>
    /// A switch to the current style returns early, so _previousState never ends up equal to the
    /// current style.
    /// </summary>
    private void SwitchState(State.States state)
    {
        if (_stateMachine.CurrentState == state)
        {
            return;
        }

        _previousState = _stateMachine.CurrentState;
        _stateMachine.SwitchState(state);
    }

    /// <summary>
    /// Runs for both enabling and disabling. It resets the grid rig from the gameplay camera's
    /// cutscene state when that camera is more than 25 units from the active state's target, or on
    /// the first opening, and then aligns the free rig to the grid camera transform.
    /// </summary>
    public void EnablePhotoMode(bool value)
    {
        gameObject.SetActive(value);
        if (Vector3.Distance(CameraController.Position, _stateMachine.GetState().CameraTargetPosition) > 25f || _firstTimeOpening)
        {
            var gridCamState = _stateMachine.GetAccessSpecificState(State.States.GridCam) as GridCamState;
            gridCamState?.ApplyCutsceneCamState(CameraController.Instance.GetCutsceneState());
            
            var freeCamState = _stateMachine.GetAccessSpecificState(State.States.FreeCam) as FreeCamState;
            if (gridCamState != null)
            {
                freeCamState?.SetCameraPosition(gridCamState.GetCameraTransform());
            }

            if (_firstTimeOpening)
            {
                gridCircleIndicator.SetActive(true);
            }

            _firstTimeOpening = false;
        }
        OnPhotoModeToggle?.Invoke(value);
    }
    
    /// <summary>
    /// Values at or above COUNT are ignored, and negative values are clamped to 0; for example, -3
    /// selects GridCam and 4 does nothing.
    /// </summary>
    public void SwitchCameraControls(int value)
    {
        if (value < (int)CameraControlStyle.COUNT)
        {
            SwitchCameraControls((CameraControlStyle)Mathf.Max(0, value));
        }
    }
    
    public void SwitchCameraControls(CameraControlStyle state)
    {
        // The previous style is read before switching so that the event can report both styles.
        CameraControlStyle previousState = (CameraControlStyle)_stateMachine.CurrentState;
        SwitchState((State.States)state);
        OnPhotoModeChangeFromTo?.Invoke(previousState, state);
    }

    private void Update()
    {
        _groundDelta.UpdateDelta();
    }

    /// <summary>
    /// Runs after Update, so the states see the refreshed ground delta. The water check then uses
    /// the camera's final position.
    /// </summary>
    private void LateUpdate()
    {
        _stateMachine.Update();
        WaterPlane.CheckIfShouldBeUnderWater(camera.transform.position, GetCamera());
    }
    
    public float3 cameraTargetPos => _stateMachine.GetState().CameraTargetPosition;

    public void OnDirectionalKeys(float2 value)
    {
        _stateMachine.GetState().OnDirectionalKeys(value);
    }

    public void OnDoubleLeftClick()
    {
        _stateMachine.GetState().OnDoubleLeftClick();
    }

    public void OnRotationalKeys(float2 value)
    {
        _stateMachine.GetState().OnRotationalKeys(value);
    }
    
    /// <summary>
    /// Hides the gameplay camera, moves this object to that camera's position and turns off UI
    /// drawing; OnDisable turns the camera and UI drawing back on.
    /// </summary>
    private void OnEnable()
    {
        CameraController.GetCamera().gameObject.SetActive(false);
        Transform camTrans = CameraController.GetCamera().transform;
        transform.position = camTrans.position;
        GUIManager.ToggleUIDrawing(false);
    }

    private void OnDisable()
    {
        CameraController.GetCamera().gameObject.SetActive(true);
        GUIManager.ToggleUIDrawing(true);
    }
}
