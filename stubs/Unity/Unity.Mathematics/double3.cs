// Stand-in for double3 (Unity.Mathematics): a 3-component double vector (no arithmetic: the project stores it and reads its components).
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct double3 : IEquatable<double3> {
        public double x, y, z;

        public double3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

        public bool Equals(double3 rhs) => x == rhs.x && y == rhs.y && z == rhs.z;
        public override bool Equals(object o) => o is double3 converted && Equals(converted);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"double3({x}, {y}, {z})";
    }
}
