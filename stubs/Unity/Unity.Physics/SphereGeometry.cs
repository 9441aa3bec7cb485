// Stand-in for SphereGeometry (com.unity.physics): centre and radius of a sphere; plain values.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct SphereGeometry
    {
        public float3 Center;
        public float Radius;
    }
}
