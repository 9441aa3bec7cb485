// Stand-in for int4 (Unity.Mathematics): a 4-component int vector, with real component-wise arithmetic.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct int4 : IEquatable<int4> {
        public int x, y, z, w;

        public int4(int x, int y, int z, int w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public int4(int3 xyz, int w) { x = xyz.x; y = xyz.y; z = xyz.z; this.w = w; }

        public static implicit operator int4(int v) => new int4(v, v, v, v);
        public static explicit operator int4(bool4 v) => new int4(v.x ? 1 : 0, v.y ? 1 : 0, v.z ? 1 : 0, v.w ? 1 : 0);

        public static int4 operator +(int4 a, int4 b) => new int4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);

        public bool Equals(int4 rhs) => x == rhs.x && y == rhs.y && z == rhs.z && w == rhs.w;
        public override bool Equals(object o) => o is int4 converted && Equals(converted);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        /// <summary>
        /// The hash varies between runs here, unlike Unity's math.hash, which gives the same value
        /// on every run.
        /// </summary>
        public override string ToString() => $"int4({x}, {y}, {z}, {w})";
    }
}
