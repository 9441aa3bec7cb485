// Stand-in for CapsuleGeometry (com.unity.physics): the two end points and radius of a capsule; plain values.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct CapsuleGeometry
    {
        public float3 Vertex0;
        public float3 Vertex1;
        public float Radius;
    }
}
