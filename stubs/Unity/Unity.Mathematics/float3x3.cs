// Stand-in for float3x3 (Unity.Mathematics): a column-major 3x3 float matrix with real arithmetic.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct float3x3 : IEquatable<float3x3> {
        public float3 c0, c1, c2;

        public float3x3(float3 c0, float3 c1, float3 c2) { this.c0 = c0; this.c1 = c1; this.c2 = c2; }

        /// <summary>The upper-left 3x3 part of a 4x4 matrix.</summary>
        public float3x3(float4x4 m) {
            c0 = m.c0.xyz;
            c1 = m.c1.xyz;
            c2 = m.c2.xyz;
        }

        /// <summary>The rotation matrix of a unit quaternion.</summary>
        public float3x3(quaternion q) {
            float4 v = q.value;
            float x = v.x, y = v.y, z = v.z, w = v.w;
            float xx = x * x, yy = y * y, zz = z * z;
            float xy = x * y, xz = x * z, yz = y * z;
            float wx = w * x, wy = w * y, wz = w * z;
            c0 = new float3(1f - 2f * (yy + zz), 2f * (xy + wz), 2f * (xz - wy));
            c1 = new float3(2f * (xy - wz), 1f - 2f * (xx + zz), 2f * (yz + wx));
            c2 = new float3(2f * (xz + wy), 2f * (yz - wx), 1f - 2f * (xx + yy));
        }

        public static float3x3 operator *(float3x3 a, float b) => new float3x3(a.c0 * b, a.c1 * b, a.c2 * b);

        /// <summary>Column by index, by reference.</summary>
        public unsafe ref float3 this[int index] {
            get {
                // The stub always checks the column index. Unity's float3x3 checks it only when
                // collection checks are enabled.
                if ((uint)index >= 3) throw new ArgumentException("index must be between[0...2]");
                fixed (float3x3* array = &this) { return ref ((float3*)array)[index]; }
            }
        }

        public bool Equals(float3x3 rhs) => c0.Equals(rhs.c0) && c1.Equals(rhs.c1) && c2.Equals(rhs.c2);
        public override bool Equals(object o) => o is float3x3 converted && Equals(converted);
        /// <summary>
        /// HashCode.Combine makes this hash change between runs. Unity's float3x3 uses math.hash
        /// and gives the same value on every run.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2);
        public override string ToString() =>
            $"float3x3({c0.x}f, {c1.x}f, {c2.x}f,  {c0.y}f, {c1.y}f, {c2.y}f,  {c0.z}f, {c1.z}f, {c2.z}f)";
    }
}
