// Stand-in for float3 (Unity.Mathematics): a 3-component float vector, with real component-wise arithmetic.
using System;
using UnityEngine;

namespace Unity.Mathematics {
    [Serializable]
    public struct float3 : IEquatable<float3> {
        public float x, y, z;

        public static readonly float3 zero;

        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float3(float v) { x = v; y = v; z = v; }
        public float3(float2 xy, float z) { x = xy.x; y = xy.y; this.z = z; }
        public float3(float x, float2 yz) { this.x = x; y = yz.x; z = yz.y; }

        public static implicit operator float3(float v) => new float3(v, v, v);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
        public static implicit operator float3(int3 v) => new float3(v.x, v.y, v.z);

        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator +(float3 a, float b) => new float3(a.x + b, a.y + b, a.z + b);
        public static float3 operator +(float a, float3 b) => new float3(a + b.x, a + b.y, a + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator -(float3 a, float b) => new float3(a.x - b, a.y - b, a.z - b);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float a, float3 b) => new float3(a * b.x, a * b.y, a * b.z);
        public static float3 operator /(float3 a, float3 b) => new float3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static float3 operator /(float a, float3 b) => new float3(a / b.x, a / b.y, a / b.z);
        public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
        public static bool3 operator <(float3 a, float3 b) => new bool3(a.x < b.x, a.y < b.y, a.z < b.z);
        public static bool3 operator >(float3 a, float3 b) => new bool3(a.x > b.x, a.y > b.y, a.z > b.z);
        public static bool3 operator <(float3 a, float b) => new bool3(a.x < b, a.y < b, a.z < b);
        public static bool3 operator >(float3 a, float b) => new bool3(a.x > b, a.y > b, a.z > b);
        public static bool3 operator <=(float3 a, float3 b) => new bool3(a.x <= b.x, a.y <= b.y, a.z <= b.z);
        public static bool3 operator >=(float3 a, float3 b) => new bool3(a.x >= b.x, a.y >= b.y, a.z >= b.z);
        public static bool3 operator <=(float3 a, float b) => new bool3(a.x <= b, a.y <= b, a.z <= b);
        public static bool3 operator >=(float3 a, float b) => new bool3(a.x >= b, a.y >= b, a.z >= b);

        public float2 xy => new float2(x, y);
        public float2 xz => new float2(x, z);
        public float3 xyz => new float3(x, y, z);
        public float3 yxx => new float3(y, x, x);
        public float3 zzy => new float3(z, z, y);
        public float3 zyx => new float3(z, y, x);
        public float3 xxx => new float3(x, x, x);
        public float3 yyy => new float3(y, y, y);
        public float3 zzz => new float3(z, z, z);
        public float4 xxxx => new float4(x, x, x, x);
        public float4 yyyy => new float4(y, y, y, y);
        public float4 zzzz => new float4(z, z, z, z);

        /// <summary>
        /// This stub always rejects an index outside 0 to 2 with an ArgumentException. Unity's
        /// float3 checks the index only when collection checks are enabled; otherwise it reads or
        /// writes through a pointer without a check.
        /// </summary>
        public float this[int index] {
            get { switch (index) { case 0: return x; case 1: return y; case 2: return z; default: throw new ArgumentException("index must be between[0...2]"); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new ArgumentException("index must be between[0...2]"); } }
        }

        public bool Equals(float3 rhs) => x == rhs.x && y == rhs.y && z == rhs.z;
        public override bool Equals(object o) => o is float3 converted && Equals(converted);
        /// <summary>
        /// The hash here uses HashCode.Combine, which gives different values in different runs.
        /// Unity's float3 uses math.hash and gives the same value on every run.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }
}
