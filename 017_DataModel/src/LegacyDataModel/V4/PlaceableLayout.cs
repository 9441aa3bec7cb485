/*
 * Describes a run of placeables that share an asset id: its local and follows ids, history ids,
 * the action that disabled it, the placeable count, and the kind packed with flags in one byte.
 * The unpacking job uses AssetCount to size and walk each run and Kind to pick a decoder. Equality
 * and hashing cover only the asset id, history ids and count.
 */
using System;
using System.Runtime.CompilerServices;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Unity.Burst;

namespace LegacyDataModel.V4
{
    public struct PlaceableLayout : IEquatable<PlaceableLayout>
    {
        /// <summary>
        /// All bits set marks a layout id as unset.
        /// </summary>
        public const uint UnsetLayoutId = 0xFFFFFFFF;

        public readonly uint CzaLocalUniqueId;
        public readonly uint FollowsId;

        public readonly NGuid AssetId;
        public HistoryIds HistoryIds;
        public ActionId DisabledBy;

        public ushort AssetCount;
        private PackedKindAndFlags KindAndFlagsPacked;

        public bool FollowOn => CzaLocalUniqueId != FollowsId;
        /// <summary>
        /// A layout counts as disabled once any action id is recorded in DisabledBy.
        /// </summary>
        public bool IsDisabled => DisabledBy.IsSet;
        public PlaceableKind Kind => KindAndFlagsPacked.GetKind();
        
        public PlaceableLayout(
            uint id,
            uint followsId,
            NGuid assetId,
            PlaceableKind kind,
            HistoryIds historyIds,
            ushort assetCount)
        {
            CzaLocalUniqueId = id;
            FollowsId = followsId;
            AssetId = assetId;
            HistoryIds = historyIds;
            AssetCount = assetCount;
            // Flags always start at 0, and DisabledBy starts unset.
            KindAndFlagsPacked = new PackedKindAndFlags(kind, 0);
            DisabledBy = default;
        }

        public override bool Equals(object other)
        {
            if (other is PlaceableLayout layout)
            {
                return Equals(layout);
            }

            return false;
        }

        public bool Equals(PlaceableLayout other) => AssetId == other.AssetId && HistoryIds == other.HistoryIds && AssetCount == other.AssetCount;

        public override int GetHashCode() => Bounce.Unmanaged.HashCode.Combine(AssetId, HistoryIds, AssetCount);

        public static bool operator ==(PlaceableLayout lhs, PlaceableLayout rhs) => lhs.Equals(rhs);

        public static bool operator !=(PlaceableLayout lhs, PlaceableLayout rhs) => !lhs.Equals(rhs);

        public override string ToString()
        {
            return $"[L#{CzaLocalUniqueId} count:{AssetCount}]";
        }

        /// <summary>
        /// Byte layout: kind in bits 0..2 (values 0..7), flags in bits 3..7. A kind value of 2 with
        /// flags 1 packs to 8 | 2 = 10.
        /// </summary>
        [BurstCompile]
        public readonly struct PackedKindAndFlags
        {
            public readonly byte Value;

            public PackedKindAndFlags(PlaceableKind kind, byte flags)
            {
                Value = (byte) ((flags << 3) | (int) kind);
            }
            
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [BurstCompile]
            public PlaceableKind GetKind()
            {
                return (PlaceableKind) (Value & 0b00000111);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [BurstCompile]
            public byte GetFlags()
            {
                return (byte) (Value >> 3);
            }
        }
    }
}
