// Stand-in for int2 (Unity.Mathematics): a 2-component int vector, with real component-wise arithmetic.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct int2 : IEquatable<int2> {
        public int x, y;

        public int2(int x, int y) { this.x = x; this.y = y; }
        public int2(int v) { x = v; y = v; }

        public static int2 operator +(int2 a, int b) => new int2(a.x + b, a.y + b);
        public static int2 operator -(int2 a, int b) => new int2(a.x - b, a.y - b);
        public static int2 operator &(int2 a, int b) => new int2(a.x & b, a.y & b);

        public bool Equals(int2 rhs) => x == rhs.x && y == rhs.y;
        public override bool Equals(object o) => o is int2 converted && Equals(converted);
        /// <summary>
        /// The hash varies between runs here, unlike Unity's math.hash, which gives the same value
        /// on every run.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"int2({x}, {y})";
    }
}
