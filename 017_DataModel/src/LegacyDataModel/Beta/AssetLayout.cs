/*
 * Describes one run of assets that share an asset id: a local id, the id it follows, the history
 * ids it belongs to and how many assets it holds. Equality and hashing use only the asset id,
 * history ids and count, so layouts with different local ids or flags compare equal.
 */
using System;
using Bounce.Unmanaged;
using LegacyDataModel.V4;

namespace LegacyDataModel.Beta
{
    public struct AssetLayout : IEquatable<AssetLayout>
    {
        public readonly uint CzaLocalUniqueId;
        public readonly uint FollowsId;

        public readonly NGuid AssetId;
        public HistoryIds HistoryIds;

        public ushort AssetCount;
        public byte ReservedForFlags;

        /// <summary>
        /// A layout whose follows id equals its own id is not a follow-on.
        /// </summary>
        public bool FollowOn => CzaLocalUniqueId != FollowsId;

        public AssetLayout(uint id, uint followsId, NGuid assetId, HistoryIds historyIds, ushort assetCount)
        {
            CzaLocalUniqueId = id;
            FollowsId = followsId;
            AssetId = assetId;
            HistoryIds = historyIds;
            AssetCount = assetCount;
            // Flags always start cleared; nothing in the constructor sets them.
            ReservedForFlags = 0;
        }

        public override bool Equals(object other) => other is AssetLayout layout && Equals(layout);

        public bool Equals(AssetLayout other) => AssetId == other.AssetId && HistoryIds == other.HistoryIds && AssetCount == other.AssetCount;

        public override int GetHashCode() => Bounce.Unmanaged.HashCode.Combine(AssetId, HistoryIds, AssetCount);

        public static bool operator ==(AssetLayout lhs, AssetLayout rhs) => lhs.Equals(rhs);

        public static bool operator !=(AssetLayout lhs, AssetLayout rhs) => !lhs.Equals(rhs);

        public override string ToString()
        {
            return $"[L#{CzaLocalUniqueId} count:{AssetCount}]";
        }
    }
}
