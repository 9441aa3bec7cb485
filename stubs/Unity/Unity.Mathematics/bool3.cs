// Stand-in for bool3 (Unity.Mathematics): a 3-component bool vector, with real component-wise logic.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct bool3 : IEquatable<bool3> {
        public bool x, y, z;

        public bool3(bool x, bool y, bool z) { this.x = x; this.y = y; this.z = z; }

        public static bool3 operator &(bool3 a, bool3 b) => new bool3(a.x & b.x, a.y & b.y, a.z & b.z);
        public static bool3 operator !(bool3 a) => new bool3(!a.x, !a.y, !a.z);

        public bool this[int index] {
            get { switch (index) { case 0: return x; case 1: return y; case 2: return z; default: throw new ArgumentException("index must be between[0...2]"); } }
            set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new ArgumentException("index must be between[0...2]"); } }
        }

        public bool Equals(bool3 rhs) => x == rhs.x && y == rhs.y && z == rhs.z;
        public override bool Equals(object o) => o is bool3 converted && Equals(converted);
        /// <summary>
        /// Unlike Unity's math.hash, HashCode.Combine is seeded per process, so hash values differ
        /// between runs.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"bool3({x}, {y}, {z})";
    }
}
