// Stand-in for quaternion (Unity.Mathematics): a rotation stored as a float4 (x, y, z, w) with real rotation math and UnityEngine.Quaternion conversions.
using System;
using UnityEngine;

namespace Unity.Mathematics {
    [Serializable]
    public struct quaternion : IEquatable<quaternion> {
        public float4 value;

        public static readonly quaternion identity = new quaternion(0f, 0f, 0f, 1f);

        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public quaternion(float4 value) { this.value = value; }

        /// <summary>The rotation of an orthonormal 3x3 matrix.</summary>
        public quaternion(float3x3 m) {
            float m00 = m.c0.x, m11 = m.c1.y, m22 = m.c2.z;
            float trace = m00 + m11 + m22;
            float4 q;
            if (trace > 0f) {
                float s = MathF.Sqrt(trace + 1f) * 2f;
                q = new float4((m.c1.z - m.c2.y) / s, (m.c2.x - m.c0.z) / s, (m.c0.y - m.c1.x) / s, 0.25f * s);
            } else if (m00 > m11 && m00 > m22) {
                float s = MathF.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new float4(0.25f * s, (m.c1.x + m.c0.y) / s, (m.c2.x + m.c0.z) / s, (m.c1.z - m.c2.y) / s);
            } else if (m11 > m22) {
                float s = MathF.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new float4((m.c1.x + m.c0.y) / s, 0.25f * s, (m.c2.y + m.c1.z) / s, (m.c2.x - m.c0.z) / s);
            } else {
                float s = MathF.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new float4((m.c2.x + m.c0.z) / s, (m.c2.y + m.c1.z) / s, 0.25f * s, (m.c0.y - m.c1.x) / s);
            }
            value = math.normalize(q);
        }

        public static implicit operator quaternion(Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);

        public static quaternion RotateX(float angle) => new quaternion(MathF.Sin(0.5f * angle), 0f, 0f, MathF.Cos(0.5f * angle));
        public static quaternion RotateY(float angle) => new quaternion(0f, MathF.Sin(0.5f * angle), 0f, MathF.Cos(0.5f * angle));
        public static quaternion RotateZ(float angle) => new quaternion(0f, 0f, MathF.Sin(0.5f * angle), MathF.Cos(0.5f * angle));

        /// <summary>Euler angles in radians, applied around z, then x, then y.</summary>
        public static quaternion Euler(float3 xyz) => math.mul(RotateY(xyz.y), math.mul(RotateX(xyz.x), RotateZ(xyz.z)));
        /// <summary>
        /// Neither Euler overload here takes a RotationOrder argument, so only the z, then x, then
        /// y order exists; the Unity.Mathematics overloads accept an order that defaults to this
        /// same order.
        /// </summary>
        public static quaternion Euler(float x, float y, float z) => Euler(new float3(x, y, z));

        /// <summary>A turn by angle radians around a unit axis.</summary>
        public static quaternion AxisAngle(float3 axis, float angle) => new quaternion(new float4(axis * MathF.Sin(0.5f * angle), MathF.Cos(0.5f * angle)));

        public bool Equals(quaternion x) => value.x == x.value.x && value.y == x.value.y && value.z == x.value.z && value.w == x.value.w;
        public override bool Equals(object x) => x is quaternion converted && Equals(converted);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => $"quaternion({value.x}f, {value.y}f, {value.z}f, {value.w}f)";
    }
}
