/*
 * An immutable request to place one asset. It carries the asset id, the origin, an encoded angle,
 * the local drop-in animation kind and a debug id.
 */
using Bounce.Unmanaged;
using Unity.Mathematics;

namespace DataModel
{
    public readonly struct AddAssetOp
    {
        public readonly NGuid AssetId;
        public readonly float3 Origin;
        /// <summary>
        /// Encoded as AssetMath.EncodeAngleSnappingTo90 or EncodeAngleSnappingToRotationStep give it.
        /// </summary>
        public readonly byte Angle;
        public readonly ShaderState.DropInAnimationKind LocalDropIn;
        public readonly ulong DebugId;

        public AddAssetOp(NGuid assetId, float3 origin, byte angle, ShaderState.DropInAnimationKind localDropIn, ulong debugId)
        {
            AssetId = assetId;
            Origin = origin;
            Angle = angle;
            LocalDropIn = localDropIn;
            DebugId = debugId;
        }
    }
}
