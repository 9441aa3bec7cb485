// Stand-in for uint2 (Unity.Mathematics): a 2-component uint vector with real component-wise arithmetic.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public partial struct uint2 : IEquatable<uint2> {
        public uint x, y;

        public static readonly uint2 zero;

        public uint2(uint x, uint y) { this.x = x; this.y = y; }
        public uint2(uint v) { x = v; y = v; }

        public static implicit operator uint2(uint v) => new uint2(v);
        public static explicit operator uint2(int2 v) => new uint2((uint)v.x, (uint)v.y);
        public static explicit operator uint2(float2 v) => new uint2((uint)v.x, (uint)v.y);

        public static uint2 operator +(uint2 a, uint2 b) => new uint2(a.x + b.x, a.y + b.y);
        public static uint2 operator +(uint2 a, uint b) => new uint2(a.x + b, a.y + b);
        public static uint2 operator +(uint a, uint2 b) => new uint2(a + b.x, a + b.y);
        public static uint2 operator -(uint2 a, uint2 b) => new uint2(a.x - b.x, a.y - b.y);
        public static uint2 operator -(uint2 a, uint b) => new uint2(a.x - b, a.y - b);
        public static uint2 operator -(uint a, uint2 b) => new uint2(a - b.x, a - b.y);
        public static uint2 operator *(uint2 a, uint2 b) => new uint2(a.x * b.x, a.y * b.y);
        public static uint2 operator *(uint2 a, uint b) => new uint2(a.x * b, a.y * b);
        public static uint2 operator *(uint a, uint2 b) => new uint2(a * b.x, a * b.y);
        public static uint2 operator /(uint2 a, uint2 b) => new uint2(a.x / b.x, a.y / b.y);
        public static uint2 operator /(uint2 a, uint b) => new uint2(a.x / b, a.y / b);
        public static uint2 operator /(uint a, uint2 b) => new uint2(a / b.x, a / b.y);
        public static uint2 operator %(uint2 a, uint2 b) => new uint2(a.x % b.x, a.y % b.y);
        public static uint2 operator %(uint2 a, uint b) => new uint2(a.x % b, a.y % b);
        public static uint2 operator %(uint a, uint2 b) => new uint2(a % b.x, a % b.y);
        public static uint2 operator &(uint2 a, uint2 b) => new uint2(a.x & b.x, a.y & b.y);
        public static uint2 operator &(uint2 a, uint b) => new uint2(a.x & b, a.y & b);
        public static uint2 operator &(uint a, uint2 b) => new uint2(a & b.x, a & b.y);
        public static uint2 operator |(uint2 a, uint2 b) => new uint2(a.x | b.x, a.y | b.y);
        public static uint2 operator |(uint2 a, uint b) => new uint2(a.x | b, a.y | b);
        public static uint2 operator |(uint a, uint2 b) => new uint2(a | b.x, a | b.y);
        public static uint2 operator ^(uint2 a, uint2 b) => new uint2(a.x ^ b.x, a.y ^ b.y);
        public static uint2 operator ^(uint2 a, uint b) => new uint2(a.x ^ b, a.y ^ b);
        public static uint2 operator ^(uint a, uint2 b) => new uint2(a ^ b.x, a ^ b.y);
        public static uint2 operator ~(uint2 a) => new uint2(~a.x, ~a.y);
        public static uint2 operator <<(uint2 a, int n) => new uint2(a.x << n, a.y << n);
        public static uint2 operator >>(uint2 a, int n) => new uint2(a.x >> n, a.y >> n);
        public static uint2 operator ++(uint2 a) => a + 1;
        public static uint2 operator --(uint2 a) => a - 1;
        public static bool2 operator <(uint2 a, uint2 b) => new bool2(a.x < b.x, a.y < b.y);
        public static bool2 operator <(uint2 a, uint b) => new bool2(a.x < b, a.y < b);
        public static bool2 operator <(uint a, uint2 b) => new bool2(a < b.x, a < b.y);
        public static bool2 operator <=(uint2 a, uint2 b) => new bool2(a.x <= b.x, a.y <= b.y);
        public static bool2 operator <=(uint2 a, uint b) => new bool2(a.x <= b, a.y <= b);
        public static bool2 operator <=(uint a, uint2 b) => new bool2(a <= b.x, a <= b.y);
        public static bool2 operator >(uint2 a, uint2 b) => new bool2(a.x > b.x, a.y > b.y);
        public static bool2 operator >(uint2 a, uint b) => new bool2(a.x > b, a.y > b);
        public static bool2 operator >(uint a, uint2 b) => new bool2(a > b.x, a > b.y);
        public static bool2 operator >=(uint2 a, uint2 b) => new bool2(a.x >= b.x, a.y >= b.y);
        public static bool2 operator >=(uint2 a, uint b) => new bool2(a.x >= b, a.y >= b);
        public static bool2 operator >=(uint a, uint2 b) => new bool2(a >= b.x, a >= b.y);
        public static bool2 operator ==(uint2 a, uint2 b) => new bool2(a.x == b.x, a.y == b.y);
        public static bool2 operator ==(uint2 a, uint b) => new bool2(a.x == b, a.y == b);
        public static bool2 operator ==(uint a, uint2 b) => new bool2(a == b.x, a == b.y);
        public static bool2 operator !=(uint2 a, uint2 b) => new bool2(a.x != b.x, a.y != b.y);
        public static bool2 operator !=(uint2 a, uint b) => new bool2(a.x != b, a.y != b);
        public static bool2 operator !=(uint a, uint2 b) => new bool2(a != b.x, a != b.y);

        public uint this[int index] {
            get { switch (index) { case 0: return x; case 1: return y; default: throw new ArgumentException("index must be between[0...1]"); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; default: throw new ArgumentException("index must be between[0...1]"); } }
        }

        public bool Equals(uint2 rhs) => x == rhs.x && y == rhs.y;
        public override bool Equals(object o) => o is uint2 converted && Equals(converted);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"uint2({x}, {y})";
    }
}
