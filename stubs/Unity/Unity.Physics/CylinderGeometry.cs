// Stand-in for CylinderGeometry (com.unity.physics): centre, orientation (axis along local z), height and radius of a cylinder; plain values.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct CylinderGeometry
    {
        public float3 Center;
        public quaternion Orientation;
        public float Height;
        public float Radius;
        public float BevelRadius;
        public int SideCount;
    }
}
