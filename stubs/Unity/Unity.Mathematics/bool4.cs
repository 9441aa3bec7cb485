// Stand-in for bool4 (Unity.Mathematics): a 4-component bool vector with real component-wise arithmetic.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public partial struct bool4 : IEquatable<bool4> {
        public bool x, y, z, w;

        public bool4(bool x, bool y, bool z, bool w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public bool4(bool v) { x = v; y = v; z = v; w = v; }
        public bool4(bool3 xyz, bool w) { x = xyz.x; y = xyz.y; z = xyz.z; this.w = w; }
        public bool4(bool2 xy, bool2 zw) { x = xy.x; y = xy.y; z = zw.x; w = zw.y; }
        public bool4(bool2 xy, bool z, bool w) { x = xy.x; y = xy.y; this.z = z; this.w = w; }

        public static implicit operator bool4(bool v) => new bool4(v);

        public static bool4 operator &(bool4 a, bool4 b) => new bool4(a.x & b.x, a.y & b.y, a.z & b.z, a.w & b.w);
        public static bool4 operator &(bool4 a, bool b) => new bool4(a.x & b, a.y & b, a.z & b, a.w & b);
        public static bool4 operator &(bool a, bool4 b) => new bool4(a & b.x, a & b.y, a & b.z, a & b.w);
        public static bool4 operator |(bool4 a, bool4 b) => new bool4(a.x | b.x, a.y | b.y, a.z | b.z, a.w | b.w);
        public static bool4 operator |(bool4 a, bool b) => new bool4(a.x | b, a.y | b, a.z | b, a.w | b);
        public static bool4 operator |(bool a, bool4 b) => new bool4(a | b.x, a | b.y, a | b.z, a | b.w);
        public static bool4 operator ^(bool4 a, bool4 b) => new bool4(a.x ^ b.x, a.y ^ b.y, a.z ^ b.z, a.w ^ b.w);
        public static bool4 operator ^(bool4 a, bool b) => new bool4(a.x ^ b, a.y ^ b, a.z ^ b, a.w ^ b);
        public static bool4 operator ^(bool a, bool4 b) => new bool4(a ^ b.x, a ^ b.y, a ^ b.z, a ^ b.w);
        public static bool4 operator !(bool4 a) => new bool4(!a.x, !a.y, !a.z, !a.w);
        public static bool4 operator ==(bool4 a, bool4 b) => new bool4(a.x == b.x, a.y == b.y, a.z == b.z, a.w == b.w);
        public static bool4 operator ==(bool4 a, bool b) => new bool4(a.x == b, a.y == b, a.z == b, a.w == b);
        public static bool4 operator ==(bool a, bool4 b) => new bool4(a == b.x, a == b.y, a == b.z, a == b.w);
        public static bool4 operator !=(bool4 a, bool4 b) => new bool4(a.x != b.x, a.y != b.y, a.z != b.z, a.w != b.w);
        public static bool4 operator !=(bool4 a, bool b) => new bool4(a.x != b, a.y != b, a.z != b, a.w != b);
        public static bool4 operator !=(bool a, bool4 b) => new bool4(a != b.x, a != b.y, a != b.z, a != b.w);

        public bool this[int index] {
            get { switch (index) { case 0: return x; case 1: return y; case 2: return z; case 3: return w; default: throw new ArgumentException("index must be between[0...3]"); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; case 3: w = value; break; default: throw new ArgumentException("index must be between[0...3]"); } }
        }

        public bool Equals(bool4 rhs) => x == rhs.x && y == rhs.y && z == rhs.z && w == rhs.w;
        public override bool Equals(object o) => o is bool4 converted && Equals(converted);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => $"bool4({x}, {y}, {z}, {w})";
    }
}
