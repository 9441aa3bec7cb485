// Stand-in for PhysicsMass (com.unity.physics): inverse mass and inertia of a body built from mass properties; real arithmetic.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct PhysicsMass
    {
        public RigidTransform Transform;
        public float InverseMass;
        public float3 InverseInertia;
        public float AngularExpansionFactor;

        public float3 CenterOfMass => Transform.pos;
        public quaternion InertiaOrientation => Transform.rot;

        public static PhysicsMass CreateDynamic(MassProperties massProperties, float mass)
        {
            return new PhysicsMass
            {
                Transform = massProperties.MassDistribution.Transform,
                InverseMass = math.rcp(mass),
                InverseInertia = math.rcp(massProperties.MassDistribution.InertiaTensor * mass),
                AngularExpansionFactor = massProperties.AngularExpansionFactor
            };
        }

        /// <summary>Infinite mass and inertia: nothing pushes it.</summary>
        public static PhysicsMass CreateKinematic(MassProperties massProperties)
        {
            return new PhysicsMass
            {
                Transform = massProperties.MassDistribution.Transform,
                InverseMass = 0f,
                InverseInertia = float3.zero,
                AngularExpansionFactor = massProperties.AngularExpansionFactor
            };
        }
    }
}
