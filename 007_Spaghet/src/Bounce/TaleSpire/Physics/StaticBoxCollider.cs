/*
 * Converts a Unity BoxCollider into a packed box of center, orientation, size and bevel radius.
 * Convert separates the Transform's scale from its rotation and translation, and Pack maps the
 * result back into world space.
 */
using BSR;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

namespace Bounce.TaleSpire.Physics
{
    internal static class Helpers
    {
        /// <summary>
        /// Calculates bevel radius for the provided box size.
        /// </summary>
        public static float CalcDefaultBevelRadius(float3 size)
        {
            var pars = ConvexHullGenerationParameters.Default;
            return math.min(pars.BevelRadius, math.cmin(size) * 0.5f);
        }

        /// <summary>
        /// The lengths of the first three columns are the per-axis scale with the sign lost, so a
        /// scale of (-2, 3, 1) yields (2, 3, 1).
        /// </summary>
        public static float3 DecomposeScale(float4x4 matrix) =>
            new float3(math.length(matrix.c0.xyz),
                math.length(matrix.c1.xyz),
                math.length(matrix.c2.xyz));
    }

    public class StaticBoxCollider
    {
        private readonly StaticSubAsset _subAsset;
        private readonly UnityEngine.BoxCollider _collider;

        public StaticBoxCollider(StaticSubAsset subAsset, UnityEngine.BoxCollider collider)
        {
            _subAsset = subAsset;
            _collider = collider;
        }

        public void Pack<V>(ref Builder<V> builder, ref Packed root)
            where V : unmanaged
        {
            Convert(_collider, out var c, out var o, out var s, out var r);
            var transform = _collider.transform;
            var rotation = transform.rotation;
            var destPosition = transform.position;

            // Convert returns the center relative to the unscaled rotation and position, and
            // multiplying by them here puts it back in world space.
            root.Center =
                math.mul(new RigidTransform(rotation, destPosition), new float4(c, 1)).xyz;
            root.Orientation =
                math.mul(rotation, o);
            root.Size = s;
            root.BevelRadius = r;
        }


        static void Convert(UnityEngine.BoxCollider boxCol,
            out float3 boxCenter, out quaternion boxRot, out float3 boxSize, out float boxBevel)
        {
            var boxTransform = boxCol.transform;
            var col = boxCol.center;
            var siz = boxCol.size;

            var localToWorldMatrix = boxTransform.localToWorldMatrix;
            var localCenter = math.mul(localToWorldMatrix, new float4(col, 1f));

            var scale = boxTransform.rotation;
            float4x4 localToWorld = localToWorldMatrix;
            var decomposedLhs = Math.DecomposeRigidBodyTransform(ref localToWorld);
            var b = new float4x4(decomposedLhs);
            // Expresses the scaled world center in the Transform's frame with scale removed.
            var worldCenter = math.mul(math.inverse(b), localCenter).xyz;

            // The local named scale holds the Transform rotation, so this is identity when the
            // decomposed rotation matches it.
            quaternion worldOrientation = math.inverse(math.mul(math.inverse(scale), decomposedLhs.rot));
            var worldTransform = float4x4.TRS(float3.zero, math.inverse(worldOrientation), boxTransform.lossyScale);
            var a = Helpers.DecomposeScale(worldTransform);
            // Rotation keeps column lengths, so a holds the absolute lossyScale. For example, size
            // (1,1,1) with lossyScale (2,-3,1) gives (2,3,1).
            var worldSize = math.abs(siz * a);

            boxCenter = worldCenter;
            boxRot = worldOrientation;
            boxSize = worldSize;
            boxBevel = Helpers.CalcDefaultBevelRadius(worldSize);
        }

        public struct Packed
        {
            public float3 Center;

            public quaternion Orientation;

            public float3 Size;

            public float BevelRadius;
        }
    }
}
