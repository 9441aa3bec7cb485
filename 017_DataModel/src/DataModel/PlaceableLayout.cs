/*
 * Describes one layout entry: a locally unique id, the id it follows, the asset id, history ids, a
 * disabling action and how many assets it covers. An entry whose FollowsId differs from its own id
 * is a follow-on. Kind sits in the low three bits of a packed byte with flags above it, and the
 * constructor always sets the flags to zero. Equality and hashing use only AssetId, HistoryIds and
 * AssetCount, so entries that differ only in id, follow link, kind or disabled state compare
 * equal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Singletons;
using Bounce.Unmanaged;
using Unity.Burst;

namespace DataModel
{
    public struct PlaceableLayout : IEquatable<PlaceableLayout>
    {
        /// <summary>
        /// uint.MaxValue marks an id that has not been assigned.
        /// </summary>
        public const uint UNSET_LAYOUT_ID = uint.MaxValue;
        
        public readonly uint CzaLocalUniqueId;
        public readonly uint FollowsId;
        public readonly NGuid AssetId;
        /// <summary>
        /// An entry whose FollowsId equals its own id starts a chain rather than following one.
        /// </summary>
        public bool FollowOn => CzaLocalUniqueId != FollowsId;

        public HistoryIds HistoryIds;
        public ActionId DisabledBy;
        public ushort AssetCount;
        /// <summary>
        /// The entry counts as disabled as soon as any action id is recorded in DisabledBy.
        /// </summary>
        public bool IsDisabled => DisabledBy.IsSet;

        public PlaceableKind Kind => KindAndFlagsPacked.GetKind();

        private PackedKindAndFlags KindAndFlagsPacked;

        public PlaceableLayout(uint id, uint followsId, NGuid assetId, PlaceableKind kind, HistoryIds historyIds, ushort assetCount)
        {
            CzaLocalUniqueId = id;
            FollowsId = followsId;
            AssetId = assetId;
            HistoryIds = historyIds;
            AssetCount = assetCount;
            KindAndFlagsPacked = new PackedKindAndFlags(kind, 0);
            DisabledBy = default(ActionId);
        }

        /// <summary>
        /// FollowsId is copied unchanged, so cloning an entry that follows itself (id 5, follows 5)
        /// with new id 7 yields a follow-on of 5. DisabledBy and the packed flags are reset by the
        /// constructor.
        /// </summary>
        public static PlaceableLayout CloneWithNewId(PlaceableLayout layout, uint newId)
        {
            return new PlaceableLayout(
                newId,
                layout.FollowsId,
                layout.AssetId,
                layout.KindAndFlagsPacked.GetKind(),
                layout.HistoryIds,
                layout.AssetCount);
        }

        /// <summary>
        /// Sums AssetCount over the list as an int; an empty list gives 0, and counts 3 and 4 give
        /// 7.
        /// </summary>
        public static int CountAssets(IReadOnlyList<PlaceableLayout> layouts)
        {
            int count = 0;
            for (int i = 0, end = layouts.Count; i < end; ++i)
            {
                count += layouts[i].AssetCount;
            }

            return count;

        }
        
        public override bool Equals(object other)
        {
            if (other is PlaceableLayout h)
            {
                return Equals(h);
            }

            return false;
        }

        public bool Equals(PlaceableLayout other)
        {
            return AssetId == other.AssetId
                && HistoryIds == other.HistoryIds
                && AssetCount == other.AssetCount;
        }
    
        public override int GetHashCode()
        {
            return Bounce.Unmanaged.HashCode.Combine(AssetId, HistoryIds, AssetCount);
        }
         
        public static bool operator ==(PlaceableLayout lhs, PlaceableLayout rhs)
        {
            return lhs.Equals(rhs);
        }


        public static bool operator !=(PlaceableLayout lhs, PlaceableLayout rhs)
        {
            return !lhs.Equals(rhs);
        }
        
        public override string ToString()
        {
            return $"[L#{CzaLocalUniqueId} count:{AssetCount}]";
        }
        
        [BurstCompile]
        public readonly struct PackedKindAndFlags
        {
            public readonly byte Value;

            public PackedKindAndFlags(PlaceableKind kind, byte flags)
            {
                // Kind must fit in three bits (0 to 7) and flags in five. Example: kind 2 with
                // flags 1 gives 1 << 3 | 2 = 10, from which GetKind returns 2 and GetFlags returns
                // 1.
                Value = (byte)((flags << 3) | ((int)kind));
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [BurstCompile]
            public PlaceableKind GetKind()
            {
                return (PlaceableKind)(Value & 0b111);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [BurstCompile]
            public byte GetFlags()
            {
                return (byte)(Value >> 3);
            }
        }
    }
}
