// Stand-in for uint3 (Unity.Mathematics): a 3-component uint vector (no arithmetic: the project stores it and reads its components).
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct uint3 : IEquatable<uint3> {
        public uint x, y, z;

        public uint3(uint x, uint y, uint z) { this.x = x; this.y = y; this.z = z; }

        public bool Equals(uint3 rhs) => x == rhs.x && y == rhs.y && z == rhs.z;
        public override bool Equals(object o) => o is uint3 converted && Equals(converted);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"uint3({x}, {y}, {z})";
    }
}
