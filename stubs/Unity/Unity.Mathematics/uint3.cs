// Stand-in for uint3 (Unity.Mathematics): a 3-component uint vector with real component-wise arithmetic.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public partial struct uint3 : IEquatable<uint3> {
        public uint x, y, z;

        public static readonly uint3 zero;

        public uint3(uint x, uint y, uint z) { this.x = x; this.y = y; this.z = z; }
        public uint3(uint v) { x = v; y = v; z = v; }
        public uint3(uint2 xy, uint z) { x = xy.x; y = xy.y; this.z = z; }
        public uint3(uint x, uint2 yz) { this.x = x; y = yz.x; z = yz.y; }

        public static implicit operator uint3(uint v) => new uint3(v);
        public static explicit operator uint3(int3 v) => new uint3((uint)v.x, (uint)v.y, (uint)v.z);
        public static explicit operator uint3(float3 v) => new uint3((uint)v.x, (uint)v.y, (uint)v.z);

        public static uint3 operator +(uint3 a, uint3 b) => new uint3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static uint3 operator +(uint3 a, uint b) => new uint3(a.x + b, a.y + b, a.z + b);
        public static uint3 operator +(uint a, uint3 b) => new uint3(a + b.x, a + b.y, a + b.z);
        public static uint3 operator -(uint3 a, uint3 b) => new uint3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static uint3 operator -(uint3 a, uint b) => new uint3(a.x - b, a.y - b, a.z - b);
        public static uint3 operator -(uint a, uint3 b) => new uint3(a - b.x, a - b.y, a - b.z);
        public static uint3 operator *(uint3 a, uint3 b) => new uint3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static uint3 operator *(uint3 a, uint b) => new uint3(a.x * b, a.y * b, a.z * b);
        public static uint3 operator *(uint a, uint3 b) => new uint3(a * b.x, a * b.y, a * b.z);
        public static uint3 operator /(uint3 a, uint3 b) => new uint3(a.x / b.x, a.y / b.y, a.z / b.z);
        public static uint3 operator /(uint3 a, uint b) => new uint3(a.x / b, a.y / b, a.z / b);
        public static uint3 operator /(uint a, uint3 b) => new uint3(a / b.x, a / b.y, a / b.z);
        public static uint3 operator %(uint3 a, uint3 b) => new uint3(a.x % b.x, a.y % b.y, a.z % b.z);
        public static uint3 operator %(uint3 a, uint b) => new uint3(a.x % b, a.y % b, a.z % b);
        public static uint3 operator %(uint a, uint3 b) => new uint3(a % b.x, a % b.y, a % b.z);
        public static uint3 operator &(uint3 a, uint3 b) => new uint3(a.x & b.x, a.y & b.y, a.z & b.z);
        public static uint3 operator &(uint3 a, uint b) => new uint3(a.x & b, a.y & b, a.z & b);
        public static uint3 operator &(uint a, uint3 b) => new uint3(a & b.x, a & b.y, a & b.z);
        public static uint3 operator |(uint3 a, uint3 b) => new uint3(a.x | b.x, a.y | b.y, a.z | b.z);
        public static uint3 operator |(uint3 a, uint b) => new uint3(a.x | b, a.y | b, a.z | b);
        public static uint3 operator |(uint a, uint3 b) => new uint3(a | b.x, a | b.y, a | b.z);
        public static uint3 operator ^(uint3 a, uint3 b) => new uint3(a.x ^ b.x, a.y ^ b.y, a.z ^ b.z);
        public static uint3 operator ^(uint3 a, uint b) => new uint3(a.x ^ b, a.y ^ b, a.z ^ b);
        public static uint3 operator ^(uint a, uint3 b) => new uint3(a ^ b.x, a ^ b.y, a ^ b.z);
        public static uint3 operator ~(uint3 a) => new uint3(~a.x, ~a.y, ~a.z);
        public static uint3 operator <<(uint3 a, int n) => new uint3(a.x << n, a.y << n, a.z << n);
        public static uint3 operator >>(uint3 a, int n) => new uint3(a.x >> n, a.y >> n, a.z >> n);
        public static uint3 operator ++(uint3 a) => a + 1;
        public static uint3 operator --(uint3 a) => a - 1;
        public static bool3 operator <(uint3 a, uint3 b) => new bool3(a.x < b.x, a.y < b.y, a.z < b.z);
        public static bool3 operator <(uint3 a, uint b) => new bool3(a.x < b, a.y < b, a.z < b);
        public static bool3 operator <(uint a, uint3 b) => new bool3(a < b.x, a < b.y, a < b.z);
        public static bool3 operator <=(uint3 a, uint3 b) => new bool3(a.x <= b.x, a.y <= b.y, a.z <= b.z);
        public static bool3 operator <=(uint3 a, uint b) => new bool3(a.x <= b, a.y <= b, a.z <= b);
        public static bool3 operator <=(uint a, uint3 b) => new bool3(a <= b.x, a <= b.y, a <= b.z);
        public static bool3 operator >(uint3 a, uint3 b) => new bool3(a.x > b.x, a.y > b.y, a.z > b.z);
        public static bool3 operator >(uint3 a, uint b) => new bool3(a.x > b, a.y > b, a.z > b);
        public static bool3 operator >(uint a, uint3 b) => new bool3(a > b.x, a > b.y, a > b.z);
        public static bool3 operator >=(uint3 a, uint3 b) => new bool3(a.x >= b.x, a.y >= b.y, a.z >= b.z);
        public static bool3 operator >=(uint3 a, uint b) => new bool3(a.x >= b, a.y >= b, a.z >= b);
        public static bool3 operator >=(uint a, uint3 b) => new bool3(a >= b.x, a >= b.y, a >= b.z);
        public static bool3 operator ==(uint3 a, uint3 b) => new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        public static bool3 operator ==(uint3 a, uint b) => new bool3(a.x == b, a.y == b, a.z == b);
        public static bool3 operator ==(uint a, uint3 b) => new bool3(a == b.x, a == b.y, a == b.z);
        public static bool3 operator !=(uint3 a, uint3 b) => new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        public static bool3 operator !=(uint3 a, uint b) => new bool3(a.x != b, a.y != b, a.z != b);
        public static bool3 operator !=(uint a, uint3 b) => new bool3(a != b.x, a != b.y, a != b.z);

        public uint this[int index] {
            get { switch (index) { case 0: return x; case 1: return y; case 2: return z; default: throw new ArgumentException("index must be between[0...2]"); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new ArgumentException("index must be between[0...2]"); } }
        }

        public bool Equals(uint3 rhs) => x == rhs.x && y == rhs.y && z == rhs.z;
        public override bool Equals(object o) => o is uint3 converted && Equals(converted);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"uint3({x}, {y}, {z})";
    }
}
