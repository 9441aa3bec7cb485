/*
 * Value types and a callback contract for a kinematic character controller; the report structs are
 * plain fields that start as false and zero until something sets them.
 */
using UnityEngine;

namespace KinematicCharacterController
{
    public struct CharacterGroundingReport
    {
        public bool FoundAnyGround;
        public bool IsStableOnGround;
        public bool SnappingPrevented;
        public Vector3 GroundNormal;
        public Vector3 InnerGroundNormal;
        public BouncePhysics.HitInfo GroundCollider;
    }

    public struct HitStabilityReport
    {
        public bool IsStable;
        public Vector3 InnerNormal;
        public Vector3 OuterNormal;

        public bool ValidStepDetected;
        public BouncePhysics.HitInfo SteppedCollider;

        public bool LedgeDetected;
        public bool IsOnEmptySideOfLedge;
        public float DistanceFromLedge;
        public bool IsMovingTowardsEmptySideOfLedge;
        public Vector3 LedgeGroundNormal;
        public Vector3 LedgeRightDirection;
        public Vector3 LedgeFacingDirection;
    }

    public interface ICharacterController
    {
        /// <summary>
        /// The report arrives by ref, so any edits the implementer makes to its fields are kept by
        /// the caller.
        /// </summary>
        void OnMovementHit(Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);

        /// <summary>
        /// Velocity is changed in place through the ref instead of being returned.
        /// </summary>
        void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime);
    }

    public struct RigidbodyProjectionHit
    {
        public BouncePhysics.HitInfo Rigidbody;
    }

    /// <summary>
    /// None is the zero value, so an unset field of this type reads as None.
    /// </summary>
    public enum StepHandlingMethod
    {
        None,
        Standard,
        Extra,
    }

    public enum MovementSweepState
    {
        Initial,
        AfterFirstHit,
        FoundBlockingCrease,
        FoundBlockingCorner,
    }
}
