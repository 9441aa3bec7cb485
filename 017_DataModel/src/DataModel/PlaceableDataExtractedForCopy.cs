using static BrSerialize;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;

namespace DataModel
{
    /// <summary>
    /// We need to derive the paste location to in return to somewhere consistent for the copied game object. Unsure if
    /// we even want to preserve this transform supper well on copy or what it means for us though.
    /// </summary>
    public readonly struct PlaceableDataExtractedForCopy
    {
        /// <summary>
        /// Despite the name, this holds only the five-bit rotation; PlaceableCopyRotation masks off
        /// every other bit.
        /// </summary>
        public readonly PlaceableCopyRotation PackedRotAndOriginZoneOffset;
        public readonly float3 Origin;

        private PlaceableDataExtractedForCopy(float3 origin, PlaceableCopyRotation packedRot)
        {
            Origin = origin;
            PackedRotAndOriginZoneOffset = packedRot;
        }
        
        /// <summary>
        /// Uses the bottom centre of the selection bounds, so assets whose pivot is not on the
        /// floor still paste at floor height.
        /// </summary>
        [BurstCompile]
        public static void FromUnknown(in Placeable asset, out PlaceableDataExtractedForCopy placeable)
        {
            // could also be a selection decal or creature
            var center = asset.SelectionBounds.center;
            var worldOrigin = new float3(center.x, asset.SelectionBounds.min.y, center.z);
            placeable = new PlaceableDataExtractedForCopy(worldOrigin, new PlaceableCopyRotation(asset.PackedRotationAndSpareBits));
        }
        
        [BurstCompile]
        public static void FromTile(in Placeable asset, out PlaceableDataExtractedForCopy placeable)
        {
            placeable = new PlaceableDataExtractedForCopy(asset.WorldOrigin, new PlaceableCopyRotation(asset.PackedRotationAndSpareBits));
        }
        
        [BurstCompile]
        public static void FromProp(in Placeable asset, out PlaceableDataExtractedForCopy placeable)
        {
            placeable = new PlaceableDataExtractedForCopy(asset.WorldOrigin, new PlaceableCopyRotation(asset.PackedRotationAndSpareBits));
        }
        
        /// <summary>
        /// V1 data stored the bounds minimum corner rather than the bottom centre, and its rotation
        /// is converted from the 16-point tile form.
        /// </summary>
        [BurstCompile]
        public static void FromV1(in PlaceableCopyDataV1 dataV1, out PlaceableDataExtractedForCopy placeable)
        {
            // This applies to tiles and selection decals, BUT NOT creatures (prop)
            var worldOrigin =  (float3)dataV1.SelectionBounds.min;
            var packedRotation = AssetMath.ConvertTileRotationFrom16Point(dataV1.Rotation);
            var rot = new PlaceableCopyRotation(packedRotation);
            placeable = new PlaceableDataExtractedForCopy(worldOrigin, rot);
        }
    }
}
