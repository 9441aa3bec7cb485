/*
 * An immutable request to place copies of one asset. It carries the asset id, the origin, the
 * angle byte AngleI, the copy count along each axis and a debug id.
 */
using Bounce.Mathematics;
using Bounce.Unmanaged;
using Unity.Mathematics;

namespace DataModel
{
    public readonly struct AddAssetsOp
    {
        public readonly NGuid AssetId;
        public readonly float3 Origin;
        public readonly byte AngleI;
        /// <summary>
        /// How many copies of the asset along each axis.
        /// </summary>
        public readonly short3 Count;
        public readonly ulong DebugId;

        public AddAssetsOp(NGuid assetId, float3 origin, byte angleI, short3 count, ulong debugId)
        {
            AssetId = assetId;
            Origin = origin;
            AngleI = angleI;
            Count = count;
            DebugId = debugId;
        }
    }
}
