// Stand-in for bool2 (Unity.Mathematics): a 2-component bool vector (no arithmetic: the project stores it and reads its components).
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct bool2 : IEquatable<bool2> {
        public bool x, y;

        public bool2(bool x, bool y) { this.x = x; this.y = y; }

        public bool Equals(bool2 rhs) => x == rhs.x && y == rhs.y;
        public override bool Equals(object o) => o is bool2 converted && Equals(converted);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"bool2({x}, {y})";
    }
}
