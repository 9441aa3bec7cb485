using Unity.Mathematics;
using UnityEngine;

namespace KinematicCharacterController
{
    /// <summary>
    /// Moves a capsule kinematically each physics step: the CharacterController sets the velocity,
    /// the capsule is swept along it against the collidable layers, each hit is reported to the
    /// controller and the move slides along the surface, and, while GroundingState is on, the
    /// capsule is probed for ground below and kept on it.
    /// </summary>
    public class KinematicCharacterMotor : MonoBehaviour
    {
        private const float SKIN_WIDTH = 0.01f;
        private const float GROUND_PROBE_DISTANCE = 0.1f;
        private const int MAX_MOVE_ITERATIONS = 3;

        [ReadOnly]
        public BounceCapsuleCollider Capsule;

        [SerializeField] private SerializableCollisionQueryFilter _collidableLayers;
        [SerializeField] private float _maxStableSlopeAngle = 60f;

        public ICharacterController CharacterController;

        /// <summary>
        /// The result of the last ground probe.
        /// </summary>
        public CharacterGroundingReport GroundingStatus;

        /// <summary>
        /// While on, the motor probes for ground after each move and keeps the capsule on stable
        /// ground; off, it moves only as the velocity says.
        /// </summary>
        public bool GroundingState = true;

        private Transform _transform;
        private Vector3 _velocity;
        private bool _fieldsCached;

        private void Awake()
        {
            BR_EnsureFieldsCached();
        }

        /// <summary>
        /// Looks up the transform and, when none was assigned, the capsule on this object; only the
        /// first call does.
        /// </summary>
        public void BR_EnsureFieldsCached()
        {
            if (_fieldsCached)
                return;

            _transform = transform;
            if (Capsule == null)
                Capsule = GetComponent<BounceCapsuleCollider>();
            _fieldsCached = true;
        }

        /// <summary>
        /// The capsule's center is raised by yOffset from the object's origin.
        /// </summary>
        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            BR_EnsureFieldsCached();
            Capsule.Radius = radius;
            Capsule.Height = height;
            Capsule.Center = new float3(0f, yOffset, 0f);
        }

        /// <summary>
        /// Puts the object at position at once; with bypassInterpolation the velocity carried from
        /// the last step is dropped too.
        /// </summary>
        public void SetPosition(Vector3 position, bool bypassInterpolation = true)
        {
            BR_EnsureFieldsCached();
            _transform.position = position;
            if (bypassInterpolation)
                _velocity = Vector3.zero;
        }

        private void FixedUpdate()
        {
            if (CharacterController == null)
                return;

            BR_EnsureFieldsCached();
            float deltaTime = Time.fixedDeltaTime;

            CharacterController.UpdateVelocity(ref _velocity, deltaTime);

            Vector3 position = _transform.position;
            Vector3 move = _velocity * deltaTime;

            for (int i = 0; i < MAX_MOVE_ITERATIONS && move.sqrMagnitude > 0f; i++)
            {
                float distance = move.magnitude;
                Vector3 direction = move / distance;

                // A surface the capsule only touches, facing across or along the move (the ground under a
                // step sideways), does not stop it.
                if (!Sweep(position, direction, distance + SKIN_WIDTH, out BouncePhysics.HitInfo hit)
                    || Vector3.Dot(direction, hit.normal) >= 0f)
                {
                    position += move;
                    break;
                }

                // The capsule goes up to the surface, less the skin, and the rest of the move
                // slides along it.
                float travel = Mathf.Max(0f, hit.distance - SKIN_WIDTH);
                position += direction * travel;

                Vector3 normal = hit.normal;
                var report = new HitStabilityReport
                {
                    IsStable = Vector3.Angle(normal, Vector3.up) <= _maxStableSlopeAngle,
                    InnerNormal = normal,
                    OuterNormal = normal,
                };
                CharacterController.OnMovementHit(normal, hit.point, ref report);

                move = Vector3.ProjectOnPlane(direction * (distance - travel), normal);
                _velocity = Vector3.ProjectOnPlane(_velocity, normal);
            }

            GroundingStatus = default;
            if (GroundingState)
                ProbeGround(ref position);

            _transform.position = position;
        }

        private void ProbeGround(ref Vector3 position)
        {
            if (!Sweep(position, Vector3.down, GROUND_PROBE_DISTANCE + SKIN_WIDTH, out BouncePhysics.HitInfo hit))
                return;

            Vector3 normal = hit.normal;
            GroundingStatus.FoundAnyGround = true;
            GroundingStatus.GroundNormal = normal;
            GroundingStatus.InnerGroundNormal = normal;
            GroundingStatus.GroundCollider = hit;
            GroundingStatus.IsStableOnGround = Vector3.Angle(normal, Vector3.up) <= _maxStableSlopeAngle;

            if (GroundingStatus.IsStableOnGround)
                position += Vector3.down * Mathf.Max(0f, hit.distance - SKIN_WIDTH);
        }

        /// <summary>
        /// Sweeps the capsule's lower sphere from the object at position along direction.
        /// </summary>
        private bool Sweep(Vector3 position, Vector3 direction, float distance, out BouncePhysics.HitInfo hit)
        {
            float radius = Capsule.Radius;
            float3 bottomSphereCenter = (float3)position + Capsule.Center + new float3(0f, -Capsule.Height * 0.5f + radius, 0f);
            return BouncePhysics.SphereCast(bottomSphereCenter, radius, direction, out hit, distance, _collidableLayers);
        }
    }
}
