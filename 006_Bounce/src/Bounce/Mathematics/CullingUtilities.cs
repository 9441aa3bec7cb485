/*
 * Builds six normalized frustum planes from a camera or its matrices, and tests boxes against
 * planes packed four to a group. Each CalculateFrustumPlanes overload feeds the next: Camera to
 * projection and view matrices, then their product, then a length-checked array or NativeArray,
 * then the pointer routine that writes the planes through CreateNormalizedPlane. Intersect2 stands
 * apart and reads planes that are already packed.
 */
using System.Runtime.CompilerServices;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using Unity.Rendering;
using UnityEngine;

namespace Bounce.Mathematics {
    public static class CullingUtilities {
        /// <summary>
        /// Does four dot products at once, one per SIMD lane, so each lane tests one plane of a
        /// packet against the same point.
        /// </summary>
        static float4 dot4(float4 xs, float4 ys, float4 zs, float4 mx, float4 my, float4 mz) =>
            ((xs * mx) + (ys * my)) + (zs * mz);

        /// <summary>
        /// Returns Out as soon as any plane has the whole box on its negative side, and In only
        /// when every lane of every packet has the box strictly in front. With no packets, both
        /// sums are 0, so the result is In.
        /// </summary>
        public static FrustumPlanes.IntersectResult Intersect2(NativeRefView<FrustumPlanes.PlanePacket4> cullingPlanePackets, AABB a) {
            // These splat the center's x, y and z so all four lanes share the
            // same point.
            var centerX = a.Center.xxxx;
            var centerY = a.Center.yyyy;
            var centerZ = a.Center.zzzz;

            var bextx = a.Extents.xxxx;
            var bexty = a.Extents.yyyy;
            var bextz = a.Extents.zzzz;

            int4 counterout = 0, counterin = 0; // Float-castable bools, either 0 or 1 in each element
            for (int i = 0; i < cullingPlanePackets.Length; ++i)
            {
                var p = cullingPlanePackets[i];
                // pd is the signed distance from the box center to each plane. pr is the box's
                // half-width measured along that plane's normal.
                var pd = dot4(p.Xs, p.Ys, p.Zs, centerX, centerY, centerZ) + p.Distances;
                var pr = dot4(bextx, bexty, bextz, math.abs(p.Xs), math.abs(p.Ys), math.abs(p.Zs));
                // For example, take normal (1,0,0), distance 0, center x = -3 and extent 1: pd =
                // -3 and pr = 1, and -2 <= 0 counts that lane as out.
                counterout += (int4)((pd + pr) <= 0f);
                counterin += (int4)(pd > pr);
            }
            int full = math.csum(counterin);
            int none = math.csum(counterout);

            if (none != 0)
            {
                return FrustumPlanes.IntersectResult.Out;
            }

            // Every lane must count as inside, four per packet, so a packet of 4 needs full == 4.
            return full == 4 * cullingPlanePackets.Length ? FrustumPlanes.IntersectResult.In : FrustumPlanes.IntersectResult.Partial;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CalculateFrustumPlanes(Camera inCamera, Plane[] outPlanes)
            => CalculateFrustumPlanes(inCamera.projectionMatrix, inCamera.worldToCameraMatrix, outPlanes);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CalculateFrustumPlanes(Camera inCamera, NativeArray<Plane> outPlanes)
            => CalculateFrustumPlanes(inCamera.projectionMatrix, inCamera.worldToCameraMatrix, outPlanes);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CalculateFrustumPlanes(Matrix4x4 projectionMatrix, Matrix4x4 worldToCameraMatrix, Plane[] outPlanes)
            => CalculateFrustumPlanes(projectionMatrix*worldToCameraMatrix, outPlanes);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CalculateFrustumPlanes(Matrix4x4 projectionMatrix, Matrix4x4 worldToCameraMatrix, NativeArray<Plane> outPlanes)
            => CalculateFrustumPlanes(projectionMatrix*worldToCameraMatrix, outPlanes);


        public static unsafe void CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix, Plane[] outPlanes)
        {
            // The pointer routine writes six planes with no bounds check, so the caller must pass
            // exactly six slots.
            BDebug.AssertHard(outPlanes.Length == 6);
            // Pinning keeps the managed array from moving while the raw pointer is in use.
            fixed(Plane* p = outPlanes)
            {
                CalculateFrustumPlanesUnsafe(worldToProjectionMatrix, p);
            }
        }

        public static unsafe void CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix, NativeArray<Plane> outPlanes)
        {
            BDebug.AssertHard(outPlanes.Length == 6);
            CalculateFrustumPlanesUnsafe(worldToProjectionMatrix, (Plane*)outPlanes.GetUnsafePtr());
        }

        /// <summary>
        /// Each plane is the last row plus or minus one of the first three rows. This gives the
        /// pairs at indices 0-1, 2-3 and 4-5 for the clip x, y and z bounds.
        /// </summary>
        public static unsafe void CalculateFrustumPlanesUnsafe(Matrix4x4 worldToProjectionMatrix, Plane* outPlanes)
        {
            var lastRow = worldToProjectionMatrix.GetRow(3);

            var row0 = worldToProjectionMatrix.GetRow(0);

            outPlanes[0] = CreateNormalizedPlane(row0 + lastRow);
            outPlanes[1] = CreateNormalizedPlane(-row0 + lastRow);

            var row1 = worldToProjectionMatrix.GetRow(1);
            outPlanes[2] = CreateNormalizedPlane(row1 + lastRow);
            outPlanes[3] = CreateNormalizedPlane(-row1 + lastRow);

            var row2 = worldToProjectionMatrix.GetRow(2);
            outPlanes[4] = CreateNormalizedPlane(row2 + lastRow);
            outPlanes[5] = CreateNormalizedPlane(-row2 + lastRow);
        }

        internal static Plane CreateNormalizedPlane(float4 inVec)
        {
            var d = inVec.w;
            var n = inVec.xyz;

            // Scaling n and d by the same factor keeps the plane and makes distance a true signed
            // distance. A zero-length normal gives an infinite factor and values that are not
            // finite.
            var invDistance = 1.0f / math.length(n);

            return new Plane
            {
                normal = n * invDistance,
                distance = d * invDistance,
            };
        }
    }
}
