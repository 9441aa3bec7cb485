// Stand-in for bool2 (Unity.Mathematics): a 2-component bool vector with real component-wise arithmetic.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public partial struct bool2 : IEquatable<bool2> {
        public bool x, y;

        public bool2(bool x, bool y) { this.x = x; this.y = y; }
        public bool2(bool v) { x = v; y = v; }

        public static implicit operator bool2(bool v) => new bool2(v);

        public static bool2 operator &(bool2 a, bool2 b) => new bool2(a.x & b.x, a.y & b.y);
        public static bool2 operator &(bool2 a, bool b) => new bool2(a.x & b, a.y & b);
        public static bool2 operator &(bool a, bool2 b) => new bool2(a & b.x, a & b.y);
        public static bool2 operator |(bool2 a, bool2 b) => new bool2(a.x | b.x, a.y | b.y);
        public static bool2 operator |(bool2 a, bool b) => new bool2(a.x | b, a.y | b);
        public static bool2 operator |(bool a, bool2 b) => new bool2(a | b.x, a | b.y);
        public static bool2 operator ^(bool2 a, bool2 b) => new bool2(a.x ^ b.x, a.y ^ b.y);
        public static bool2 operator ^(bool2 a, bool b) => new bool2(a.x ^ b, a.y ^ b);
        public static bool2 operator ^(bool a, bool2 b) => new bool2(a ^ b.x, a ^ b.y);
        public static bool2 operator !(bool2 a) => new bool2(!a.x, !a.y);
        public static bool2 operator ==(bool2 a, bool2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator ==(bool2 a, bool b) => new bool2(a.x == b, a.y == b);
        public static bool2 operator ==(bool a, bool2 b) => new bool2(a == b.x, a == b.y);
        public static bool2 operator !=(bool2 a, bool2 b) => new bool2(a.x != b.x, a.y != b.y);
        public static bool2 operator !=(bool2 a, bool b) => new bool2(a.x != b, a.y != b);
        public static bool2 operator !=(bool a, bool2 b) => new bool2(a != b.x, a != b.y);

        public bool this[int index] {
            get { switch (index) { case 0: return x; case 1: return y; default: throw new ArgumentException("index must be between[0...1]"); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; default: throw new ArgumentException("index must be between[0...1]"); } }
        }

        public bool Equals(bool2 rhs) => x == rhs.x && y == rhs.y;
        public override bool Equals(object o) => o is bool2 converted && Equals(converted);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"bool2({x}, {y})";
    }
}
