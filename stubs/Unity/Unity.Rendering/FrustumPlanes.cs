// Stand-in for FrustumPlanes (Unity.Rendering, entities graphics): packs culling planes four at a time and tests boxes against them, for real.
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace Unity.Rendering {
    public struct FrustumPlanes {
        public enum IntersectResult {
            Out,
            In,
            Partial
        }

        /// <summary>Four planes in structure-of-arrays form: normal x, y, z and distance of each lane.</summary>
        public struct PlanePacket4 {
            public float4 Xs;
            public float4 Ys;
            public float4 Zs;
            public float4 Distances;
        }

        /// <summary>
        /// One packet per four planes. Lanes past the last plane get a zero normal and a huge
        /// distance, so every box lies fully inside them.
        /// </summary>
        public static NativeArray<PlanePacket4> BuildSOAPlanePackets(NativeArray<Plane> cullingPlanes, Allocator allocator) {
            int cullingPlaneCount = cullingPlanes.Length;
            int packetCount = (cullingPlaneCount + 3) >> 2;
            var planes = new NativeArray<PlanePacket4>(packetCount, allocator);

            for (int i = 0; i < cullingPlaneCount; i++) {
                var p = planes[i >> 2];
                int lane = i & 3;
                Plane plane = cullingPlanes[i];
                p.Xs[lane] = plane.normal.x;
                p.Ys[lane] = plane.normal.y;
                p.Zs[lane] = plane.normal.z;
                p.Distances[lane] = plane.distance;
                planes[i >> 2] = p;
            }

            for (int i = cullingPlaneCount; i < 4 * packetCount; ++i) {
                var p = planes[i >> 2];
                int lane = i & 3;
                p.Xs[lane] = 0f;
                p.Ys[lane] = 0f;
                p.Zs[lane] = 0f;
                p.Distances[lane] = float.MaxValue;
                planes[i >> 2] = p;
            }

            return planes;
        }

        /// <summary>Out when the box is wholly behind any plane, In when wholly in front of all of them, else Partial.</summary>
        public static IntersectResult Intersect2(NativeArray<PlanePacket4> cullingPlanePackets, AABB a) {
            float4 mx = a.Center.xxxx;
            float4 my = a.Center.yyyy;
            float4 mz = a.Center.zzzz;

            float4 ex = a.Extents.xxxx;
            float4 ey = a.Extents.yyyy;
            float4 ez = a.Extents.zzzz;

            int4 outCounts = 0;
            int4 inCounts = 0;

            for (int i = 0; i < cullingPlanePackets.Length; i++) {
                var p = cullingPlanePackets[i];
                float4 distances = p.Xs * mx + p.Ys * my + p.Zs * mz + p.Distances;
                float4 radii = ex * math.abs(p.Xs) + ey * math.abs(p.Ys) + ez * math.abs(p.Zs);

                // Wholly behind a plane when even the nearest corner is behind it; wholly in front
                // when the center is farther in front than the box reaches.
                outCounts += (int4)(distances + radii <= 0f);
                inCounts += (int4)(distances > radii);
            }

            int inCount = math.csum(inCounts);
            int outCount = math.csum(outCounts);

            if (outCount != 0)
                return IntersectResult.Out;

            return inCount == 4 * cullingPlanePackets.Length ? IntersectResult.In : IntersectResult.Partial;
        }
    }
}
