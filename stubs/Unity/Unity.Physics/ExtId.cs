// Stand-in for ExtId (the project's Unity.Physics build): the 64-bit id a body carries in place of an entity; plain value with real equality and ordering.
using System;

namespace Unity.Physics
{
    public struct ExtId : IEquatable<ExtId>, IComparable<ExtId>
    {
        public ulong Value;

        public static readonly ExtId Null = default;

        public bool Equals(ExtId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is ExtId other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ExtId other) => Value.CompareTo(other.Value);
        public static bool operator ==(ExtId a, ExtId b) => a.Value == b.Value;
        public static bool operator !=(ExtId a, ExtId b) => a.Value != b.Value;
        public override string ToString() => $"ExtId(0x{Value:X16})";
    }
}
