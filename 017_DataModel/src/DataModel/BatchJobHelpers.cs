/*
 * Works out where a placed asset sits in space for batch jobs. A placeable's blob data is looked
 * up by id, which decides whether it is a prop. For a prop it yields a local offset: the negated
 * centre of its collider bounds. AssetDataToRigidTransform then decodes the asset's packed
 * rotation, takes its selection bounds and builds a RigidTransform. Props are positioned from the
 * bounds centre plus the rotated offset. Other kinds are positioned from the bounds minimum plus a
 * tile offset.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using Unity.Physics;
using R=global::System.Runtime.CompilerServices;

using UnityEngine.Rendering;


using Bounce.BlobAssets;
using Bounce.Unmanaged;
using Bounce.TaleSpire.AssetManagement;


using MCollider=Unity.Physics.Collider;
using MBoxCollider=Unity.Physics.BoxCollider;

namespace DataModel
{
    public static class BatchJobHelpers
    {
        /// <summary>
        /// Takes the prop check from the layout's Kind rather than from the blob data. The offset
        /// is filled only when the layout says prop and the id is found. On a miss placeableData is
        /// default and the method returns false.
        /// </summary>
        [BurstCompile]
        public static bool TryFetchPlaceableDataAndCalcLocalOffsetIfIsProp(
            ref PlaceableLayout layout,
            ref NativeHashMap<NGuid, BlobView<PlaceableData>> placeables,
            NGuid placeableId,
            out bool isProp,
            out float3 localOffsetIfIsProp,
            out BlobView<PlaceableData> placeableData)
        {
            isProp = layout.Kind == PlaceableKind.Prop;
            bool hasDataInDb = placeables.TryGetValue(placeableId, out placeableData);
            // The ternary reads placeableData only when both flags are true, because a failed
            // lookup leaves it default.
            localOffsetIfIsProp =
                (isProp & hasDataInDb )?
                -placeableData.Value.ColliderBoundsBound.center:
                default;
            return hasDataInDb;

        }
        /// <summary>
        /// Takes the kind from the fetched blob itself, so no layout is needed. A miss sets every
        /// output to default and returns false.
        /// </summary>
        [BurstCompile]
        public static bool TryFetchPlaceableDataAndCalcLocalOffsetIfIsProp(
            ref readonly NativeHashMap<NGuid, BlobView<PlaceableData>> placeables,
            NGuid placeableId,
            out bool isProp,
            out float3 localOffsetIfIsProp,
            out BlobView<PlaceableData> placeableData)
        {
            if (placeables.TryGetValue(placeableId, out placeableData))
            {
                isProp = placeableData.Value.Kind == PlaceableKind.Prop;
                localOffsetIfIsProp =
                    isProp ?
                    -placeableData.Value.ColliderBoundsBound.center :
                    default;
                return true;
            }
            else
            {
                isProp = default;
                localOffsetIfIsProp = default;
                return false;
            }
        }

        /// <summary>
        /// Applies the same prop rule to blob data the caller already holds, without a lookup.
        /// </summary>
        [BurstCompile]
        public static void CalcLocalOffsetIfIsProp(
            ref PlaceableData placeableData,
            out bool isProp,
            out float3 localOffsetIfIsProp)
        {
            isProp = placeableData.Kind == PlaceableKind.Prop;
            localOffsetIfIsProp =
                isProp ?
                -placeableData.ColliderBoundsBound.center :
                default;
        }



        [BurstCompile]
        public static void AssetDataToRigidTransform(
            ref readonly Placeable asset,
            bool isProp,
            float3 localOffsetIfIsProp,
            out RigidTransform transform,
            out UnityEngine.Bounds bounds)
        {
            var rotByte = asset.Rotation;
            var quat = AssetMath.DecodeAngleToQuaternion(rotByte);
            bounds = asset.SelectionBounds;
            // Example: for a prop whose collider bounds centre is (0, 0.5, 0), the offset is (0,
            // -0.5, 0). If the decoded rotation is the identity and the selection centre is (2, 1,
            // 3), the position is (2, 0.5, 3). Non-props instead start at bounds.min and add an
            // offset derived from the bounds size and the raw rotation byte.
            var res = isProp ?
                (float3)bounds.center + math.mul(quat, localOffsetIfIsProp) :
                (float3)bounds.min + AssetMath.CalcTileOffsetFromBoundsMin((float3)bounds.size, rotByte);
            transform = new RigidTransform(quat, res);
        }
    }
}
