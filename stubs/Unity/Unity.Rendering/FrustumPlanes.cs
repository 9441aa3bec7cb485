// Stand-in for FrustumPlanes (Unity.Rendering, entities graphics): the culling result and the four-planes-at-once plane packet.
using Unity.Mathematics;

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
    }
}
