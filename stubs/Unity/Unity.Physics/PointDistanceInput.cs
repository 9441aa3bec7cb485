// Stand-in for PointDistanceInput (com.unity.physics): a point, how far to look and the filter; plain values.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct PointDistanceInput
    {
        public float3 Position;
        public float MaxDistance;
        public CollisionFilter Filter;
    }
}
