// Stand-in for MassProperties (com.unity.physics): mass distribution, volume and expansion of a shape; plain values, computed from the shape by Collider.MassProperties.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct MassProperties
    {
        public MassDistribution MassDistribution;
        public float Volume;
        public float AngularExpansionFactor;

        /// <summary>A solid sphere of radius one at the origin.</summary>
        public static readonly MassProperties UnitSphere = new MassProperties
        {
            MassDistribution = new MassDistribution { Transform = RigidTransform.identity, InertiaTensor = new float3(2f / 5f) },
            Volume = 4f / 3f * math.PI,
            AngularExpansionFactor = 0f
        };
    }
}
