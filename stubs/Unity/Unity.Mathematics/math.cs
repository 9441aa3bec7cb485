// Stand-in for math (Unity.Mathematics): the static math library, with real arithmetic on scalars, vectors, matrices and quaternions.
using System;

namespace Unity.Mathematics {
    public static class math {
        public const float PI = 3.14159265358979323846f;
        public const float PI2 = PI * 2f;
        public const float TORADIANS = 0.0174532925199432957692369f;

        // Constructors as functions.
        public static float2 float2(float x, float y) => new float2(x, y);
        public static float2 float2(float v) => new float2(v);
        public static float3 float3(float x, float y, float z) => new float3(x, y, z);
        public static float3 float3(float v) => new float3(v);
        public static float3 float3(int v) => new float3(v, v, v);
        public static float3 float3(float2 xy, float z) => new float3(xy, z);
        public static float3 float3(float3 v) => v;
        public static float3 float3(int3 v) => new float3(v.x, v.y, v.z);
        public static float4 float4(float x, float y, float z, float w) => new float4(x, y, z, w);
        public static float4 float4(float3 xyz, float w) => new float4(xyz, w);
        public static int3 int3(int x, int y, int z) => new int3(x, y, z);
        public static int3 int3(int v) => new int3(v);
        public static int4 int4(int x, int y, int z, int w) => new int4(x, y, z, w);
        public static int4 int4(int3 xyz, int w) => new int4(xyz, w);
        public static quaternion quaternion(float4 value) => new quaternion(value);
        public static quaternion quaternion(float3x3 m) => new quaternion(m);

        // Component-wise functions.
        public static float abs(float x) => Math.Abs(x);
        /// <summary>
        /// Math.Abs throws an OverflowException for int.MinValue. Unity's math.abs(int) computes
        /// max(-x, x) instead and returns int.MinValue unchanged. The int2 and int3 overloads below
        /// call this overload, so they throw for that value too.
        /// </summary>
        public static int abs(int x) => Math.Abs(x);
        public static float2 abs(float2 x) => new float2(abs(x.x), abs(x.y));
        public static float3 abs(float3 x) => new float3(abs(x.x), abs(x.y), abs(x.z));
        public static float4 abs(float4 x) => new float4(abs(x.x), abs(x.y), abs(x.z), abs(x.w));
        public static int2 abs(int2 x) => new int2(abs(x.x), abs(x.y));
        public static int3 abs(int3 x) => new int3(abs(x.x), abs(x.y), abs(x.z));

        public static float min(float x, float y) => float.IsNaN(y) || x < y ? x : y;
        public static int min(int x, int y) => x < y ? x : y;
        public static uint min(uint x, uint y) => x < y ? x : y;
        public static long min(long x, long y) => x < y ? x : y;
        public static float2 min(float2 x, float2 y) => new float2(min(x.x, y.x), min(x.y, y.y));
        public static float3 min(float3 x, float3 y) => new float3(min(x.x, y.x), min(x.y, y.y), min(x.z, y.z));
        public static float4 min(float4 x, float4 y) => new float4(min(x.x, y.x), min(x.y, y.y), min(x.z, y.z), min(x.w, y.w));
        public static int2 min(int2 x, int2 y) => new int2(min(x.x, y.x), min(x.y, y.y));
        public static int3 min(int3 x, int3 y) => new int3(min(x.x, y.x), min(x.y, y.y), min(x.z, y.z));

        public static float max(float x, float y) => float.IsNaN(y) || x > y ? x : y;
        public static int max(int x, int y) => x > y ? x : y;
        public static uint max(uint x, uint y) => x > y ? x : y;
        public static long max(long x, long y) => x > y ? x : y;
        public static float2 max(float2 x, float2 y) => new float2(max(x.x, y.x), max(x.y, y.y));
        public static float3 max(float3 x, float3 y) => new float3(max(x.x, y.x), max(x.y, y.y), max(x.z, y.z));
        public static float4 max(float4 x, float4 y) => new float4(max(x.x, y.x), max(x.y, y.y), max(x.z, y.z), max(x.w, y.w));
        public static int2 max(int2 x, int2 y) => new int2(max(x.x, y.x), max(x.y, y.y));
        public static int3 max(int3 x, int3 y) => new int3(max(x.x, y.x), max(x.y, y.y), max(x.z, y.z));

        public static float clamp(float x, float a, float b) => max(a, min(b, x));
        public static int clamp(int x, int a, int b) => max(a, min(b, x));
        public static float2 clamp(float2 x, float2 a, float2 b) => max(a, min(b, x));
        public static float3 clamp(float3 x, float3 a, float3 b) => max(a, min(b, x));
        public static int2 clamp(int2 x, int2 a, int2 b) => max(a, min(b, x));
        public static int3 clamp(int3 x, int3 a, int3 b) => max(a, min(b, x));

        public static float lerp(float x, float y, float s) => x + s * (y - x);
        public static float2 lerp(float2 x, float2 y, float s) => x + s * (y - x);
        public static float3 lerp(float3 x, float3 y, float s) => x + s * (y - x);
        public static float unlerp(float a, float b, float x) => (x - a) / (b - a);
        public static float3 unlerp(float3 a, float3 b, float3 x) => (x - a) / (b - a);
        public static float remap(float a, float b, float c, float d, float x) => lerp(c, d, unlerp(a, b, x));
        public static float3 remap(float3 a, float3 b, float3 c, float3 d, float3 x) => c + (d - c) * unlerp(a, b, x);

        public static float floor(float x) => MathF.Floor(x);
        public static float2 floor(float2 x) => new float2(floor(x.x), floor(x.y));
        public static float3 floor(float3 x) => new float3(floor(x.x), floor(x.y), floor(x.z));
        public static float ceil(float x) => MathF.Ceiling(x);
        public static float2 ceil(float2 x) => new float2(ceil(x.x), ceil(x.y));
        public static float3 ceil(float3 x) => new float3(ceil(x.x), ceil(x.y), ceil(x.z));
        /// <summary>Rounds to the nearest integer, halves to even.</summary>
        public static float round(float x) => MathF.Round(x);
        public static float2 round(float2 x) => new float2(round(x.x), round(x.y));
        public static float3 round(float3 x) => new float3(round(x.x), round(x.y), round(x.z));
        public static float frac(float x) => x - floor(x);
        /// <summary>Remainder with the sign of <paramref name="x"/>.</summary>
        public static float fmod(float x, float y) => x % y;
        /// <summary>Fractional part, with the integral part (toward zero) in <paramref name="i"/>.</summary>
        public static float modf(float x, out float i) { i = MathF.Truncate(x); return x - i; }

        public static float sqrt(float x) => MathF.Sqrt(x);
        public static float rsqrt(float x) => 1f / sqrt(x);
        public static float rcp(float x) => 1f / x;
        public static float3 rcp(float3 x) => 1f / x;
        public static float4 pow(float4 x, float4 y) => new float4(MathF.Pow(x.x, y.x), MathF.Pow(x.y, y.y), MathF.Pow(x.z, y.z), MathF.Pow(x.w, y.w));
        public static float sin(float x) => MathF.Sin(x);
        public static float3 sin(float3 x) => new float3(sin(x.x), sin(x.y), sin(x.z));
        public static float cos(float x) => MathF.Cos(x);
        public static float3 cos(float3 x) => new float3(cos(x.x), cos(x.y), cos(x.z));
        public static float tan(float x) => MathF.Tan(x);
        public static void sincos(float x, out float s, out float c) { s = sin(x); c = cos(x); }
        public static float radians(float x) => x * TORADIANS;

        /// <summary>The float whose bits are <paramref name="x"/>.</summary>
        public static float asfloat(uint x) => BitConverter.UInt32BitsToSingle(x);

        public static bool isfinite(float x) => float.IsFinite(x);
        public static bool3 isfinite(float3 x) => new bool3(isfinite(x.x), isfinite(x.y), isfinite(x.z));

        public static float select(float a, float b, bool c) => c ? b : a;
        public static float4 select(float4 a, float4 b, bool c) => c ? b : a;
        public static int4 select(int4 a, int4 b, bool4 c) => new int4(c.x ? b.x : a.x, c.y ? b.y : a.y, c.z ? b.z : a.z, c.w ? b.w : a.w);
        public static float3 select(float3 a, float3 b, bool3 c) => new float3(c.x ? b.x : a.x, c.y ? b.y : a.y, c.z ? b.z : a.z);

        public static bool any(bool2 x) => x.x || x.y;
        public static bool any(bool3 x) => x.x || x.y || x.z;
        public static bool all(bool2 x) => x.x && x.y;
        public static bool all(bool3 x) => x.x && x.y && x.z;

        // Horizontal functions.
        public static float cmin(float3 x) => min(min(x.x, x.y), x.z);
        public static float cmax(float3 x) => max(max(x.x, x.y), x.z);
        public static int csum(int4 x) => x.x + x.y + x.z + x.w;

        // Geometry.
        public static float dot(float2 x, float2 y) => x.x * y.x + x.y * y.y;
        public static float dot(float3 x, float3 y) => x.x * y.x + x.y * y.y + x.z * y.z;
        public static float dot(float4 x, float4 y) => x.x * y.x + x.y * y.y + x.z * y.z + x.w * y.w;
        public static float3 cross(float3 x, float3 y) => new float3(x.y * y.z - x.z * y.y, x.z * y.x - x.x * y.z, x.x * y.y - x.y * y.x);

        public static float lengthsq(float3 x) => dot(x, x);
        public static float length(float x) => abs(x);
        public static float length(float2 x) => sqrt(dot(x, x));
        public static float length(float3 x) => sqrt(dot(x, x));
        public static float length(float4 x) => sqrt(dot(x, x));
        public static float length(quaternion q) => sqrt(dot(q.value, q.value));
        public static float distancesq(float2 x, float2 y) => dot(y - x, y - x);
        public static float distancesq(float3 x, float3 y) => lengthsq(y - x);
        public static float distance(float x, float y) => abs(y - x);
        public static float distance(float3 x, float3 y) => length(y - x);

        public static float3 normalize(float3 x) => rsqrt(dot(x, x)) * x;
        public static float4 normalize(float4 x) => rsqrt(dot(x, x)) * x;
        public static quaternion normalize(quaternion q) => new quaternion(normalize(q.value));
        /// <summary>The normalized vector, or <paramref name="defaultvalue"/> when it is too short to normalize.</summary>
        public static float2 normalizesafe(float2 x, float2 defaultvalue = new float2()) {
            float len = dot(x, x);
            return len > FLT_MIN_NORMAL ? x * rsqrt(len) : defaultvalue;
        }
        public static float3 normalizesafe(float3 x, float3 defaultvalue = new float3()) {
            float len = dot(x, x);
            return len > FLT_MIN_NORMAL ? x * rsqrt(len) : defaultvalue;
        }
        const float FLT_MIN_NORMAL = 1.175494351e-38f;

        public static float3 up() => new float3(0f, 1f, 0f);

        // Quaternions.
        public static quaternion mul(quaternion a, quaternion b) {
            float4 x = a.value, y = b.value;
            return new quaternion(
                x.w * y.x + x.x * y.w + x.y * y.z - x.z * y.y,
                x.w * y.y - x.x * y.z + x.y * y.w + x.z * y.x,
                x.w * y.z + x.x * y.y - x.y * y.x + x.z * y.w,
                x.w * y.w - x.x * y.x - x.y * y.y - x.z * y.z);
        }
        public static float3 mul(quaternion q, float3 v) {
            float3 u = q.value.xyz;
            float3 t = 2f * cross(u, v);
            return v + q.value.w * t + cross(u, t);
        }
        public static float3 rotate(quaternion q, float3 v) => mul(q, v);
        public static float3 forward(quaternion q) => mul(q, new float3(0f, 0f, 1f));
        public static quaternion conjugate(quaternion q) => new quaternion(-q.value.x, -q.value.y, -q.value.z, q.value.w);
        /// <summary>The conjugate divided by the squared length.</summary>
        public static quaternion inverse(quaternion q) {
            float4 c = new float4(-q.value.x, -q.value.y, -q.value.z, q.value.w);
            return new quaternion(c / dot(c, c));
        }

        // Matrices.
        public static float3 mul(float3x3 a, float3 b) => a.c0 * b.x + a.c1 * b.y + a.c2 * b.z;
        public static float3x3 mul(float3x3 a, float3x3 b) => new float3x3(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2));
        public static float4 mul(float4x4 a, float4 b) => a.c0 * b.x + a.c1 * b.y + a.c2 * b.z + a.c3 * b.w;
        public static float4x4 mul(float4x4 a, float4x4 b) => new float4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3));

        public static float3x3 transpose(float3x3 v) => new float3x3(
            new float3(v.c0.x, v.c1.x, v.c2.x),
            new float3(v.c0.y, v.c1.y, v.c2.y),
            new float3(v.c0.z, v.c1.z, v.c2.z));

        /// <summary>Inverse by the adjugate; a singular matrix gives infinities or NaNs.</summary>
        public static float3x3 inverse(float3x3 m) {
            float3 r0 = cross(m.c1, m.c2), r1 = cross(m.c2, m.c0), r2 = cross(m.c0, m.c1);
            float invDet = 1f / dot(m.c0, r0);
            return transpose(new float3x3(r0, r1, r2)) * invDet;
        }

        /// <summary>General 4x4 inverse by cofactors; a singular matrix gives infinities or NaNs.</summary>
        public static float4x4 inverse(float4x4 m) {
            float a00 = m.c0.x, a10 = m.c0.y, a20 = m.c0.z, a30 = m.c0.w;
            float a01 = m.c1.x, a11 = m.c1.y, a21 = m.c1.z, a31 = m.c1.w;
            float a02 = m.c2.x, a12 = m.c2.y, a22 = m.c2.z, a32 = m.c2.w;
            float a03 = m.c3.x, a13 = m.c3.y, a23 = m.c3.z, a33 = m.c3.w;

            float b00 = a00 * a11 - a01 * a10, b01 = a00 * a12 - a02 * a10, b02 = a00 * a13 - a03 * a10;
            float b03 = a01 * a12 - a02 * a11, b04 = a01 * a13 - a03 * a11, b05 = a02 * a13 - a03 * a12;
            float b06 = a20 * a31 - a21 * a30, b07 = a20 * a32 - a22 * a30, b08 = a20 * a33 - a23 * a30;
            float b09 = a21 * a32 - a22 * a31, b10 = a21 * a33 - a23 * a31, b11 = a22 * a33 - a23 * a32;

            float invDet = 1f / (b00 * b11 - b01 * b10 + b02 * b09 + b03 * b08 - b04 * b07 + b05 * b06);

            // Rows of the inverse, element (row, column).
            float i00 = (a11 * b11 - a12 * b10 + a13 * b09) * invDet;
            float i01 = (-a01 * b11 + a02 * b10 - a03 * b09) * invDet;
            float i02 = (a31 * b05 - a32 * b04 + a33 * b03) * invDet;
            float i03 = (-a21 * b05 + a22 * b04 - a23 * b03) * invDet;
            float i10 = (-a10 * b11 + a12 * b08 - a13 * b07) * invDet;
            float i11 = (a00 * b11 - a02 * b08 + a03 * b07) * invDet;
            float i12 = (-a30 * b05 + a32 * b02 - a33 * b01) * invDet;
            float i13 = (a20 * b05 - a22 * b02 + a23 * b01) * invDet;
            float i20 = (a10 * b10 - a11 * b08 + a13 * b06) * invDet;
            float i21 = (-a00 * b10 + a01 * b08 - a03 * b06) * invDet;
            float i22 = (a30 * b04 - a31 * b02 + a33 * b00) * invDet;
            float i23 = (-a20 * b04 + a21 * b02 - a23 * b00) * invDet;
            float i30 = (-a10 * b09 + a11 * b07 - a12 * b06) * invDet;
            float i31 = (a00 * b09 - a01 * b07 + a02 * b06) * invDet;
            float i32 = (-a30 * b03 + a31 * b01 - a32 * b00) * invDet;
            float i33 = (a20 * b03 - a21 * b01 + a22 * b00) * invDet;

            return new float4x4(
                new float4(i00, i10, i20, i30),
                new float4(i01, i11, i21, i31),
                new float4(i02, i12, i22, i32),
                new float4(i03, i13, i23, i33));
        }

        // Rigid transforms.
        public static RigidTransform mul(RigidTransform a, RigidTransform b) => new RigidTransform(mul(a.rot, b.rot), rotate(a.rot, b.pos) + a.pos);
        public static float4 mul(RigidTransform a, float4 pos) => new float4(rotate(a.rot, pos.xyz) + a.pos * pos.w, pos.w);
        public static float3 transform(RigidTransform a, float3 pos) => rotate(a.rot, pos) + a.pos;
        public static RigidTransform inverse(RigidTransform t) {
            quaternion invRotation = inverse(t.rot);
            return new RigidTransform(invRotation, rotate(invRotation, -t.pos));
        }
    }
}
