// Stand-in for half3 (Unity.Mathematics): three half-precision floats (6 bytes), converted to and from float3.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct half3 {
        public half x, y, z;

        public half3(float3 v) { x = new half(v.x); y = new half(v.y); z = new half(v.z); }

        public static explicit operator float3(half3 v) => new float3(v.x, v.y, v.z);

        public override string ToString() => $"half3({x}, {y}, {z})";
    }
}
