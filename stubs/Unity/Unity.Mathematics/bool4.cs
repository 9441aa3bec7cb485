// Stand-in for bool4 (Unity.Mathematics): a 4-component bool vector (no arithmetic: the project stores it and reads its components).
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct bool4 : IEquatable<bool4> {
        public bool x, y, z, w;

        public bool4(bool x, bool y, bool z, bool w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public bool Equals(bool4 rhs) => x == rhs.x && y == rhs.y && z == rhs.z && w == rhs.w;
        public override bool Equals(object o) => o is bool4 converted && Equals(converted);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => $"bool4({x}, {y}, {z}, {w})";
    }
}
