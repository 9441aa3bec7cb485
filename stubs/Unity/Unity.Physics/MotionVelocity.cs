// Stand-in for MotionVelocity (com.unity.physics): velocities and mass of a dynamic body, which the step uses; plain values.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct MotionVelocity
    {
        public float3 LinearVelocity;
        /// <summary>In the motion frame.</summary>
        public float3 AngularVelocity;
        public float3 InverseInertia;
        public float InverseMass;
        public float AngularExpansionFactor;
        public float GravityFactor;
    }
}
