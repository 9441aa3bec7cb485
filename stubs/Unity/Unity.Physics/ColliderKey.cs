// Stand-in for ColliderKey (com.unity.physics): which child or triangle of a collider a hit was on; plain value.
using System;

namespace Unity.Physics
{
    public struct ColliderKey : IEquatable<ColliderKey>
    {
        public uint Value;

        public static readonly ColliderKey Empty = new ColliderKey { Value = uint.MaxValue };

        public ColliderKey(uint value)
        {
            Value = value;
        }

        public bool Equals(ColliderKey other) => Value == other.Value;
        public override bool Equals(object obj) => obj is ColliderKey other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(ColliderKey a, ColliderKey b) => a.Value == b.Value;
        public static bool operator !=(ColliderKey a, ColliderKey b) => a.Value != b.Value;
    }
}
