// Stand-in for AABB (Unity.Mathematics): an axis-aligned box stored as center and extents (half sizes).
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct AABB {
        public float3 Center;
        public float3 Extents;

        public float3 Min => Center - Extents;
        public float3 Max => Center + Extents;

        public override string ToString() => $"AABB(Center:{Center}, Extents:{Extents})";
    }
}
