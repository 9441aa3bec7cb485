/*
 * Drives a board piece through idle, carried and dropping states, and adds a per-piece tilt and a
 * flying bob to its visuals. `SwitchState` resets the timers for each state. `Update` advances a
 * drop and the flying bob, while carrying advances only when `ExternalUpdate` is called each frame
 * from a `MovableHandle`. When not owned, `ExternalUpdate` eases toward networked `Correct*`
 * values. `LateUpdate` applies the tilt and records the horizontal movement that the next
 * `CarryingUpdate` turns into a swing of `Visual`. `Awake` caches the transform that the movement
 * methods use, and a subclass must call `InitMovable` to seed heights, rotations and colliders
 * before the piece moves.
 */
using DataModel;
using Photon;
using Tweening;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using static Unity.Mathematics.math;
using Time = UnityEngine.Time;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public abstract class MovableBoardAsset : MonoBehaviour
{
    /// <summary>
    /// `Update` advances `Dropping` itself. `Carrying` only progresses through `ExternalUpdate`.
    /// `Idle` has no per-frame work.
    /// </summary>
    public enum State
    {
        Idle,
        Dropping,
        Carrying
    }

    /// <summary>
    /// When true, carrying keeps `movableOffset` at zero height and a drop also calls the
    /// indicator's `Drop`. Setting it directly skips the transition tween and the indicator
    /// toggling done by `EnableFlying`.
    /// </summary>
    public bool IsFlying;

    /// <summary>
    /// Sampled at time since level load plus `_flyingTimeOffset`: x at t and z at t + 0.5, giving
    /// `Visual` a horizontal bob.
    /// </summary>
    [Header("Flying")]
    [SerializeField]
    private AnimationCurve _floatCurve = new();

    /// <summary>
    /// Evaluated at `_flyingTransitionTimer` (0..1) to scale how far `Visual` rises while flying.
    /// </summary>
    [FormerlySerializedAs("_startFloatingCurve")] [SerializeField]
    private AnimationCurve _startFlyingCurve = new();

    [FormerlySerializedAs("_endFloatingCurve")] [SerializeField]
    private AnimationCurve _endFlyingCurve = new();

    /// <summary>
    /// Divided by `BoardAssetScale` before use, so a subclass reporting a larger scale gets a
    /// proportionally smaller local lift.
    /// </summary>
    [FormerlySerializedAs("_floatingHeightOffset")] [SerializeField]
    private float _flyingHeightOffset = 0.3f;

    /// <summary>
    /// Its local Y holds the pickup lift while carrying. When a drop starts, that lift is added to
    /// `_dropHeight` so the fall starts from the lifted height.
    /// </summary>
    [SerializeField] protected Transform movableOffset;
    [SerializeField] protected FlyingIndicator _flyingIndicator;

    [SerializeField] protected GameObject _container;
    public Transform Visual;
    public Transform Rotator;
    /// <summary>
    /// Used as the carrying lift, as the clearance added above other pieces in `MoveToPointerLoc`,
    /// and as the first argument to the camera shake.
    /// </summary>
    public const float _PICKUP_HEIGHT = 0.25f;

    [SerializeField] private AudioEvent _audioHitBoard;
    [SerializeField] private AudioEvent _audioHitBoardHard;

    [SerializeField] private LayerMask dropAvoidMask;

    [SerializeField] protected Transform _indicator;
    [SerializeField] private Transform _stretchLineIndicator;

    [SerializeField] private SerializableCollisionQueryFilter _indicatorMask;

    [SerializeField] protected Renderer[] _pickableIndicatorRenderers;

    /// <summary>
    /// Runs from its current value to 1 over 1 s when flying starts, and back to 0 over 0.35 s when
    /// it ends.
    /// </summary>
    private float _flyingTransitionTimer;
    /// <summary>
    /// Replaced by a random 2..3 on every drop, so a drop lasts 1/multiplier seconds, about
    /// 0.33–0.5 s.
    /// </summary>
    private float _dropTimerMultiplier = 4.5f;

    /// <summary>
    /// Gates the dust effect and impact sounds in `DropUpdate`. With the base value false, only
    /// tall, non-flying pieces give feedback on landing.
    /// </summary>
    public virtual bool HasDroppedIn => false;

    #region Pickup

    [HeaderAttribute("Pickup")]
    [SerializeField]
    private AnimationCurve _pickupCurve;

    /// <summary>
    /// Seconds since entering `Carrying`, and the input to `_pickupCurve`.
    /// </summary>
    private float _carryTimer;

    /// <summary>
    /// Horizontal positions with y zeroed. Their frame-to-frame difference drives the carry swing.
    /// </summary>
    private Vector3 _lastPosition;
    private Vector3 _positionDelta;

    #endregion

    #region Tilt

    /// <summary>
    /// Rest rotation of `Visual` captured in `InitMovable`. Dropping, carrying and flying all slerp
    /// back toward it.
    /// </summary>
    private Quaternion _originalRotation;
    private Matrix4x4 _tiltMatrix;
    public float _tiltAmount;
    /// <summary>
    /// Pivot point on the base's edge, set by `TiltPiece`, about which `UpdateTilt` rotates the
    /// container.
    /// </summary>
    public Vector3 _tiltLocation;

    #endregion

    #region Properties

    public float3 LastDropLocation => _dropDest;
    /// <summary>
    /// Height that `CarryingUpdate` eases toward. On non-owners it is replaced by `CorrectHeight`
    /// each carry frame.
    /// </summary>
    public float TargetHeight;
    private float _currentHeight;

    /// <summary>
    /// Networked targets. `ExternalUpdate` lerps position and `Rotator` toward these when this
    /// client does not own the handle.
    /// </summary>
    public Vector3 CorrectPos;
    public float CorrectHeight;
    public Quaternion CorrectRotation;

    protected float _height { get; private set; }
    protected float _radius { get; private set; }

    public Transform MoveableOffset => movableOffset;

    public FlyingIndicator FlyingIndicator => _flyingIndicator;


    protected virtual float BoardAssetScale => 1;

    #endregion

    #region Drop

    /// <summary>
    /// Maps normalized drop time to progress between `_dropHeight` and `_dropDest.y`.
    /// </summary>
    private static readonly AnimationCurve _dropCurve = new(new Keyframe(0f, 0f, 0.3455268f, 0.3455268f),
        new Keyframe(0.4062846f, 0.9966777f, 5.829233f, -0.6318785f),
        new Keyframe(0.7219261f, 0.9970086f, 0.6214617f, -0.3826531f), new Keyframe(1f, 1f, 0.2934428f, -0.01988427f));

    /// <summary>
    /// Starts as `Idle`, the enum's zero value.
    /// </summary>
    protected State _currentState;
    private float _dropHeight;
    private float _dropTimer;
    private Vector3 _dropDest;
    private bool _dropEffectPlayed = false;

    #endregion

    /// <summary>
    /// `Visual`'s local Y after `InitMovable` applied the head offset; the base the flying lift is
    /// added to.
    /// </summary>
    private float _visualTransformHeight;
    /// <summary>
    /// Evaluated at seconds since `TiltPiece` to give the tilt angle in degrees.
    /// </summary>
    public AnimationCurve _hitCurve;
    private float _tiltTimer;
    private Transform _transform;
    /// <summary>
    /// Keeps the flying bob running while the timer fades back to 0 after flying ends. The fade's
    /// completion callback clears it.
    /// </summary>
    private bool _floatTransition = false;
    /// <summary>
    /// Random per piece so pieces do not bob in step.
    /// </summary>
    private float _flyingTimeOffset;
    private Tween flyingEffectTween;

    private float _targetDeltaRotSpeed;
    private float _currentDeltaRotSpeed;

    [SerializeField] private SerializableCollisionQueryFilter _tileAndMatQuery;
    /// <summary>
    /// The sphere casts require every hit from this filter to carry a `MovableBoardAsset` POI,
    /// otherwise they throw.
    /// </summary>
    [SerializeField] private SerializableCollisionQueryFilter _creatureQuery;
    

    protected void InitMovable(Vector3 position, Quaternion rotation, float height, float radius, Vector3 headPos,
        float scale, ShaderStateRef shaderStateRef = default)
    {
        // `Rotator` takes the given rotation, while `Visual`'s current local rotation becomes the
        // rest rotation.
        Rotator.localRotation = rotation;
        _originalRotation = Visual.localRotation;

        // All height fields start at the spawn height so carrying does not ease up from zero.
        _dropHeight = position.y;
        CorrectHeight = _dropHeight;
        TargetHeight = _dropHeight;
        _currentHeight = _dropHeight;
        CorrectPos = position;
        CorrectRotation = Rotator.localRotation;

        _dropTimerMultiplier = Random.Range(2f, 3f);
        _dropDest = position;
        _height = height;
        _radius = radius;
        _container.transform.localScale = float3(scale);

        SetPickupRotatorHeight(headPos);
        // Example: height 1, radius 0.5, scale 2 gives a capsule 2 tall and a base sphere of
        // radius 0.8.
        UpdateColliders(_height * scale, _radius * 0.8f * scale);

        _visualTransformHeight = Visual.transform.localPosition.y;
        _flyingTimeOffset = Random.Range(0.1f, 6);

        if (_flyingIndicator != null)
        {
            _flyingIndicator.Init(shaderStateRef);
        }
    }

    private void Awake()
    {
        // Cached transform used by the movement and rotation methods, so those rely on `Awake`
        // having run.
        _transform = transform;
    }

    /// <summary>
    /// Called to visually pickup the board immediately
    /// </summary>
    public void Pickup()
    {
        OnLocalPickup();
    }

    protected virtual void OnLocalPickup()
    {
    }

    protected virtual void OnLocalDrop(Vector3 dropDest, float height)
    {
    }

    /// <summary>
    /// Called to move the board while it's being carried
    /// </summary>
    public void MoveTo(Vector3 pos, bool pickupLift = true)
    {
        // Up to 10 hits, in a temporary native buffer disposed when the method returns.
        using var hits = new NativeArray<BouncePhysics.HitInfo>(10, Allocator.TempJob, NativeArrayOptions.ClearMemory);
        
        Vector3 position = _transform.position;
        Ray ray = new Ray(position + new Vector3(0, 1.5f, 0), -Vector3.up);
        int hitCount = BouncePhysics.SphereCastNonAlloc(ray, 0.32f, hits, 2, _creatureQuery, false);
        Debug.DrawRay(ray.origin,ray.direction * 10,Color.white);

        float max = position.y;
        for (int i = 0; i < hitCount; i++)
        {
            var raycastHit = hits[i];
            if (raycastHit.GetPhysicsBody()?.POI is MovableBoardAsset other)
            {
                //Is some other movable, adjust
                if (other != this)
                {
                    if (max < raycastHit.point.y)
                    {
                        max = raycastHit.point.y;
                    }
                    Debug.DrawRay(raycastHit.point, raycastHit.normal * 1,Color.white);
                }
            }
            else
            {
                // Any hit without a movable POI aborts the move, so the query filter must only
                // return movable bodies.
                throw new System.Exception("Invalid result from cast");
            }
        }
     
        // `SetPosition` places `pos` including y. While carrying, `CarryingUpdate` then replaces y
        // with a value eased toward this target.
        TargetHeight = pos.y;
        SetPosition(pos);
    }

    /// <summary>
    /// Called to jump to a specific height and location, freezing all other position related vars
    /// </summary>
    public void JumpTo(float3 pos)
    {
        transform.position = pos;
        TargetHeight = pos.y;
        CorrectHeight = pos.y;
    }

    /// <summary>
    /// Teleport to pointer location
    /// </summary>
    public void MoveToPointerLoc(Vector3 pos)
    {
        using var hits = new NativeArray<BouncePhysics.HitInfo>(10, Allocator.TempJob, NativeArrayOptions.ClearMemory);
        
        Vector3 position = _transform.position;
        Ray ray = new Ray(position + new Vector3(0, 1.5f, 0), -Vector3.up);
        int hitCount = BouncePhysics.SphereCastNonAlloc(ray, 0.32f, hits, 2, _creatureQuery, false);
        Debug.DrawRay(ray.origin,ray.direction * 10,Color.white);

        float max = pos.y;
        for (int i = 0; i < hitCount; i++)
        {
            var raycastHit = hits[i];
            if (raycastHit.GetPhysicsBody()?.POI is MovableBoardAsset other)
            {
                //Is some other movable, adjust
                if (other != this)
                {
                    if (max < raycastHit.point.y)
                    {
                        max = raycastHit.point.y;
                    }
                    Debug.DrawRay(raycastHit.point, raycastHit.normal * 1,Color.white);
                }
            }
            else
            {
                throw new System.Exception("Invalid result from cast");
            }
        }
     
        TargetHeight = Mathf.Max(max, pos.y) + _PICKUP_HEIGHT;
        SetPosition(pos);
    }

    /// <summary>
    /// Used when dropping the actual piece
    /// </summary>
    /// <param name="dropDestination"></param>
    public void Drop(Vector3 dropDestination, float height)
    {
        _dropDest = dropDestination;
        _dropHeight = height;
        SwitchState(State.Dropping);
        OnLocalDrop(_dropDest, height);
    }

    /// <summary>
    /// Used when the message for dropping has been received, so we can show the drop animation
    /// </summary>
    public void DropRpcReceived(Vector3 dest, float height)
    {
        _dropDest = dest;
        _dropHeight = height;
        SwitchState(State.Dropping);
    }

    /// <summary>
    /// `Vector3.Angle` is unsigned, so the dot with `-Rotator.up` picks the turn direction. Each
    /// frame turns angle × capped dt × 15; at 60 fps that is 25% of the remaining angle.
    /// </summary>
    public void RotateTowards(Vector3 position)
    {
        position.y = 0;
        var p = _transform.position;
        p = new Vector3(p.x, 0, p.z);
        Vector3 fwd = -(p - position).normalized;
        float angle = Vector3.Angle(new Vector3(-Rotator.right.x, 0, -Rotator.right.z), fwd);
        float dot = Vector3.Dot(-Rotator.up, fwd);

        if (Vector3.Distance(p, position) > Threshold)
        {
            Rotator.Rotate(0, 0, (dot < 0 ? -angle : angle) * min(Time.deltaTime, TimeStepThreshold) * 15,
                Space.Self);
        }
    }

    /// <summary>
    /// Applies the whole signed angle in one step instead of easing.
    /// </summary>
    public void JumpRotationTowards(Vector3 position)
    {
        position.y = 0;
        var p = _transform.position;
        p = new Vector3(p.x, 0, p.z);
        Vector3 fwd = -(p - position).normalized;
        float angle = Vector3.Angle(new Vector3(-Rotator.right.x, 0, -Rotator.right.z), fwd);
        float dot = Vector3.Dot(-Rotator.up, fwd);

        Rotator.Rotate(0, 0, dot < 0 ? -angle : angle, Space.Self);
    }

    public void JumpRotation(quaternion rot)
    {
        Rotator.localRotation = rot;
    }

    /// <summary>
    /// `mult` ramps from 0 at distance 0 to 1 at 0.5, so turning slows as the piece nears the
    /// point. The rate is 11 instead of 15.
    /// </summary>
    public void RotatePieceAwayFrom(Vector3 position)
    {
        position.y = 0;
        var p = _transform.position;
        p = new Vector3(p.x, 0, p.z);
        Vector3 fwd = ((p - position)*1000).normalized;
        float angle = Vector3.Angle(new Vector3(-Rotator.right.x, 0, -Rotator.right.z), fwd);
        float dot = Vector3.Dot(-Rotator.up, fwd);

        float distance = Vector3.Distance(p, position);
        float mult = Mathf.InverseLerp(0, .5f, distance);
        if (Vector3.Distance(p, position) > 0.001f)
        {
            Rotator.Rotate(0, 0, (dot < 0 ? -angle : angle) * min(Time.deltaTime, TimeStepThreshold) * 11 * mult,
                Space.Self);
        }
    }

    /// <summary>
    /// Restarts the hit curve. A zero direction puts the pivot at the centre and yields no tilt
    /// axis.
    /// </summary>
    public void TiltPiece(Vector3 direction)
    {
        _tiltTimer = 0;
        _tiltLocation = direction.normalized * _radius;
    }


    /// <summary>
    /// A repeated state returns early, so its timers are not reset.
    /// </summary>
    public void SwitchState(State state)
    {
        if (state == _currentState)
        {
            return;
        }

        switch (state)
        {
            case State.Dropping:
                // Example: drop height 1 with a 0.25 lift starts the fall at 1.25.
                if (movableOffset.localPosition.y > 0)
                {
                    _dropHeight += movableOffset.localPosition.y;
                }

                _dropTimer = 0;
                _dropEffectPlayed = false;
                _dropTimerMultiplier = Random.Range(2f, 3f);
                if (IsFlying)
                {
                    _flyingIndicator.Drop();
                }
                break;
            case State.Carrying:
                _carryTimer = 0;
                movableOffset.localPosition = new Vector3(0,
                    IsFlying ? 0 : Mathf.LerpUnclamped(0, _PICKUP_HEIGHT, ((float) _pickupCurve.Evaluate(_carryTimer))),
                    0);
                // Seeds the last position so the first carry delta is not a jump from a stale
                // value.
                var p = transform.position;
                _lastPosition = new Vector3(p.x, 0, p.z);
                if (IsFlying)
                {
                    _flyingIndicator.Pickup();
                }
                break;
            case State.Idle:
                break;
        }

        _currentState = state;
    }


    /// <summary>
    /// Runs after `Update`, so the recorded delta includes this frame's movement; overrides must
    /// call the base.
    /// </summary>
    protected virtual void LateUpdate()
    {
        UpdateTilt();
        SetPositionDeltaValue();
    }

    /// <summary>
    /// Resets the container to its local identity pose each frame, then rotates it about the pivot.
    /// The axis (z, -x) is perpendicular to the tilt direction. Example: `_tiltLocation` (0.5, 0,
    /// 0) gives axis (0, -1), a rotation about Z by minus the curve value.
    /// </summary>
    private void UpdateTilt()
    {
        _container.transform.localPosition = Vector3.zero;
        _container.transform.localRotation = Quaternion.identity;
        _tiltTimer += Time.deltaTime;
        var p = -_tiltLocation;
        Vector2 swapped = new Vector2(_tiltLocation.z, -_tiltLocation.x).normalized;
        _tiltMatrix.SetTRS(_container.transform.position + _tiltLocation,
            Quaternion.identity * Quaternion.Euler(swapped.x * _hitCurve.Evaluate(_tiltTimer), 0,
                swapped.y * _hitCurve.Evaluate(_tiltTimer)), Vector3.one);
        // Pivot plus the rotated offset back to the origin, so the container turns about the pivot
        // instead of its own centre.
        _container.transform.position = _tiltMatrix.MultiplyPoint3x4(p);
        _container.transform.rotation = _tiltMatrix.ExtractRotation();
    }

    /// <summary>
    /// Needs both collider components on this GameObject. The capsule centre at half height puts
    /// its bottom at the origin.
    /// </summary>
    protected void UpdateColliders(float height, float baseRadius)
    {
        var collider = GetComponent<BounceCapsuleCollider>();
        collider.Height = height;
        collider.Center = new float3(0,height / 2,0);
        var baseCollider = GetComponent<BounceSphereCollider>();
        baseCollider.Radius = baseRadius;
    }

    /// <summary>
    /// `MovableHandle` calls this every frame with ownership. Non-owners ease at an uncapped rate
    /// of dt × 12. Carrying is only advanced here, so a piece without a handle does not follow
    /// while carried.
    /// </summary>
    public void ExternalUpdate(bool isMine)
    {
        if (!isMine)
        {
            transform.position = Vector3.Lerp(transform.position, CorrectPos, Time.deltaTime * 12);
            Rotator.localRotation = Quaternion.Slerp(Rotator.localRotation, CorrectRotation, Time.deltaTime * 12);
        }

        if (_currentState == State.Carrying)
        {
            CarryingUpdate(isMine);
        }
    }

    public void EnableFlying(bool value)
    {
        if(IsFlying == value)
        {
            return;
        }

        // Set before either branch so the bob keeps updating during both the rise and the fade.
        _floatTransition = true;
        IsFlying = value;
        if (value)
        {
            OnFlyingEffectStart();
            _flyingIndicator.EnableIndicators();
            return;
        }

        OnFlyingEffectEnding();
        _flyingIndicator.DisableIndicators();
    }

    /// <summary>
    /// Keeps only the Z euler angle, the axis the rotate methods turn about, and syncs
    /// `CorrectRotation` so remote easing keeps it.
    /// </summary>
    public void ForceFixRotation()
    {
        var r = Rotator.localRotation.eulerAngles;
        r.x = 0;
        r.y = 0;
        Rotator.localRotation = Quaternion.Euler(r);
        CorrectRotation = Rotator.localRotation;
    }


    protected virtual void OnFlyingEffectStart()
    {
        _floatTransition = true;
        // Starts from the current timer value, so re-enabling mid-fade continues from there.
        flyingEffectTween = Tween.to(_flyingTransitionTimer, 1f, 1f, Tween.EaseType.linear, (tween) =>
        {
            _flyingTransitionTimer = (float) tween.Value;
        }, null, 0f, false, 0);
    }

    protected virtual void OnFlyingEffectEnding()
    {
        // Stops the rise tween so two tweens do not write the timer at once.
        flyingEffectTween?.Destroy();
        flyingEffectTween = Tween.to(_flyingTransitionTimer, 0f, 0.35f, Tween.EaseType.easeOutExpo,
            (tween) =>
            {
                _flyingTransitionTimer = (float) tween.Value;
            },
            (tween) =>
            {
                _floatTransition = false;
            }, 0f, false, 0);
    }

    protected virtual void Update()
    {
        switch (_currentState)
        {
            case State.Idle:
                break;
            case State.Carrying:
                break;
            case State.Dropping:
                DropUpdate();
                break;
        }

        // Per-frame bob delta is the curve at t minus t − dt. Both the delta and the offset are
        // scaled by the transition timer × 1.5, reaching full strength at a timer of about 0.67.
        if (_floatTransition || IsFlying)
        {
            Vector3 floatingVector = new Vector3(
                _floatCurve.Evaluate(Time.timeSinceLevelLoad +
                                      _flyingTimeOffset),
                0,
                _floatCurve.Evaluate(
                    Time.timeSinceLevelLoad + 0.5f +
                    _flyingTimeOffset));

            Vector3 prevFrameFloatingVector = new Vector3(
                _floatCurve.Evaluate(Time.timeSinceLevelLoad +
                                      _flyingTimeOffset -
                                      Time.deltaTime),
                0,
                _floatCurve.Evaluate(
                    Time.timeSinceLevelLoad + 0.5f +
                    _flyingTimeOffset - Time.deltaTime));

            Vector3 floatingDelta = floatingVector - prevFrameFloatingVector;
            var lerp = Mathf.Clamp01(_flyingTransitionTimer * 1.5f);
            FlyingUpdate(floatingDelta * lerp, floatingVector * lerp);
        }
    }

    #region Update Methods

    /// <summary>
    /// Moves position without radius correction
    /// </summary>
    private void SetPosition(Vector3 pos)
    {
        _transform.position = pos;
    }


    private void DropUpdate()
    {
        // Tall pieces, where `Visual`'s local Y times container scale exceeds 2 (e.g. 1.2 × 2 =
        // 2.4), get heightScale 2.2 and trigger the shake.
        var colliderHeightScale = Visual.localPosition.y * _container.transform.localScale.y;

        float heightScale = colliderHeightScale > 2 ? 2.2f : 1;

        Visual.localRotation = Quaternion.Slerp(Visual.localRotation, _originalRotation, Time.deltaTime * 12);
        // Vertical motion follows the drop curve on the clamped timer, while horizontal motion
        // separately eases toward the destination at dt × 15.
        float droppingHeightForFrame = Mathf.Lerp(_dropHeight, _dropDest.y, _dropCurve.Evaluate(Mathf.Clamp01(_dropTimer)));

        Vector3 wantedPos = Vector3.Lerp(_transform.position, _dropDest, Time.deltaTime * 15);

        Vector3 wantedDroppingPos = new Vector3(
            wantedPos.x,
            droppingHeightForFrame,
            wantedPos.z);
        // Zeroed because `SwitchState` already folded the lift into `_dropHeight`.
        movableOffset.localPosition = Vector3.zero;

        SetPosition(wantedDroppingPos);
        _currentHeight = wantedDroppingPos.y;

        _dropTimer += Time.deltaTime * _dropTimerMultiplier;
        // Feedback fires once, about 45% into the drop. A fall of more than 0.5 above the
        // destination counts as hard.
        if (!_dropEffectPlayed && _dropTimer > 0.45f)
        {
            _dropEffectPlayed = true;
            if (_dropHeight > _dropDest.y + 0.5f)
            {
                if(HasDroppedIn)
                {
                    EffectManager.PlayEffect("CircleDust", new Vector3(wantedDroppingPos.x, _dropDest.y+0.02f, wantedDroppingPos.z));
                    AudioManager.Play(_audioHitBoardHard, wantedDroppingPos, 1f, 0);
                }
            }
            else
            {
                if (HasDroppedIn)
                {
                    AudioManager.Play(_audioHitBoard, wantedDroppingPos, 0.7f, 0);
                }
            }

            if (heightScale > 1 && !IsFlying)
            {
                TS_CameraShaker.CallShakeWithNoise(_PICKUP_HEIGHT, 1.2f, wantedDroppingPos, 1.3f);
                AudioManager.Play(_audioHitBoardHard, wantedDroppingPos, 1f, -0.4f);
            }
        }

        // Ends the drop with both heights snapped to the destination, so a later carry starts from
        // the landed height.
        if (_dropTimer >= 1)
        {
            TargetHeight = _dropDest.y;
            _currentHeight = _dropDest.y;
            SwitchState(State.Idle);
            if (!_dropEffectPlayed)
            {
                AudioManager.Play(_audioHitBoard, wantedDroppingPos, 0.7f, 0);
            }

            _dropEffectPlayed = false;
        }
    }

    /// <summary>
    /// Updates positions and rotation while carrying
    /// </summary>
    private void CarryingUpdate(bool isMine)
    {
        // Non-owners follow the networked height instead of their own target.
        if (!isMine)
        {
            TargetHeight = CorrectHeight;
        }

        var d = _positionDelta;
        // Swing speed is horizontal movement × a factor lerped from 65 to 18 as scaled `Visual`
        // height goes from 1.5 to 3. Example: moving 0.05 per frame at height 1 gives 3.25.
        _targetDeltaRotSpeed = _positionDelta.magnitude *
                               Mathf.Lerp(65, 18, Mathf.InverseLerp(1.5f,3,
                                   Visual.localPosition.y *
                                   _container.transform.localScale.y));

        _currentDeltaRotSpeed = Mathf.Lerp(_currentDeltaRotSpeed, _targetDeltaRotSpeed, min(Time.deltaTime, TimeStepThreshold) * 12);

        var delta = Visual.transform.InverseTransformVector(d.normalized) * _currentDeltaRotSpeed;

        //Finding a rotation wanted
        var wantRotdeltaRot = Visual.localRotation * Quaternion.Euler(-delta.y, delta.x, delta.z);

        //if the target rotation angle is not so far from the resetted OG rotation, lerp to it
        if (Quaternion.Angle(_originalRotation, wantRotdeltaRot) < 88)
        {
            Visual.transform.localRotation = Quaternion.Slerp(wantRotdeltaRot, _originalRotation,
                min(Time.deltaTime, TimeStepThreshold) * 7);
        }

        var p = transform.position;
        // Capped dt keeps these factors below 1, e.g. 0.08 × 12 = 0.96, so lerps never overshoot
        // on a long frame.
        _currentHeight = Mathf.Lerp(_currentHeight, TargetHeight, min(Time.deltaTime, TimeStepThreshold) * 9);
        p.y = _currentHeight;
        transform.position = p;
        movableOffset.localPosition = new Vector3(0,
            IsFlying ? 0 : Mathf.LerpUnclamped(0, _PICKUP_HEIGHT, ((float) _pickupCurve.Evaluate(_carryTimer))),
            0);
        _carryTimer += Time.deltaTime;
    }

    /// <summary>
    /// Minimum horizontal distance before `RotateTowards` turns.
    /// </summary>
    const float Threshold = 0.0002f;
    const float TimeStepThreshold = 0.08f;


    /// <summary>
    /// Sets `Visual`'s x and z to the bob offset outright instead of adding to them. It nudges
    /// rotation along the bob direction by 64 × the delta magnitude, then eases it back toward
    /// rest.
    /// </summary>
    private void FlyingUpdate(Vector3 floatingDelta, Vector3 movement)
    {
        Vector3 localPos = Visual.transform.localPosition;
        float rotationMultiplier = floatingDelta.magnitude * 64;

        Vector3 dir = Visual.transform.InverseTransformVector(floatingDelta.normalized);

        localPos.y = _visualTransformHeight + _startFlyingCurve.Evaluate(_flyingTransitionTimer) *
            (_flyingHeightOffset / BoardAssetScale);
        localPos.x = movement.x;
        localPos.z = movement.z;

        Visual.transform.localPosition = localPos;
        Visual.transform.localRotation *= Quaternion.Euler(-dir.y * rotationMultiplier, dir.x * rotationMultiplier,
            dir.z * rotationMultiplier);
        Visual.localRotation =
            Quaternion.Slerp(Visual.localRotation, _originalRotation, Time.deltaTime * 7);
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Compares against the position recorded last `LateUpdate`, or on entering `Carrying`.
    /// </summary>
    private void SetPositionDeltaValue()
    {
        var p = _transform.position;
        var newPos = new Vector3(p.x, 0, p.z);
        _positionDelta = newPos - _lastPosition;
        _lastPosition = newPos;
    }

    /// <summary>
    /// Raises `Visual`'s local Y to `headPos.y` and moves `Rotator`'s local z back by the same
    /// amount. Example: `Visual` y 0.2 and head 1.0 give a diff of 0.8, so `Visual` y becomes 1.0
    /// and `Rotator` z drops by 0.8.
    /// </summary>
    private void SetPickupRotatorHeight(float3 headPos)
    {
        var visualPos = Visual.localPosition;
        var diff = headPos.y - visualPos.y;
        visualPos.y += diff;
        var rotatorPos = Rotator.localPosition;
        rotatorPos.z -= diff;
        Visual.localPosition = visualPos;
        Rotator.localPosition = rotatorPos;
    }

    #endregion
}
