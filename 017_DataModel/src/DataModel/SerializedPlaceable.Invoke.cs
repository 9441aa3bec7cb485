using Unity.Mathematics;

namespace DataModel
{
    public partial struct SerializedPlaceable
    {
        // The Burst holders' Invoke, which Unity's Burst generator adds beside them. Run managed, it
        // runs the body itself; each body is the inverse of its reader (ToUnknown, ToTile).
        private static partial class FromUnknownFunctionPointerHolder
        {
            public static void Invoke(in float3 zoneOrigin, in Placeable asset, int scriptIndex, out SerializedPlaceable placeable)
            {
                // ToUnknown rebuilds a unit cube standing on the stored origin, so the origin is the
                // footprint centre on the bottom face.
                FromMisc(in zoneOrigin, in asset, scriptIndex, out placeable);
            }
        }

        private static partial class FromTileFunctionPointerHolder
        {
            public static void Invoke(ref float3 zoneOrigin, in Placeable asset, int scriptIndex, out SerializedPlaceable placeable)
            {
                // ToTile rebuilds the bounds upward from the stored origin, so the origin is the
                // bounds' minimum corner.
                FromTileMin(ref zoneOrigin, in asset, scriptIndex, out placeable);
            }
        }
    }
}
