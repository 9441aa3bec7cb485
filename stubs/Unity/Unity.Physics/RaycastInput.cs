// Stand-in for RaycastInput (com.unity.physics): a segment and the filter it queries with; plain values.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct RaycastInput
    {
        public float3 Start;
        public float3 End;
        public CollisionFilter Filter;
    }
}
