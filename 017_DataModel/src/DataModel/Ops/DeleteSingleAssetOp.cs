/*
 * Immutable value naming one asset to delete by its zone coordinate, the client holding that
 * zone's data, and the asset's selection.
 */
using Bounce.Mathematics;

namespace DataModel
{
    public readonly struct DeleteSingleAssetOp
    {
        public readonly short3 ZoneCoord;
        /// <summary>
        /// The client whose zone data holds the asset.
        /// </summary>
        public readonly Client ZoneClient;
        public readonly Selection AssetAttrs;

        /// <summary>
        /// Stores the three arguments as given, without checking them.
        /// </summary>
        public DeleteSingleAssetOp(short3 zoneCoord, Client zoneClient, Selection assetAttrs)
        {
            ZoneCoord = zoneCoord;
            ZoneClient = zoneClient;
            AssetAttrs = assetAttrs;
        }
    }
}
