// Stand-in for int3 (Unity.Mathematics): a 3-component int vector, with real component-wise arithmetic.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct int3 : IEquatable<int3> {
        public int x, y, z;

        public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public int3(int v) { x = v; y = v; z = v; }
        public int3(int2 xy, int z) { x = xy.x; y = xy.y; this.z = z; }
        public int3(int x, int2 yz) { this.x = x; y = yz.x; z = yz.y; }

        public static implicit operator int3(int v) => new int3(v, v, v);
        public static explicit operator int3(float3 v) => new int3((int)v.x, (int)v.y, (int)v.z);

        public static int3 operator +(int3 a, int3 b) => new int3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static int3 operator +(int3 a, int b) => new int3(a.x + b, a.y + b, a.z + b);
        public static int3 operator -(int3 a, int3 b) => new int3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static int3 operator *(int3 a, int3 b) => new int3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static int3 operator &(int3 a, int b) => new int3(a.x & b, a.y & b, a.z & b);

        /// <summary>
        /// The stub always throws on an index outside 0 to 2. Unity's int3 checks the index only
        /// when collection checks are enabled.
        /// </summary>
        public int this[int index] {
            get { switch (index) { case 0: return x; case 1: return y; case 2: return z; default: throw new ArgumentException("index must be between[0...2]"); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new ArgumentException("index must be between[0...2]"); } }
        }

        public bool Equals(int3 rhs) => x == rhs.x && y == rhs.y && z == rhs.z;
        public override bool Equals(object o) => o is int3 converted && Equals(converted);
        /// <summary>
        /// HashCode.Combine makes this hash vary between runs. Unity's int3 uses math.hash and
        /// gives the same value on every run.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"int3({x}, {y}, {z})";
    }
}
