// Stand-in for float4x4 (Unity.Mathematics): a column-major 4x4 float matrix with real arithmetic and UnityEngine.Matrix4x4 conversions.
using System;
using UnityEngine;

namespace Unity.Mathematics {
    [Serializable]
    public struct float4x4 : IEquatable<float4x4> {
        public float4 c0, c1, c2, c3;

        public static readonly float4x4 identity = new float4x4(new float4(1f, 0f, 0f, 0f), new float4(0f, 1f, 0f, 0f), new float4(0f, 0f, 1f, 0f), new float4(0f, 0f, 0f, 1f));

        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }

        /// <summary>Rotation (and scale) from the 3x3 matrix, then translation.</summary>
        public float4x4(float3x3 rotation, float3 translation) {
            c0 = new float4(rotation.c0, 0f);
            c1 = new float4(rotation.c1, 0f);
            c2 = new float4(rotation.c2, 0f);
            c3 = new float4(translation, 1f);
        }

        public float4x4(quaternion rotation, float3 translation) : this(new float3x3(rotation), translation) { }

        public float4x4(RigidTransform transform) : this(new float3x3(transform.rot), transform.pos) { }

        /// <summary>Translation, rotation and scale: applies scale first, then rotation, then translation.</summary>
        public static float4x4 TRS(float3 translation, quaternion rotation, float3 scale) {
            float3x3 r = new float3x3(rotation);
            return new float4x4(
                new float4(r.c0 * scale.x, 0f),
                new float4(r.c1 * scale.y, 0f),
                new float4(r.c2 * scale.z, 0f),
                new float4(translation, 1f));
        }

        public static float4x4 Translate(float3 vector) =>
            new float4x4(identity.c0, identity.c1, identity.c2, new float4(vector, 1f));

        public static implicit operator float4x4(Matrix4x4 m) => new float4x4(
            new float4(m.m00, m.m10, m.m20, m.m30),
            new float4(m.m01, m.m11, m.m21, m.m31),
            new float4(m.m02, m.m12, m.m22, m.m32),
            new float4(m.m03, m.m13, m.m23, m.m33));

        public static implicit operator Matrix4x4(float4x4 m) {
            Matrix4x4 r = new Matrix4x4();
            r.m00 = m.c0.x; r.m10 = m.c0.y; r.m20 = m.c0.z; r.m30 = m.c0.w;
            r.m01 = m.c1.x; r.m11 = m.c1.y; r.m21 = m.c1.z; r.m31 = m.c1.w;
            r.m02 = m.c2.x; r.m12 = m.c2.y; r.m22 = m.c2.z; r.m32 = m.c2.w;
            r.m03 = m.c3.x; r.m13 = m.c3.y; r.m23 = m.c3.z; r.m33 = m.c3.w;
            return r;
        }

        /// <summary>Column by index, by reference.</summary>
        public unsafe ref float4 this[int index] {
            get {
                // The stub always checks the column index. Unity's float4x4 checks it only when
                // collection checks are enabled.
                if ((uint)index >= 4) throw new ArgumentException("index must be between[0...3]");
                fixed (float4x4* array = &this) { return ref ((float4*)array)[index]; }
            }
        }

        public bool Equals(float4x4 rhs) => c0.Equals(rhs.c0) && c1.Equals(rhs.c1) && c2.Equals(rhs.c2) && c3.Equals(rhs.c3);
        public override bool Equals(object o) => o is float4x4 converted && Equals(converted);
        /// <summary>
        /// HashCode.Combine makes this hash vary between runs. Unity's float4x4 uses math.hash and
        /// gives the same value on every run.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(c0, c1, c2, c3);
        public override string ToString() =>
            $"float4x4({c0.x}f, {c1.x}f, {c2.x}f, {c3.x}f,  {c0.y}f, {c1.y}f, {c2.y}f, {c3.y}f,  {c0.z}f, {c1.z}f, {c2.z}f, {c3.z}f,  {c0.w}f, {c1.w}f, {c2.w}f, {c3.w}f)";
    }
}
