/*
 * Shakes the camera it sits on by offsetting its local transform just before rendering and
 * restoring it just after, so other code never sees the shaken pose. The static Call methods raise
 * static events; every enabled instance handles them by adding a shaker robot to its own list.
 * Each frame, OnPreRender applies a continuous Cinemachine noise wobble scaled by WobbleAmount,
 * sums the position offsets of all running robots and drops the finished ones.
 */
using System.Collections.Generic;
using Bounce;
using Cinemachine;
using UnityEngine;

public class TS_CameraShaker : MonoBehaviour
{
    #region Noise Shake

    [Header("Noise Shake")]

    [SerializeField] private AnimationCurve XNoise;
    [SerializeField] private AnimationCurve YNoise;
    [SerializeField] private AnimationCurve DistanceFalloff;

    [SerializeField] private NoiseSettings wobbleSettings;

    #endregion

    #region Directional Shake

    [Header("DirectionalShakeFalloff")]

    [SerializeField] private AnimationCurve _directionalWobble;
    [SerializeField] private AnimationCurve _directionalHardHit;

    #endregion

    public float WobbleAmount;

    private Vector3 _preShake;
    private Quaternion _preShakeRot;

    #region Static Methods

    private static event System.Action<float, float, Vector3, float> OnShakeWithNoise;

    /// <summary>
    /// Runs a noise camera shake that fades out over its duration.
    /// </summary>
    /// <param name="duration"> Length in Seconds </param>
    /// <param name="magnitude"> Shake power - roughly recommended range .01f - 2f </param>
    /// <param name="location"> Where the shake is coming from - examples will use player position </param>
    /// <param name="frequency"> how frequent the shake occurs - roughly recommended range .1f - 5f</param>
    public static void CallShakeWithNoise(float duration, float magnitude, Vector3 location, float frequency)
    {
        // Reaches every enabled shaker; with none enabled the call does nothing.
        OnShakeWithNoise?.Invoke(duration, magnitude, location, frequency);
    }

    private static event System.Action<float, Vector3> OnPushInDirection;

    /// <summary>
    /// Performs a directional sharp shake in the direction of the push, 
    /// </summary>
    public static void CallPushInDirection(float duration, Vector3 direction)
    {
        OnPushInDirection?.Invoke(duration, direction);
    }

    #endregion

    private void ShakeWithNoise(float duration, float magnitiude, Vector3 origin, float frequency = 1)
    {
        _robots.Add(new NoiseShaker(this, duration, magnitiude, frequency, origin));
    }

    private void PushInDirection(float duration, Vector3 direction)
    {
        _robots.Add(new DirectionalPush(this, duration, direction));
    }

    void OnEnable()
    {
        // Unsubscribing first keeps exactly one handler even if OnEnable runs twice without
        // OnDisable in between.
        OnShakeWithNoise -= ShakeWithNoise;
        OnShakeWithNoise += ShakeWithNoise;

        OnPushInDirection -= PushInDirection;
        OnPushInDirection += PushInDirection;
    }

    void OnDisable()
    {
        OnShakeWithNoise -= ShakeWithNoise;
        OnPushInDirection -= PushInDirection;
    }

    private List<ShakerRobot> _robots = new List<ShakerRobot>();

    private void OnPreRender()
    {
        var transform1 = transform;
        // The pose saved here is the one OnPostRender restores, so shake offsets never accumulate
        // across frames.
        _preShakeRot = transform1.localRotation;
        _preShake = transform1.localPosition;

        Vector3 outPos = _preShake;
        Quaternion outRot = _preShakeRot;

        if (wobbleSettings != null)
        {
            wobbleSettings.GetSignal(Time.time, out var positionDelta, out var rotationDelta);
            outPos += positionDelta * WobbleAmount;
            // Lerp clamps WobbleAmount here, so 0 leaves the rotation unchanged and 1 applies the
            // full noise rotation; the position offset is scaled without that clamp.
            outRot *= Quaternion.Lerp(Quaternion.identity, rotationDelta, WobbleAmount);
        }

        // Robots add only position; rotation comes only from the wobble.
        for (int i = 0; i < _robots.Count; i++)
        {
            if (!_robots[i].IsFinished)
                outPos += _robots[i].UpdateShake();
            else
            {
                // Decrementing i after RemoveAt keeps the next robot from being skipped. A robot
                // that finished in its last update still contributed that frame and is removed on
                // the following one.
                _robots.RemoveAt(i);
                i--;
            }
        }

        transform1.localPosition = outPos;
        transform1.localRotation = outRot;
    }

    void OnPostRender()
    {
        var transform1 = transform;
        transform1.localPosition = _preShake;
        transform1.localRotation = _preShakeRot;
    }

    /// <summary>
    /// _timer counts down the remaining seconds from runTime; subclasses set IsFinished once it
    /// reaches 0.
    /// </summary>
    abstract class ShakerRobot
    {
        protected readonly TS_CameraShaker _owner;
        protected float _timer;
        public bool IsFinished { get; protected set; }

        public ShakerRobot(TS_CameraShaker owner, float runTime)
        {
            _owner = owner;
            _timer = runTime;
        }

        /// <summary>
        /// Should return the shakes for this fram this robot runs.
        /// </summary>
        public virtual Vector3 UpdateShake() => Vector3.zero;
    }
    //These really should be a struct, however because we need to modify the list, we need to hold them by refs.
    class NoiseShaker : ShakerRobot
    {
        private Vector3 _origin;
        private float _magnitude = 0.1f;
        private float _frequency = 1;

        public NoiseShaker(TS_CameraShaker owner, float runTime, float magnitude, float frequency, Vector3 origin)
            : base(owner, runTime)
        {
            _magnitude = magnitude;
            _frequency = frequency;
            _origin = origin;
        }

        public override Vector3 UpdateShake()
        {
            var shake = Vector3.zero;
            // Amplitude falls linearly with remaining time: with duration 2 and magnitude 0.5, the
            // curve value is scaled by 1 at the start and by 0.5 after one second.
            shake.x = _owner.XNoise.Evaluate(Time.time * _frequency) * _magnitude * _timer;
            shake.y = _owner.YNoise.Evaluate(Time.time * _frequency) * _magnitude * _timer;

            // Clamping at 0 lets the exact equality test below end the robot.
            _timer = Mathf.Max(0, _timer - Time.deltaTime);

            if (_timer == 0)
                IsFinished = true;

            // DistanceFalloff is sampled at the distance from the camera to the shake origin.
            return shake * _owner.DistanceFalloff.Evaluate(Vector3.Distance(_owner.transform.position, _origin));
        }
    }

    class DirectionalPush : ShakerRobot
    {
        private Vector3 _pushDirection = Vector3.zero;
        private float _startTimer = 1;

        public DirectionalPush(TS_CameraShaker owner, float runTime, Vector3 pushDirection)
            : base(owner, runTime)
        {
            _pushDirection = pushDirection;
            _startTimer = runTime;
        }

        public override Vector3 UpdateShake()
        {
            var shake = Vector3.zero;

            // InverseLerp maps remaining time to 1 at the start and 0 at the end; with runTime
            // 0.5, the curve is sampled at 0.5 after 0.25 s. LerpUnclamped lets curve values above
            // 1 or below 0 overshoot or reverse the push.
            shake = Vector3.LerpUnclamped(Vector3.zero, _pushDirection,
                _owner._directionalHardHit.Evaluate(Mathf.InverseLerp(0, _startTimer, _timer)));

            _timer = Mathf.Max(0, _timer - Time.deltaTime);

            if (_timer == 0)
                IsFinished = true;

            return shake;
        }
    }
}
