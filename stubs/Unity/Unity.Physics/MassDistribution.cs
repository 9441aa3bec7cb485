// Stand-in for MassDistribution (com.unity.physics): centre of mass frame and inertia per unit mass; plain values.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct MassDistribution
    {
        public RigidTransform Transform;
        public float3 InertiaTensor;
    }
}
