// Stand-in for double4 (Unity.Mathematics): a 4-component double vector (no arithmetic: the project stores it and reads its components).
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct double4 : IEquatable<double4> {
        public double x, y, z, w;

        public double4(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public bool Equals(double4 rhs) => x == rhs.x && y == rhs.y && z == rhs.z && w == rhs.w;
        public override bool Equals(object o) => o is double4 converted && Equals(converted);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => $"double4({x}, {y}, {z}, {w})";
    }
}
