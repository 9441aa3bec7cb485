// Stand-in for CollisionFilter (com.unity.physics): layer bits that decide which bodies and queries meet; real test.
using System;

namespace Unity.Physics
{
    public struct CollisionFilter : IEquatable<CollisionFilter>
    {
        public uint BelongsTo;
        public uint CollidesWith;
        public int GroupIndex;

        public static readonly CollisionFilter Default = new CollisionFilter { BelongsTo = 0xffffffff, CollidesWith = 0xffffffff, GroupIndex = 0 };
        public static readonly CollisionFilter Zero = default;

        public bool IsEmpty => BelongsTo == 0 || CollidesWith == 0;

        /// <summary>
        /// A shared non-zero group decides alone (positive meets, negative never); otherwise each side
        /// must belong to a layer the other collides with.
        /// </summary>
        public static bool IsCollisionEnabled(CollisionFilter a, CollisionFilter b)
        {
            if (a.GroupIndex > 0 && a.GroupIndex == b.GroupIndex) return true;
            if (a.GroupIndex < 0 && a.GroupIndex == b.GroupIndex) return false;
            return (a.BelongsTo & b.CollidesWith) != 0 && (b.BelongsTo & a.CollidesWith) != 0;
        }

        public bool Equals(CollisionFilter other) => BelongsTo == other.BelongsTo && CollidesWith == other.CollidesWith && GroupIndex == other.GroupIndex;
        public override bool Equals(object obj) => obj is CollisionFilter other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(BelongsTo, CollidesWith, GroupIndex);
    }
}
