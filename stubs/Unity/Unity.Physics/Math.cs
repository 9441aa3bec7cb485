// Stand-in for Unity.Physics.Math (com.unity.physics): transform helpers; real arithmetic.
using Unity.Mathematics;

namespace Unity.Physics
{
    public static class Math
    {
        /// <summary>Position and rotation of a matrix, with any scale taken out of its columns.</summary>
        public static RigidTransform DecomposeRigidBodyTransform(ref float4x4 transform)
        {
            float3 c0 = math.normalizesafe(transform.c0.xyz);
            float3 c1 = math.normalizesafe(transform.c1.xyz);
            float3 c2 = math.normalizesafe(transform.c2.xyz);
            // A mirrored matrix has no rotation; flip one axis so a proper rotation comes out.
            if (math.dot(math.cross(c0, c1), c2) < 0) c2 = -c2;
            return new RigidTransform(new quaternion(new float3x3(c0, c1, c2)), transform.c3.xyz);
        }
    }
}
