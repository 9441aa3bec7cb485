/*
 * Holds deleted placeables as two optional halves, each a transform list paired with a layout
 * list; either half may be unallocated. Every operation runs the same ClientZoneJobs job once for
 * each allocated half, with the acting half first. Secondary index 0 selects the acting half and 1
 * selects the other half. The survey, collider and selection methods chain the second job after
 * the first. The drop-in, highlight and enable/disable methods schedule the two jobs independently
 * and combine their handles. Serialization writes a presence flag before each of the four lists in
 * a fixed order, and deserialization reads them back in that same order.
 */
using System;
using static BrSerialize;
using Bounce.BlobAssets;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Unity.Burst;
using Unity.Entities;
using Unity.Physics;
using UnityEngine;

namespace DataModel
{
    /// <summary>
    /// Typically has two copies. One where the refCount in the hashmap is incremented because it belongs to the user initiating the board to be loaded,
    /// named ActingClients, and one where the refCount hasn't been incremented because it belong to the client instigating the load, typically the host,
    /// named OtherClients.
    /// </summary>
    public class DeletedSubsetOfAssets : IAssetSet, ITransitoryAssets, IDisposable
    {
        /// <summary>
        /// Acting half: transforms whose active range is indexed by the layouts in
        /// ActingClientsAssetToLayoutMapping.
        /// </summary>
        public NativeGreedyList<Placeable> ActingClientsTransforms;
        public NativeList<PlaceableLayout> ActingClientsAssetToLayoutMapping;
        /// <summary>
        /// Other half: transforms paired with OtherClientsLayouts.
        /// </summary>
        public NativeGreedyList<Placeable> OtherClientsTransforms;
        public NativeList<PlaceableLayout> OtherClientsLayouts;


        /// <summary>
        /// Counts only active transforms, so layout lists don't affect the result. Example: acting
        /// unallocated and other with 3 active gives 0 + 3 = 3, which is not empty.
        /// </summary>
        public bool IsEmpty =>
            (OtherClientsTransforms.IsCreated ? OtherClientsTransforms.ActiveLength : 0) +
            (ActingClientsTransforms.IsCreated ? ActingClientsTransforms.ActiveLength : 0) == 0;

        /// <summary>
        /// Each list is checked because any of the four may never have been allocated, for example
        /// when deserialization found its flag false.
        /// </summary>
        public void Dispose()
        {
            if (ActingClientsTransforms.IsCreated)
                ActingClientsTransforms.Dispose();
            if (ActingClientsAssetToLayoutMapping.IsCreated)
                ActingClientsAssetToLayoutMapping.Dispose();
            if (OtherClientsTransforms.IsCreated)
                OtherClientsTransforms.Dispose();
            if (OtherClientsLayouts.IsCreated)
                OtherClientsLayouts.Dispose();
        }
        
        /// <summary>
        /// Wire format: four (bool, optional collection) pairs in this order: acting transforms,
        /// acting layouts, other transforms, other layouts. DeserializeAndAdvance depends on this
        /// order.
        /// </summary>
        public void SerializeAndAppend(Writer writer)
        {
            writer.Write(ActingClientsTransforms.IsCreated);
            if (ActingClientsTransforms.IsCreated)
                writer.WriteCollection(ActingClientsTransforms);
            writer.Write(ActingClientsAssetToLayoutMapping.IsCreated);
            if (ActingClientsAssetToLayoutMapping.IsCreated)
                writer.WriteCollection(ActingClientsAssetToLayoutMapping);
            writer.Write(OtherClientsTransforms.IsCreated);
            if (OtherClientsTransforms.IsCreated)
                writer.WriteCollection(OtherClientsTransforms);
            writer.Write(OtherClientsLayouts.IsCreated);
            if (OtherClientsLayouts.IsCreated)
                writer.WriteCollection(OtherClientsLayouts);
        }

        /// <summary>
        /// Mirrors SerializeAndAppend's order. A false flag leaves that list default (IsCreated
        /// false), which the rest of the class treats as an absent half.
        /// </summary>
        public static void DeserializeAndAdvance(Reader reader, out DeletedSubsetOfAssets res)
        {
            res = new DeletedSubsetOfAssets();
            reader.Read(out bool actingExists);
            if (actingExists)
                reader.ReadCollection(out res.ActingClientsTransforms);
            // The flag variable is reused, but each list has its own flag on the wire.
            reader.Read(out actingExists);
            if (actingExists)
                reader.ReadCollection(out res.ActingClientsAssetToLayoutMapping);
            reader.Read(out bool otherExists);
            if (otherExists)
                reader.ReadCollection(out res.OtherClientsTransforms);
            reader.Read(out otherExists);
            if (otherExists)
                reader.ReadCollection(out res.OtherClientsLayouts);
        }

        /// <summary>
        /// The final argument of each job (0 for acting, 1 for other) matches the SecondaryIndex
        /// values that WriteAssetBatchDataUnsafely and WriteStaticLightsToBatch switch on to pick a
        /// half.
        /// </summary>
        public JobHandle SurveyAssets(
            uint dataSetIndex,
            NativeList<AssetSurveyEntry> results,
            NativeList<DynamicPlaceableRoot> dynamicPlaceables,
            NativeList<NGuid> dynamicPlaceableIds,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
            NativeList<NGuid> missingPlaceables,
            JobHandle dependsOn)
        {
            // Only the transform list is checked; its layout list is passed on as is.
            if (ActingClientsTransforms.IsCreated)
            {
                dependsOn = ClientZoneJobs.SurveyAssets.Create(
                        dataSetIndex,
                        ActingClientsTransforms.ActiveAsArray(),
                        ActingClientsAssetToLayoutMapping,
                        results,
                        dynamicPlaceables,
                        dynamicPlaceableIds,
                        placeableInfoMap,
                        missingPlaceables,
                        0)
                    .Schedule(dependsOn);
            }
            // Scheduled after the acting job because both jobs receive the same output lists and
            // lookup map.
            if (OtherClientsTransforms.IsCreated)
            {
                dependsOn = ClientZoneJobs.SurveyAssets.Create(
                        dataSetIndex,
                        OtherClientsTransforms.ActiveAsArray(),
                        OtherClientsLayouts,
                        results,
                        dynamicPlaceables,
                        dynamicPlaceableIds,
                        placeableInfoMap,
                        missingPlaceables,
                        1)
                    .Schedule(dependsOn);
            }
            // Returns dependsOn unchanged when neither half is allocated.
            return dependsOn;
        }

        /// <summary>
        /// Both halves append into the same results list, so the other half's job is chained after
        /// the acting half's job.
        /// </summary>
        public JobHandle WriteStaticColliders(
            NativeHashMap<NGuid, BlobView<PlaceableData>> tiles,
            NativeList<Unity.Physics.PhysicsBlobReference<Unity.Physics.Collider>> tileColliders,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
            NativeList<PlaceableAssetCollider> placeableAssetColliders,
            NativeList<RigidBody> results,
            JobHandle dependsOn)
        {
            if (ActingClientsTransforms.IsCreated)
            {
                dependsOn = ClientZoneJobs.BatchStaticColliders.Create(
                        tiles,
                        tileColliders,
                        placeableInfoMap,
                        placeableAssetColliders,
                        ActingClientsTransforms.ActiveAsArray(),
                        ActingClientsAssetToLayoutMapping,
                        results)
                    .Schedule(dependsOn);
            }
            if (OtherClientsTransforms.IsCreated)
            {
                dependsOn = ClientZoneJobs.BatchStaticColliders.Create(
                        tiles,
                        tileColliders,
                        placeableInfoMap,
                        placeableAssetColliders,
                        OtherClientsTransforms.ActiveAsArray(),
                        OtherClientsLayouts,
                        results)
                    .Schedule(dependsOn);
            }
            return dependsOn;
        }

        /// <summary>
        /// Schedules one job for the half chosen by SecondaryIndex. Unlike the survey, there is no
        /// IsCreated check, so the caller must pass an index for a half that exists.
        /// </summary>
        public JobHandle WriteAssetBatchDataUnsafely(
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeables,
            DataSetIndex dataSetIndex, 
            NGuid placeableId,
            LayoutSubsection layoutsContainingPlaceable,
            int meshRendererIndex,
            int subAssetCount,
            NativeList<PlaceableLocalAssetData> placeableAssetInfo,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
            NativeArray<ShaderState> shaderState,
            int outputStartOffset,
            NativeList<TsBatchInfo> tsBatches,
            int tsBatchInfoIndex,
            NativeArray<IntPtr> matricesPtrArr,
            NativeArray<PlaceableGpuIdentifier> identifiers,
            NativeArray<Bounds> bounds,
            NativeArray<ushort> volumeMasks,
            JobHandle dependsOn)
        {
            // 0 selects the acting half and 1 the other half; any other value falls through to the
            // exception.
            switch (dataSetIndex.SecondaryIndex)
            {
                case 0:
                    return ClientZoneJobs.WriteAssetsToBatch.ForZoneJob.Create(
                            placeables,
                            placeableId,
                            layoutsContainingPlaceable,
                            meshRendererIndex,
                            subAssetCount,
                            ActingClientsTransforms.ActiveAsArray(),
                            ActingClientsAssetToLayoutMapping,
                            placeableAssetInfo,
                            placeableInfoMap,
                            shaderState,
                            outputStartOffset,
                            tsBatches,
                            tsBatchInfoIndex,
                            matricesPtrArr,
                            identifiers,
                            bounds,
                            volumeMasks)
                        .Schedule(dependsOn);
                case 1:
                    return ClientZoneJobs.WriteAssetsToBatch.ForZoneJob.Create(
                            placeables,
                            placeableId,
                            layoutsContainingPlaceable,
                            meshRendererIndex,
                            subAssetCount,
                            OtherClientsTransforms.ActiveAsArray(),
                            OtherClientsLayouts,
                            placeableAssetInfo,
                            placeableInfoMap,
                            shaderState,
                            outputStartOffset,
                            tsBatches,
                            tsBatchInfoIndex,
                            matricesPtrArr,
                            identifiers,
                            bounds,
                            volumeMasks)
                        .Schedule(dependsOn);
            }
            // Example: SecondaryIndex 2 matches neither case and throws.
            throw new Exception($"Invalid subIndex {dataSetIndex.SecondaryIndex}");
        }

        /// <summary>
        /// Same half selection as WriteAssetBatchDataUnsafely, applied to light output.
        /// </summary>
        public JobHandle WriteStaticLightsToBatch(
            DataSetIndex dataSetIndex,
            NativeList<PlaceableLocalAssetData> placeableAssetInfo,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
            NativeHashMap<NGuid, int> placeablesWithLights,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeableDb,
            int gpuLightOffset,
            NativeList<PlaceableLightManager.LightSet.LightLayout> localLightLayouts,
            PlaceableLightManager.LightSet lightSet, 
            NativeArray<ShaderState> shaderState,
            JobHandle dependsOn)
        {
            // Index 0 is the acting half and 1 the other half. There is no IsCreated check here
            // either.
            switch (dataSetIndex.SecondaryIndex)
            {
                case 0:
                    return ClientZoneJobs.WriteStaticLightsToBatch.Create(
                            ActingClientsTransforms.ActiveAsArray(),
                            ActingClientsAssetToLayoutMapping,
                            placeableAssetInfo,
                            placeableInfoMap,
                            placeablesWithLights,
                            placeableDb,
                            gpuLightOffset,
                            localLightLayouts,
                            lightSet,
                            shaderState)
                        .Schedule(dependsOn);
                case 1:
                    return ClientZoneJobs.WriteStaticLightsToBatch.Create(
                            OtherClientsTransforms.ActiveAsArray(),
                            OtherClientsLayouts,
                            placeableAssetInfo,
                            placeableInfoMap,
                            placeablesWithLights,
                            placeableDb,
                            gpuLightOffset,
                            localLightLayouts,
                            lightSet,
                            shaderState)
                        .Schedule(dependsOn);
            }
            // Reached only for indexes other than 0 and 1.
            throw new Exception($"Invalid subIndex {dataSetIndex.SecondaryIndex}");
        }

        /// <summary>
        /// Each job is scheduled after dependsOn, since earlier work may still use the same lists.
        /// The create predicate's flag differs between the sides.
        /// </summary>
        public JobHandle DisableIntersectingSelection(Selection selection, uint disabledId, JobHandle dependsOn)
        {
            // The deletion predicate is shared by both halves; only the layout predicate is built
            // per half.
            var deletionPredicate = new ClientZoneJobs.DeleteIntersectingDeletePredicate(selection);
            
            if (ActingClientsTransforms.IsCreated)
            {
                // The false flag marks the acting half; the other half passes true.
                var createPredicate = new ClientZoneJobs.DeleteIntersectingLayoutPredicate(selection.PointInTime, false);
                // The job waits on dependsOn, so it cannot overlap work that still uses these lists.
                dependsOn = JobHandle.CombineDependencies(
                    ClientZoneJobs
                        .DisableMatchingAssetsJob<ClientZoneJobs.DeleteIntersectingLayoutPredicate, ClientZoneJobs.DeleteIntersectingDeletePredicate>.Create(
                            ActingClientsTransforms,
                            ActingClientsAssetToLayoutMapping,
                            disabledId,
                            createPredicate,
                            deletionPredicate)
                        .Schedule(dependsOn), dependsOn);
            }

            // Runs after the acting job, because dependsOn now includes that job's handle.
            if (OtherClientsTransforms.IsCreated)
            {
                var createPredicate = new ClientZoneJobs.DeleteIntersectingLayoutPredicate(selection.PointInTime, true);
                // Combining with dependsOn adds nothing the job's own handle lacks, since the job
                // already waits on dependsOn.
                dependsOn = JobHandle.CombineDependencies(
                    ClientZoneJobs
                        .DisableMatchingAssetsJob<ClientZoneJobs.DeleteIntersectingLayoutPredicate, ClientZoneJobs.DeleteIntersectingDeletePredicate>.Create(
                            OtherClientsTransforms,
                            OtherClientsLayouts,
                            disabledId,
                            createPredicate,
                            deletionPredicate)
                        .Schedule(dependsOn), dependsOn);
            }
            // When neither half is allocated, the incoming handle is returned unchanged.
            return dependsOn;
        }

        /// <summary>
        /// Re-runs the drop-in effect on every layout of each half (the range 0 to Length). The
        /// jobs take no dependency, so they start as soon as the scheduler allows.
        /// </summary>
        public JobHandle DropIn(float time, NativeArray<ShaderState> shaderState)
        {
            var handle = new JobHandle();
            // Halves with no layouts are skipped. If both are skipped, the default handle is
            // returned and counts as already complete.
            if (ActingClientsTransforms.IsCreated && ActingClientsAssetToLayoutMapping.Length > 0)
            {
                handle = ClientZoneJobs.ReDropInAssets
                    .Create(
                        ActingClientsTransforms,
                        ActingClientsAssetToLayoutMapping,
                        0,
                        ActingClientsAssetToLayoutMapping.Length,
                        time,
                        shaderState)
                    .Schedule();
            }
		    
            // No dependency on the acting job; the returned handle waits for both.
            if (OtherClientsTransforms.IsCreated && OtherClientsLayouts.Length > 0)
            {
                handle = JobHandle.CombineDependencies(ClientZoneJobs.ReDropInAssets
                    .Create(
                        OtherClientsTransforms,
                        OtherClientsLayouts,
                        0,
                        OtherClientsLayouts.Length,
                        time,
                        shaderState)
                    .Schedule(), handle);
            }
		    
            return handle;
        }

        /// <summary>
        /// Like DropIn, but limited to the given ids, and both jobs wait on dependsOn.
        /// </summary>
        public JobHandle ReDropInAssetsByIds(NativeList<NGuid> ids, float time, NativeArray<ShaderState> shaderState, JobHandle dependsOn)
        {
            var returnHandle = new JobHandle();
            // If neither half qualifies, the result is a default handle, not dependsOn.
            if (ActingClientsTransforms.IsCreated && ActingClientsAssetToLayoutMapping.Length > 0)
            {
                returnHandle = ClientZoneJobs.ReDropInAssetsByIdJob
                    .Create(
                        ActingClientsTransforms,
                        ActingClientsAssetToLayoutMapping,
                        ids,
                        time,
                        shaderState)
                    .Schedule(dependsOn);
            }
		    
            // The two jobs are independent of each other; the combined handle covers both.
            if (OtherClientsTransforms.IsCreated && OtherClientsLayouts.Length > 0)
            {
                returnHandle = JobHandle.CombineDependencies(ClientZoneJobs.ReDropInAssetsByIdJob
                    .Create(
                        OtherClientsTransforms,
                        OtherClientsLayouts,
                        ids,
                        time,
                        shaderState)
                    .Schedule(dependsOn), returnHandle);
            }
		    
            return returnHandle;
        }

        /// <summary>
        /// The jobs get only transforms, yet the layout count still decides whether a half runs.
        /// </summary>
        public JobHandle UpdateHighlight(Bounds searchBound, Bounds newBounds, float time, NativeArray<ShaderState> localShaderState)
        {
            var returnHandle = new JobHandle();
            if (ActingClientsTransforms.IsCreated && ActingClientsAssetToLayoutMapping.Length > 0)
            {
                // Scheduled with no dependency on earlier work.
                returnHandle = ClientZoneJobs.UpdateHighlightJob.Create(ActingClientsTransforms, searchBound, newBounds, time, localShaderState)
                    .Schedule();
            }
		    
            if (OtherClientsTransforms.IsCreated && OtherClientsLayouts.Length > 0)
            {
                returnHandle = JobHandle.CombineDependencies(ClientZoneJobs.UpdateHighlightJob.Create(OtherClientsTransforms, searchBound, newBounds, time, localShaderState)

                    .Schedule(), returnHandle);
            }
		    
            return returnHandle;
        }

        /// <summary>
        /// Runs the disable job on each non-empty half with no dependency. Both halves pass false
        /// as the second argument.
        /// </summary>
        public JobHandle DisableById(HistoryIds pointInTime, uint disabledId)
        {
            var returnHandle = new JobHandle();
            if (ActingClientsTransforms.IsCreated && ActingClientsAssetToLayoutMapping.Length > 0)
            {
                returnHandle = ClientZoneJobs.DisableInTimeByIdJob
                    .Create(pointInTime, false, ActingClientsTransforms, ActingClientsAssetToLayoutMapping, disabledId)
                    .Schedule();
            }
		    
            if (OtherClientsTransforms.IsCreated && OtherClientsLayouts.Length > 0)
            {
                // Runs independently of the acting job; the combined handle covers both.
                returnHandle = JobHandle.CombineDependencies(ClientZoneJobs.DisableInTimeByIdJob
                    .Create(pointInTime, false, OtherClientsTransforms, OtherClientsLayouts, disabledId)
                    .Schedule(), returnHandle);
            }
		    
            return returnHandle;
        }

        /// <summary>
        /// Counterpart of DisableById with the same gating and scheduling; the id is passed to the
        /// enable job.
        /// </summary>
        public JobHandle EnableInTimeById(HistoryIds pointInTime, uint disabledId)
        {

            var returnHandle = new JobHandle();
            if (ActingClientsTransforms.IsCreated && ActingClientsAssetToLayoutMapping.Length > 0)
            {
                // The second argument is false for both halves, as in DisableById.
                returnHandle = ClientZoneJobs.EnableInTimeByIdJob
                    .Create(pointInTime, false, ActingClientsTransforms, ActingClientsAssetToLayoutMapping, disabledId)
                    .Schedule();
            }
		    
            if (OtherClientsTransforms.IsCreated && OtherClientsLayouts.Length > 0)
            {
                returnHandle = JobHandle.CombineDependencies(ClientZoneJobs.EnableInTimeByIdJob
                    .Create(pointInTime, false, OtherClientsTransforms, OtherClientsLayouts, disabledId)
                    .Schedule(), returnHandle);
            }
		    
            return returnHandle;
        }

        /// <summary>
        /// Looks for the pointed-to asset among each half's active transforms, acting half first.
        /// The index found there is then mapped to the layout that contains that asset.
        /// </summary>
        public unsafe bool TryGetAssetLayoutFromPointer(void* ptr, out PlaceableLayout* layoutPtr)
        {
            if (ActingClientsTransforms.IsCreated)
            {
                var idx = Zone.IndexOfAsset(ptr, ActingClientsTransforms.ActiveAsArray());
                // -1 means the pointer is not in this half, so the search moves on.
                if (idx != -1)
                {
                    layoutPtr = Zone.FindLocalLayoutIdForLayoutContainingAssetIndex(ActingClientsAssetToLayoutMapping, idx);
                    return true;
                }
            }
            if (OtherClientsTransforms.IsCreated)
            {
                var idx = Zone.IndexOfAsset(ptr, OtherClientsTransforms.ActiveAsArray());
                if (idx != -1)
                {
                    layoutPtr = Zone.FindLocalLayoutIdForLayoutContainingAssetIndex(OtherClientsLayouts, idx);
                    return true;
                }
            }

            // The out pointer is null whenever the method returns false.
            layoutPtr = null;
            return false;
        }

        public bool TryGetLayout(uint layoutId, out PlaceableLayout layout)
        {
            // Like the pointer lookup, unallocated lists are skipped.
            // The first layout with a matching local id wins, and the acting side is checked
            // first.
            if (ActingClientsAssetToLayoutMapping.IsCreated)
            {
                // A linear scan over every layout, including those of deleted assets.
                foreach (var k in ActingClientsAssetToLayoutMapping)
                {
                    if (k.CzaLocalUniqueId != layoutId)
                        continue;

                    layout = k;
                    return true;
                }
            }
            
            if (OtherClientsLayouts.IsCreated)
            {
                foreach (var k in OtherClientsLayouts)
                {
                    if (k.CzaLocalUniqueId != layoutId)
                        continue;

                    layout = k;
                    return true;
                }
            }

            // On a miss, the caller receives a default layout.
            layout = default;
            return false;
        }
    }
}
