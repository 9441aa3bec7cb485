/*
 * Builds the static physics bodies for a zone's placeables. Execute walks the layouts in order
 * with a cursor into the placeable array, and for each enabled placeable of a usable layout it
 * emits one RigidBody per collider in the asset's collider view plus one per static asset
 * collider. All of these sit at the placeable's rigid transform and carry an entity packed from
 * that placeable. Collider views are fetched again only when the asset id changes between
 * consecutive layouts. Disabled or unusable layouts produce no bodies but still move the cursor by
 * their asset count.
 */
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

namespace DataModel.ClientZoneJobs
{
	[BurstCompile]
	public struct BatchStaticColliders : IJob
	{
        [ReadOnly] NativeHashMap<NGuid, BlobView<PlaceableData>> _placeables;
        [ReadOnly] NativeList<Unity.Physics.PhysicsBlobReference<Unity.Physics.Collider>> _placeableColliders;

        [ReadOnly] NativeHashMap<NGuid, PlaceableLoadState> _placeableInfoMap;
        [ReadOnly] NativeList<PlaceableAssetCollider> _placeableAssetColliders;

        [ReadOnly] NativeArray<Placeable> _transforms;
        [ReadOnly] NativeArray<PlaceableLayout> _layouts; 

        /// <summary>
        /// Bodies are appended here and never cleared, so the caller decides whether the list
        /// starts empty.
        /// </summary>
        NativeList<RigidBody> _results;

        #region Factory Method

        public static BatchStaticColliders Create(
            NativeHashMap<NGuid, BlobView<PlaceableData>> tiles,
            NativeList<Unity.Physics.PhysicsBlobReference<Unity.Physics.Collider>> tileColliders,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
            NativeList<PlaceableAssetCollider> placeableAssetColliders,
            NativeArray<Placeable> transforms, 
            NativeArray<PlaceableLayout> layouts,
            NativeList<RigidBody> results
            )
		{
            return new BatchStaticColliders
            {
                _placeables = tiles,
                _placeableColliders = tileColliders,

                _placeableInfoMap = placeableInfoMap,

                _placeableAssetColliders = placeableAssetColliders,

                _transforms = transforms,
                _layouts = layouts,
                _results = results
            };
        }

        #endregion // Factory Method

        
        public void Execute()
        {
            // the pack might be missing or not registered at all

            NativeArray<Unity.Physics.PhysicsBlobReference<Unity.Physics.Collider>> colliders = default;
            NativeArray<PlaceableAssetCollider> assetCollidersA = default;

            NGuid cachedId = default;
            // Cursor into _transforms; it must advance by every layout's AssetCount, whether
            // processed or skipped, because placeables are stored as consecutive runs in layout
            // order.
            var removableCount = 0;

            var l = _layouts.Length;

            for (var i = 0; i < l; i++)
            {
                // each layout covers a range of AssetCount entries in the transforms,
                // for each of those we generate rigid bodies for all colliders of the asset
                
                ref var one = ref _layouts.ElementReadOnlyRef(i);
                // Disabled layouts are skipped, yet the cursor still moves past their placeables.
                if (one.IsDisabled)
                {
                    // Skipping without advancing would make every later layout read another
                    // layout's placeables.
                    removableCount += one.AssetCount;
                    continue;
                }
                    
                var id = one.AssetId;
                // Called before the cache check because loadState, localOffset and blob are needed
                // for every layout, even when the collider views are reused.
                var ok = BatchJobHelpers.TryFetchPlaceableDataAndCalcLocalOffsetIfIsProp(
                    ref one, ref _placeables, id, out var loadState, out var localOffset, out var blob);

                // A failed lookup leaves both views default with Length 0, so a following layout
                // with the same id emits no bodies while its placeables are still walked.
                if (id != cachedId)
                {
                    // update cached
                    cachedId = id;

                    if (!_placeableInfoMap.TryGetValue(id, out var pd) || !pd.IsRegistered || !ok)
                    {
                        // pack still missing or placeable data unavailable,
                        // skip this group of data but keep the transform cursor in step
                        colliders = default;
                        assetCollidersA = default;
                        removableCount += one.AssetCount;
                        continue;
                    }
                    
                    // Views into the shared collider lists, selected by the blob's indices; the
                    // static view also depends on the load state.
                    colliders = blob.Value.ColliderIndex.GetView(_placeableColliders);
                    assetCollidersA = blob.Value.AssetCollidersIndex.GetViewOfStatics(_placeableAssetColliders, loadState);
                }

                var take = one.AssetCount;
                
                // also used in the loop
                var colliderCount = colliders.Length;
                
                for (var entryIndex = 0; entryIndex < take; entryIndex++)
                {
                    // Individually disabled placeables are skipped but still counted by the
                    // increment at the end of this loop.
                    ref var entry = ref _transforms.ElementReadOnlyRef(removableCount);
                    
                    if (!entry.DisabledBy.IsSet)
                    {
                        // only process items that are not disabled
                        BatchJobHelpers.AssetDataToRigidTransform(ref entry, loadState, localOffset, 
                            out var transform, out _);
                        // Every body of this placeable shares this ExtId, so a hit on any of its
                        // colliders resolves to the same placeable.
                        var entity = BouncePhysics.EntityPacking.EntityFromStructRef(ref entry);
                        {
                            // spread the same entity id to all shapes and colliders
                            for (var colIdx = 0; colIdx < colliderCount; colIdx++)
                            {
                                var col = colliders[colIdx];
                                // An asset with 2 colliders and 1 static asset collider yields 3
                                // bodies per enabled placeable, so a layout of 4 with one disabled
                                // gives 9.
                                _results.Add(new RigidBody
                                {
                                    Collider = col,
                                    WorldFromBody = transform,
                                    ExtId = entity,
                                    CustomTags = 255
                                });
                            }

                            // now shapes
                            {
                                var assetColLen = assetCollidersA.Length;
                                for (var al = 0; al < assetColLen; al++)
                                {
                                    var asPair = assetCollidersA[al];
                                    _results.Add(new RigidBody
                                    {
                                        Collider = asPair.DefaultCollider,
                                        WorldFromBody = transform,
                                        ExtId = entity,
                                        CustomTags = 255
                                    });
                                }
                            }
                        }
                    }

                    // Runs for enabled and disabled placeables alike, keeping the cursor on this
                    // layout's run.
                    removableCount++;
                }
            }
        }
	}
}
