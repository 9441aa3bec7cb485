/*
 * Drives a kinematic character motor for a creature by serving as the motor's controller. Callers
 * set a target velocity, and each motor velocity update hands it to the active state (normal,
 * flying or climbing), which writes the motor's current velocity. A one-frame move skips the
 * states for exactly one update. Walking switches to climbing on hits whose normal has a dot below
 * 0.5 with the target direction, and climbing returns to walking after 0.25 s without such hits.
 * EnableNav must run first, since it clears the target velocity, places the capsule and picks the
 * start state.
 */
using KinematicCharacterController;
using Unity.Mathematics;
using UnityEngine;

public class CreatureNavigationController : MonoBehaviour, ICharacterController
{
    /// <summary>
    /// Each state reads and writes the owner's private fields and switches states through this
    /// machine.
    /// </summary>
    private readonly SimpleStateMachine<BaseState, States> _stateMachine = new SimpleStateMachine<BaseState, States>();

    [SerializeField] private KinematicCharacterMotor _motor;
    [SerializeField] private SerializableCollisionQueryFilter _findLedgeMask;
    
    [SerializeField] private Transform _debugCapsule;
    public enum States { Normal, Flying, Climbing }

    /// <summary>
    /// Set by OneFrameVelocityMove and cleared by the next UpdateVelocity; while set,
    /// SetTargetVelocity ignores new values so the queued displacement is not overwritten.
    /// </summary>
    private bool _singleFrameVelocityJump;
    private float _desiredFlyingHeight;
    private float3 _targetVelocity;


    private void OnGUI()
    {
    }

    private void Awake()
    {
        _motor.CharacterController = this;

        _stateMachine.AddState(States.Normal, new NormalState(this));
        _stateMachine.AddState(States.Flying, new FlyingState(this));
        _stateMachine.AddState(States.Climbing, new ClimbingState(this));
    }

    public void DisableNav()
    {
        gameObject.SetActive(false);
    }

    public void SetSize(float radius, float yOffset = 0.8f)
    {
        // Height is twice the radius but at least 0.4: radius 0.3 gives 0.4, radius 0.5 gives 1.0.
        var height = (radius > 0.4f ? radius * 2 : 0.4f);

        _motor.SetCapsuleDimensions(radius, height, yOffset);
    }

    /// <summary>
    /// Height of flying target
    /// </summary>
    public void UpdateDesiredFlyingHeight(float height)
    {
        _desiredFlyingHeight = height;
    }

    public void EnableNav(float3 position, States startState = States.Normal)
    {
        SetTargetVelocity(float3.zero);

        _motor.BR_EnsureFieldsCached();

        gameObject.SetActive(true);
        // forceMove is true, so the motor's position is set as well as the transform.
        SetCapsuleBottomPosition(position, true);

        _stateMachine.SwitchState(startState);
    }

    public void EnableFlyingNav(float3 position, float desiredFlyingHeight)
    {
        UpdateDesiredFlyingHeight(desiredFlyingHeight);
        EnableNav(position, States.Flying);
    }

    public void ForceMove(float3 position)
    {
        _motor.SetPosition(position, true);
    }

    /// <summary>
    /// jumps in a speciefied direction in one Frame
    /// </summary>
    public void OneFrameVelocityMove(float3 distance)
    {
        _singleFrameVelocityJump = true;
        // Holds a displacement, not a velocity, until UpdateVelocity divides it by deltaTime.
        _targetVelocity = distance;
    }


    public void SetTargetVelocity(float3 value, bool gravity = false)
    {
        if(!_singleFrameVelocityJump)
            _targetVelocity = value;
    }


    public void SetGroundingState(bool newState)
    {
        _motor.GroundingState = newState;
    }

    public void OnMovementHit(Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
    {
        _stateMachine.GetState().OnMovementHit(hitNormal, hitPoint, ref hitStabilityReport);
    }

    public void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
    {
        if (_singleFrameVelocityJump)
        {
            // A displacement of (1,0,2) with deltaTime 0.02 becomes velocity (50,0,100), covering
            // that distance in one step.
            var deltaTimeVector = new float3(deltaTime, deltaTime, deltaTime);
            currentVelocity = ControllerManager.SafeDivide(_targetVelocity, deltaTimeVector);
            _targetVelocity = float3.zero;
            _singleFrameVelocityJump = false;
        }
        else
            _stateMachine.GetState().UpdateVelocity(ref currentVelocity, deltaTime);
    }

    /// <returns>die Position des unteren Endes des Capsulecolliders, ignoriert parent</returns>
    public float3 GetCapsuleBottomPosition()
    {
        // With capsule center (0,1,0) and height 2, the bottom is at the transform's own height.
        return (float3)transform.position + _motor.Capsule.Center + new float3(0, -_motor.Capsule.Height * 0.5f,0);
    }

    /// <summary>
    /// Sets the GameObject's position to match the desired showd bottom-position-value of the capsule collider
    /// </summary>
    public void SetCapsuleBottomPosition(float3 pos, bool forceMove = false)
    {
        // Inverse of GetCapsuleBottomPosition: adds half the height and removes the center offset.
        var newPosition = pos + new float3(0, _motor.Capsule.Height * 0.5f, 0) - _motor.Capsule.Center; //position of Gameobject, not Collider

        if (forceMove)
            ForceMove(newPosition);
        transform.position = newPosition;
    }


    private void OnDrawGizmos()
    {
        Gizmos.DrawSphere(GetCapsuleBottomPosition(), 0.1f);

        Gizmos.DrawWireCube(transform.position,Vector3.one *0.2f);
    }


    private class BaseState : SimpleState<CreatureNavigationController>
    {
        protected BaseState(string name, CreatureNavigationController owner) : base(name, owner)
        {
        }

        public virtual void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
        {
        }

        public virtual void OnMovementHit(Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
        {
        }
    }

    private class NormalState : BaseState
    {
        private const float _CHECK_PARAMETER = 0.4f;
        private const float _HEIGHT_OFFSET = 0.4f;

        public NormalState(CreatureNavigationController owner) : base("NormalState", owner)
        {
        }

        public override void Begin()
        {
            _owner.SetGroundingState(true);
        }

        public override void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
        {
            // The ray starts 0.4 above the capsule bottom so the 0.4-radius sphere cast begins
            // inside the capsule.
            var ray = new Ray((Vector3)_owner.GetCapsuleBottomPosition() + Vector3.up * _HEIGHT_OFFSET, Vector3.down);
            Vector3 offset = new Vector3(0, 0, 0);

            // Only runs when grounding is enabled but the motor has lost stable ground, such as
            // when stepping off a ledge.
            if (!_owner._motor.GroundingStatus.IsStableOnGround && _owner._motor.GroundingState)
            {
                // A hit closer than 0.8 adds downward speed covering that distance this step: a
                // distance of 0.5 with deltaTime 0.02 adds -25 to y.
                if (BouncePhysics.SphereCast(ray,_CHECK_PARAMETER,out BouncePhysics.HitInfo hit,1000, _owner._findLedgeMask) &&
                    hit.distance < (_CHECK_PARAMETER * 2))
                    offset.y -= hit.distance / deltaTime;
            }

            currentVelocity = _owner._targetVelocity;
            currentVelocity += offset;
        }

        public override void OnMovementHit(Vector3 hitNormal, Vector3 hitPoint,
            ref HitStabilityReport hitStabilityReport)
        {
            // A zero target velocity normalizes to zero, giving a dot of 0, so any hit then
            // switches to climbing.
            if (math.dot(Vector3.Normalize(_owner._targetVelocity), hitNormal) < 0.5)
                _owner._stateMachine.SwitchState(States.Climbing);
        }
    }

    private class ClimbingState : BaseState
    {
        private const float _CHECK_PARAMETER = 0.4f;
        private const float _HEIGHT_OFFSET = 0.4f;

        private float _timer;
        private Vector3 _lastHitDir;
        private bool _isClimbing = true;

        public ClimbingState(CreatureNavigationController owner) : base("ClimbingState", owner)
        {
        }


        public override void Begin()
        {
            // Grounding is turned off so the motor does not snap the creature back onto the ground
            // while it climbs.
            _owner.SetGroundingState(false);
            _isClimbing = true;
            _timer = 0;
            base.Begin();
        }

        public override void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
        {
            currentVelocity = _owner._targetVelocity;
            if (_isClimbing)
            {
                // upFactor is the cosine between the wall direction and the target direction:
                // moving straight into the wall gives 1, so the full target speed is added upward,
                // and a 60 degree angle gives 0.5.
                float upFactor = Mathf.Max(0.0f, Vector3.Dot(_lastHitDir.normalized,
                    math.normalizesafe(_owner._targetVelocity))); //for angle > 90° it is 0

                currentVelocity += new Vector3(0, math.length(_owner._targetVelocity) * upFactor, 0);
            }

            // Each qualifying hit resets the timer, so this only fires after more than 0.25 s pass
            // without a wall hit.
            if (_timer > 0.25f)
                _owner._stateMachine.SwitchState(States.Normal);

            _timer += deltaTime;
            // Cleared after every update, so the upward boost needs a fresh hit in the next step;
            // the boost right after Begin uses the last stored hit direction.
            _isClimbing = false;
        }

        public override void OnMovementHit(Vector3 hitNormal, Vector3 hitPoint,
            ref HitStabilityReport hitStabilityReport)
        {
            if (math.dot(Vector3.Normalize(_owner._targetVelocity), hitNormal) < 0.5)
            {
                // Stored negated, so it points into the wall.
                _lastHitDir = -hitNormal;
                _isClimbing = true;
                _timer = 0;
            }
        }
    }

    private class FlyingState : BaseState
    {
        public FlyingState(CreatureNavigationController owner) : base("FlyingState", owner)
        {
        }

        public override void End()
        {
            // Restores grounding so the next state can stand on the ground again.
            _owner.SetGroundingState(true);
        }

        public override void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
        {
            currentVelocity = _owner._targetVelocity;
            float curr = _owner.GetCapsuleBottomPosition().y;
            float des = _owner._desiredFlyingHeight;
            if (des > curr)
            {
                // Below the target height, stable grounding is turned off so the motor can lift
                // off.
                if (_owner._motor.GroundingStatus.IsStableOnGround)
                {
                    _owner.SetGroundingState(false);
                }

                currentVelocity.y = ControllerManager.SafeDeltaDivide(des - curr);
            }

            if (des < curr)
            {
                if (!_owner._motor.GroundingStatus.IsStableOnGround)
                {
                    // Above the target height and airborne, the creature falls at a fixed 18 units
                    // per second; once it is stable on the ground, its vertical speed is left as
                    // set.
                    currentVelocity.y = -18f;
                }
            }
        }
    }
}
