// Stand-in for BoxGeometry (com.unity.physics): centre, orientation, size and bevel of a box; plain values.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct BoxGeometry
    {
        public float3 Center;
        public quaternion Orientation;
        public float3 Size;
        public float BevelRadius;
    }
}
