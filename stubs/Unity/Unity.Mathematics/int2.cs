// Stand-in for int2 (Unity.Mathematics): a 2-component int vector with real component-wise arithmetic.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public partial struct int2 : IEquatable<int2> {
        public int x, y;

        public static readonly int2 zero;

        public int2(int x, int y) { this.x = x; this.y = y; }
        public int2(int v) { x = v; y = v; }

        public static implicit operator int2(int v) => new int2(v);
        public static explicit operator int2(float2 v) => new int2((int)v.x, (int)v.y);
        public static explicit operator int2(uint2 v) => new int2((int)v.x, (int)v.y);
        public static explicit operator int2(double2 v) => new int2((int)v.x, (int)v.y);
        public static explicit operator int2(bool2 v) => new int2(v.x ? 1 : 0, v.y ? 1 : 0);

        public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);
        public static int2 operator +(int2 a, int b) => new int2(a.x + b, a.y + b);
        public static int2 operator +(int a, int2 b) => new int2(a + b.x, a + b.y);
        public static int2 operator -(int2 a, int2 b) => new int2(a.x - b.x, a.y - b.y);
        public static int2 operator -(int2 a, int b) => new int2(a.x - b, a.y - b);
        public static int2 operator -(int a, int2 b) => new int2(a - b.x, a - b.y);
        public static int2 operator *(int2 a, int2 b) => new int2(a.x * b.x, a.y * b.y);
        public static int2 operator *(int2 a, int b) => new int2(a.x * b, a.y * b);
        public static int2 operator *(int a, int2 b) => new int2(a * b.x, a * b.y);
        public static int2 operator /(int2 a, int2 b) => new int2(a.x / b.x, a.y / b.y);
        public static int2 operator /(int2 a, int b) => new int2(a.x / b, a.y / b);
        public static int2 operator /(int a, int2 b) => new int2(a / b.x, a / b.y);
        public static int2 operator %(int2 a, int2 b) => new int2(a.x % b.x, a.y % b.y);
        public static int2 operator %(int2 a, int b) => new int2(a.x % b, a.y % b);
        public static int2 operator %(int a, int2 b) => new int2(a % b.x, a % b.y);
        public static int2 operator &(int2 a, int2 b) => new int2(a.x & b.x, a.y & b.y);
        public static int2 operator &(int2 a, int b) => new int2(a.x & b, a.y & b);
        public static int2 operator &(int a, int2 b) => new int2(a & b.x, a & b.y);
        public static int2 operator |(int2 a, int2 b) => new int2(a.x | b.x, a.y | b.y);
        public static int2 operator |(int2 a, int b) => new int2(a.x | b, a.y | b);
        public static int2 operator |(int a, int2 b) => new int2(a | b.x, a | b.y);
        public static int2 operator ^(int2 a, int2 b) => new int2(a.x ^ b.x, a.y ^ b.y);
        public static int2 operator ^(int2 a, int b) => new int2(a.x ^ b, a.y ^ b);
        public static int2 operator ^(int a, int2 b) => new int2(a ^ b.x, a ^ b.y);
        public static int2 operator -(int2 a) => new int2(-a.x, -a.y);
        public static int2 operator ~(int2 a) => new int2(~a.x, ~a.y);
        public static int2 operator <<(int2 a, int n) => new int2(a.x << n, a.y << n);
        public static int2 operator >>(int2 a, int n) => new int2(a.x >> n, a.y >> n);
        public static int2 operator ++(int2 a) => a + 1;
        public static int2 operator --(int2 a) => a - 1;
        public static bool2 operator <(int2 a, int2 b) => new bool2(a.x < b.x, a.y < b.y);
        public static bool2 operator <(int2 a, int b) => new bool2(a.x < b, a.y < b);
        public static bool2 operator <(int a, int2 b) => new bool2(a < b.x, a < b.y);
        public static bool2 operator <=(int2 a, int2 b) => new bool2(a.x <= b.x, a.y <= b.y);
        public static bool2 operator <=(int2 a, int b) => new bool2(a.x <= b, a.y <= b);
        public static bool2 operator <=(int a, int2 b) => new bool2(a <= b.x, a <= b.y);
        public static bool2 operator >(int2 a, int2 b) => new bool2(a.x > b.x, a.y > b.y);
        public static bool2 operator >(int2 a, int b) => new bool2(a.x > b, a.y > b);
        public static bool2 operator >(int a, int2 b) => new bool2(a > b.x, a > b.y);
        public static bool2 operator >=(int2 a, int2 b) => new bool2(a.x >= b.x, a.y >= b.y);
        public static bool2 operator >=(int2 a, int b) => new bool2(a.x >= b, a.y >= b);
        public static bool2 operator >=(int a, int2 b) => new bool2(a >= b.x, a >= b.y);
        public static bool2 operator ==(int2 a, int2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator ==(int2 a, int b) => new bool2(a.x == b, a.y == b);
        public static bool2 operator ==(int a, int2 b) => new bool2(a == b.x, a == b.y);
        public static bool2 operator !=(int2 a, int2 b) => new bool2(a.x != b.x, a.y != b.y);
        public static bool2 operator !=(int2 a, int b) => new bool2(a.x != b, a.y != b);
        public static bool2 operator !=(int a, int2 b) => new bool2(a != b.x, a != b.y);

        public int this[int index] {
            get { switch (index) { case 0: return x; case 1: return y; default: throw new ArgumentException("index must be between[0...1]"); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; default: throw new ArgumentException("index must be between[0...1]"); } }
        }

        public bool Equals(int2 rhs) => x == rhs.x && y == rhs.y;
        public override bool Equals(object o) => o is int2 converted && Equals(converted);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"int2({x}, {y})";
    }
}
