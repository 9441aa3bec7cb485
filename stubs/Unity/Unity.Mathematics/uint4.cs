// Stand-in for uint4 (Unity.Mathematics): a 4-component uint vector (no arithmetic: the project stores it and reads its components).
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct uint4 : IEquatable<uint4> {
        public uint x, y, z, w;

        public uint4(uint x, uint y, uint z, uint w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public uint4(uint v) { x = v; y = v; z = v; w = v; }

        public bool Equals(uint4 rhs) => x == rhs.x && y == rhs.y && z == rhs.z && w == rhs.w;
        public override bool Equals(object o) => o is uint4 converted && Equals(converted);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => $"uint4({x}, {y}, {z}, {w})";
    }
}
