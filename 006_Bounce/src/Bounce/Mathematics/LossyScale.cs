/*
 * Estimates a transform's world scale by walking up its parent chain, combining each level's
 * rotation and rotation-times-scale matrix, then removing the combined rotation and reading the
 * diagonal. Both methods use the same steps, one with Unity.Mathematics and one with Matrix4x4.
 */
using UnityEngine;
using Unity.Mathematics;

namespace Bounce.Mathematics
{
    using static math;

    public static class LossyScale
    {
        public static float3 Calc(Transform t)
        {
            // Scaling each rotation column by the matching scale component gives rotation times
            // diag(scale).
            float3x3 RS(quaternion rotation, float3 scale)
            {
                var R = new float3x3(rotation);
                return new float3x3(R.c0 * scale.x, R.c1 * scale.y, R.c2 * scale.z);
            }

            quaternion R = t.localRotation;
            var S = RS(R, t.localScale);
            for (var p = t.parent; p != null; p = p.parent)
            {
                var newR = (quaternion)p.localRotation;
                // Parents multiply on the left, so the accumulated product maps child space to
                // world space.
                R = mul(newR, R);
                S = mul(RS(newR, p.localScale), S);
            }
            float3x3 R2S = mul(new float3x3(inverse(R)), S);
            // Only the diagonal is kept, so any shear left by rotated non-uniform parent scale is
            // dropped; with no rotation, child scale 2 under parent scale 3 yields 6.
            return new float3(R2S.c0.x, R2S.c1.y, R2S.c2.z);
        }

        public static Vector3 CalcMoreAccurate(Transform t)
        {
            var localRotation = t.localRotation;
            Matrix4x4 R = Matrix4x4.TRS(Vector3.zero, localRotation, t.localScale);
            for (Transform p = t.parent; p != null; p = p.parent)
            {
                var rotation = p.localRotation;
                localRotation = rotation * localRotation;
                R = Matrix4x4.TRS(Vector3.zero, rotation, p.localScale) * R;
            }
            var R2S = Matrix4x4.Rotate(Quaternion.Inverse(localRotation)) * R;
            return new Vector3(R2S[0, 0], R2S[1, 1], R2S[2, 2]);
        }
    }
}
