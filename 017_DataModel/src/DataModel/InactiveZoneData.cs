/*
 * Keeps one zone's placed assets in two persistent native lists, Placeables and Layouts. Each
 * operation on them becomes a scheduled job: sector collection and unpacking, sync serialization,
 * shader state assignment, deleting, disabling and enabling by history id or selection, copying,
 * highlight and hide-volume updates, surveying, collider building and render batch writing. The
 * jobs share the same two lists, so each returned JobHandle must be chained or completed before
 * the lists are touched again. Rendering and physics jobs see only the active part of Placeables,
 * while shader state jobs and the history lookup see the full list.
 */
using Bounce.BlobAssets;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Spaghet.Runtime;
using Spaghet.VM;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using PlaceableLightLayout = PlaceableLightManager.LightSet.LightLayout;

namespace DataModel
{
    public class InactiveZoneData : IAssetSet, System.IDisposable
    {
        /// <summary>
        /// Greedy list with an active part and a full extent. ActiveAsArray feeds the survey,
        /// collider and batch jobs. FullAsArray feeds the shader state jobs and the history lookup.
        /// ActiveLength gives the asset count.
        /// </summary>
        public NativeGreedyList<Placeable> Placeables;
        /// <summary>
        /// One entry per layout. MigrateAssets(ref layout, ...) appends each layout together with
        /// layout.AssetCount placeables.
        /// </summary>
        public NativeList<PlaceableLayout> Layouts;

        /// <summary>
        /// With initData false both lists stay default, so DeserializeForSync can supply them
        /// through out parameters. Otherwise each list starts with capacity 100 on the persistent
        /// allocator and is owned by this instance until Dispose.
        /// </summary>
        public InactiveZoneData(bool initData = true)
        {
            if (initData)
            {
                Placeables = new NativeGreedyList<Placeable>(100, Allocator.Persistent);
                Layouts = new NativeList<PlaceableLayout>(100, Allocator.Persistent);
            }
        }

        public void Dispose()
        {
            // Frees both persistent lists. Any job still scheduled against them has to finish
            // first, and the instance is unusable afterwards.
            Placeables.Dispose();
            Layouts.Dispose();
        }

        public JobHandle CollateLayoutsForSector(
            NativeList<SerializedPlaceableLayout> dstLayouts,
            NativeHashMap<NGuid, int> collatedLayoutLookup,
            JobHandle dependsOn)
        {
            // Reads Layouts along with the asset database's placeable blobs and fills dstLayouts
            // and collatedLayoutLookup. CollectPlaceablesForSector takes the same two containers,
            // so when both run, the handle of one should be the dependsOn of the other.
            var extractJob = Zone.CollateLayoutsForSectorJob.Create(
                Layouts, dstLayouts, collatedLayoutLookup,
                AssetDb.Placeables);
            return extractJob.Schedule(dependsOn);
        }

        public JobHandle CollectPlaceablesForSector(
            float3 zoneOrigin,
            NativeList<SerializedPlaceable> dstPlaceables,
            NativeList<int> dstPlaceableIndices,
            NativeList<SerializedPlaceableLayout> dstLayouts,
            NativeHashMap<NGuid, int> collatedLayoutLookup,
            NativeList<PrivateState> srcScriptState,
            NativeList<PrivateState.Serialized> dstScriptState,
            JobHandle dependsOn)
        {
            // Receives zoneOrigin, both lists and the collated layout containers. It also turns
            // srcScriptState into the serialized dstScriptState list.
            var extractJob = Zone.CollectPlaceablesForSectorJob.Create(
                zoneOrigin, Placeables,
                dstPlaceableIndices, Layouts,
                dstPlaceables, dstLayouts,
                collatedLayoutLookup,
                srcScriptState, dstScriptState);

            return extractJob.Schedule(dependsOn);
        }

        public void SerializeForSync(BrSerialize.Writer writer)
        {
            // Placeables is written before Layouts. DeserializeForSync reads them back in the same
            // order, so the two methods must change together.
            writer.WriteCollection(Placeables);
            writer.WriteCollection(Layouts);
        }

        public static void DeserializeForSync(
            BrSerialize.Reader reader,
            out InactiveZoneData iad)
        {
            // Built without lists, so ReadCollection's out parameters supply them rather than
            // replacing lists already allocated.
            iad = new InactiveZoneData(false);
            reader.ReadCollection(out iad.Placeables);
            reader.ReadCollection(out iad.Layouts);
        }

        public static JobHandle CreateFromPersisted(
            NativeList<SerializedPlaceable> srcPlaceables,
            NativeList<SerializedPlaceableLayout> srcLayouts,
            short3 zoneCoord,
            float3 zoneOrigin,
            NativeList<PrivateState> scriptStateStore,
            NativeSharedIntArray scriptIdHeads,
            NativeHashMap<UniqueScriptId, int> stateLookup,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
            JobHandle dependsOn,
            out InactiveZoneData inactive)
        {
            // The new instance is returned at once, but its lists are filled only when the
            // returned handle completes. It owns allocated lists from this point, so the caller
            // must dispose it.
            inactive = new InactiveZoneData(true);
            var placeables = AssetDb.Placeables;
            // Scratch list of bounds handed to the unpack job. It is temporary and freed once that
            // job is done.
            var outSurveyResults = new NativeList<UnityEngine.Bounds>(0, Allocator.TempJob);

            var unpackJob = DataModel.ClientZoneJobs.UnpackSerializedPlaceablesJob.Create(
                srcPlaceables, srcLayouts,
                inactive.Placeables, inactive.Layouts,
                outSurveyResults,
                placeables,
                zoneCoord, zoneOrigin,
                scriptStateStore, scriptIdHeads, stateLookup,
                placeableInfoMap);

            var dh = unpackJob.Schedule(dependsOn);

            // Disposal is scheduled after the unpack job, so the returned handle covers both, and
            // completing it releases the scratch list.
            dh = outSurveyResults.Dispose(dh);

            return dh;
        }

        #region LIGHTS *** Shader assignment
        /// <summary>
        /// ONLY FOR LOCAL Zones!
        /// </summary>
        public JobHandle AssignShaderStateIds(
            IBoardPresentation boardPresentation,
            float time,
            JobHandle dependsOn)
        {
            // Passes the full placeable array, not only the active part, so entries beyond
            // ActiveLength are included.
            return boardPresentation.ShaderStateManager.AssignShaderStateIdsAsJob(
                Placeables.FullAsArray(),
                Layouts,
                time,
                dependsOn);
        }

        /// <summary>
        /// ONLY FOR LOCAL Zones!
        /// </summary>
        public JobHandle ReturnShaderStateIds(
            IBoardPresentation boardPresentation)
        {
            // Scheduled with a default dependency, so no earlier job writing Placeables is waited
            // on; callers must complete such jobs first.
            return boardPresentation.ShaderStateManager.ReturnShaderStateIdsAsJob(
                Placeables.FullAsArray(),
                default);
        }

        public bool LocalFindHistoryIdsForAsset(
            uint layoutId,
            int primaryShaderStateId,
            out HistoryIds historyIds)
        {
            // Delegates to the shared ClientZoneData search over this zone's layouts and full
            // placeable array. The bool result reports whether a match was found.
            return ClientZoneData.LocalFindHistoryIdsForAsset(
                Layouts,
                Placeables.FullAsArray(),
                layoutId,
                primaryShaderStateId,
                out historyIds);
        }

        #endregion LIGHTS *** Shader assignment

        #region LOAD

        public void MigrateAssets(
            NativeArray<PlaceableLayout> layouts,
            NativeArray<Placeable> data)
        {
            // Appends both arrays as given; the caller keeps the placeable order consistent with
            // the layouts' asset counts.
            Placeables.AddRange(data);
            Layouts.AddRange(layouts);
        }

        public void MigrateAssets(
            ref PlaceableLayout layout,
            NativeArray<Placeable> data,
            int start)
        {
            // Copies layout.AssetCount placeables from index start, then one layout. For start 10
            // and AssetCount 3 that is data[10] to data[12].
            Placeables.AddRange(data, start, layout.AssetCount);
            Layouts.Add(layout);
        }

        #endregion LOAD

        #region DELETE

        public JobHandle DeleteInTime(
            HistoryIds ids,
            NativeGreedyList<Placeable> deleted,
            NativeList<PlaceableLayout> deletedLayouts,
            NativeIdGeneratorInt64 layoutIdGenerator,
            JobHandle dependsOn)
        {
            // Without a created deleted list nothing is scheduled and dependsOn comes back
            // unchanged, so no asset is removed.
            if (deleted.IsCreated)
            {
                // Selects by history ids and uses deleted and deletedLayouts as outputs. The job
                // chains on the incoming dependsOn.
                dependsOn = DataModel.ClientZoneJobs.DeleteOthersInTimeJob.Create(
                    ids,
                    true,
                    Placeables,
                    Layouts,
                    deleted,
                    deletedLayouts,
                    layoutIdGenerator).Schedule(dependsOn);
            }

            return dependsOn;
        }

        public JobHandle DeleteIntersectingSelection(
            Selection selection,
            NativeGreedyList<Placeable> deleted,
            NativeList<PlaceableLayout> deletedLayouts,
            NativeIdGeneratorInt64 layoutIdGenerator,
            JobHandle dependsOn)
        {
            if (deleted.IsCreated)
            {
                // The layout predicate is built from the selection's point in time with global
                // history ids; the delete predicate is built from the whole selection. Both are
                // generic type arguments, so the job is specialized for this pair.
                var layoutPred = new ClientZoneJobs.DeleteIntersectingLayoutPredicate(
                    selection.PointInTime, useGlobalHistoryId: true);

                var deletePred = new ClientZoneJobs.DeleteIntersectingDeletePredicate(selection);


                dependsOn = ClientZoneJobs.DeleteOthersMatchingAssetsJob<ClientZoneJobs.DeleteIntersectingLayoutPredicate, ClientZoneJobs.DeleteIntersectingDeletePredicate>.Create(
                    Placeables,
                    Layouts,
                    deleted,
                    deletedLayouts,
                    layoutIdGenerator,
                    layoutPred,
                    deletePred).Schedule(dependsOn);
            }

            return dependsOn;
        }

        public JobHandle DisableIntersectingSelection(Selection selection, uint disabledId)
        {
            // Uses the same predicate pair as DeleteIntersectingSelection, but hands disabledId to
            // the job instead of output lists. It waits on no earlier job.
            var layoutPred = new ClientZoneJobs.DeleteIntersectingLayoutPredicate(
                selection.PointInTime, useGlobalHistoryId: true);

            var deletePred = new ClientZoneJobs.DeleteIntersectingDeletePredicate(selection);

            return ClientZoneJobs.DisableMatchingAssetsJob<ClientZoneJobs.DeleteIntersectingLayoutPredicate, ClientZoneJobs.DeleteIntersectingDeletePredicate>.Create(
                Placeables,
                Layouts,
                disabledId,
                layoutPred,
                deletePred).Schedule(default(JobHandle));
        }


        public JobHandle DisableSingleAsset(
            Selection assetAttrs,
            uint disabledId)
        {
            // Same predicate pair as DeleteSingleAsset, built with useGlobalIds set.
            var layoutPred = new ClientZoneJobs.DeleteSingleLayoutPredicate(
                assetAttrs, useGlobalIds: true);

            var deletePred = new ClientZoneJobs.DeleteSingleDeletePredicate(assetAttrs);

            return ClientZoneJobs.DisableMatchingAssetsJob<ClientZoneJobs.DeleteSingleLayoutPredicate, ClientZoneJobs.DeleteSingleDeletePredicate>.Create(
                Placeables,
                Layouts,
                disabledId,
                layoutPred,
                deletePred).Schedule(default(JobHandle));
        }

        public JobHandle DisableInTime(HistoryIds ids, uint disabledId)
        {
            // Selects by history ids rather than a selection and schedules with no dependency,
            // like the other disable and enable methods here.
            return ClientZoneJobs.DisableInTimeJob.Create(
                ids,
                true,
                Placeables,
                Layouts,
                disabledId).Schedule(default(JobHandle));
        }

        public JobHandle DisableInTimeById(HistoryIds ids, uint disabledId)
        {
            return ClientZoneJobs.DisableInTimeByIdJob.Create(
                ids,
                true,
                Placeables,
                Layouts,
                disabledId).Schedule(default(JobHandle));
        }

        public JobHandle EnableInTimeById(HistoryIds ids, uint disabledId)
        {
            // Scheduled without dependencies, so a pending disable job on the same lists has to be
            // completed before calling this.
            return ClientZoneJobs.EnableInTimeByIdJob.Create(
                ids,
                true,
                Placeables,
                Layouts,
                disabledId).Schedule(default(JobHandle));
        }

        public JobHandle DeleteSingleAsset(
            Selection assetAttrs,
            NativeIdGeneratorInt64 layoutIdGenerator,
            NativeGreedyList<Placeable> deletedAssetData,
            NativeList<PlaceableLayout> deletedLayouts,
            JobHandle dependsOn)
        {
            // Unlike DeleteInTime and DeleteIntersectingSelection, this schedules whether or not
            // the output lists are created, and chains on dependsOn.
            var layoutPred = new ClientZoneJobs.DeleteSingleLayoutPredicate(
                assetAttrs, useGlobalIds: true);

            var deletePred = new ClientZoneJobs.DeleteSingleDeletePredicate(assetAttrs);

            return ClientZoneJobs.DeleteOthersMatchingAssetsJob<ClientZoneJobs.DeleteSingleLayoutPredicate, ClientZoneJobs.DeleteSingleDeletePredicate>.Create(
                Placeables,
                Layouts,
                deletedAssetData,
                deletedLayouts,
                layoutIdGenerator,
                layoutPred,
                deletePred).Schedule(dependsOn);
        }

        #endregion DELETE

        #region COPY

        public JobHandle CopyIntersecting(
            Selection selection,
            NativeParallelMultiHashMap<NGuid, PlaceableDataExtractedForCopy> copied,
            NativeHashMap<NGuid, int> copiedAssetsTotals,
            NativeArray<float3> minPosPerZone,
            JobHandle dependsOn)
        {
            // Reads asset blobs from the database alongside both lists. It adds to copied, a
            // multimap that can hold several entries per placeable id, and also writes
            // copiedAssetsTotals and minPosPerZone.
            var job = ClientZoneJobs.CopyIntersectingJob.Create(
                selection,
                true,
                Placeables,
                Layouts,
                AssetDb.Placeables,
                copied,
                copiedAssetsTotals,
                minPosPerZone);

            return job.Schedule(dependsOn);
        }

        public JobHandle CopyInTime(
            HistoryIds pointInTime,
            NativeParallelMultiHashMap<NGuid, PlaceableDataExtractedForCopy> copied,
            NativeHashMap<NGuid, int> copiedAssetsTotals,
            NativeArray<float3> minPosPerZone,
            JobHandle dependsOn)
        {
            // Has the same outputs as CopyIntersecting but selects by a point in time instead of a
            // selection.
            var job = ClientZoneJobs.CopyInTimeJob.Create(
                pointInTime,
                true,
                Placeables,
                Layouts,
                AssetDb.Placeables,
                copied,
                copiedAssetsTotals,
                minPosPerZone);

            return job.Schedule(dependsOn);
        }

        #endregion COPY

        #region UPDATE

        public JobHandle UpdateHighlight(
            UnityEngine.Bounds searchBounds,
            UnityEngine.Bounds newBounds,
            ShaderStateManager ssm,
            float time)
        {
            ssm.GetIdInternals(
                out var shaderStates,
                out var shaderStateUsageCounts,
                out var freeUsageCountIndices);

            // The job gets Placeables, both bounds, time and the manager's shader state array, and
            // Schedule is called with no dependency.
            var updateHighlightJob = DataModel.ClientZoneJobs.UpdateHighlightJob.Create(
                Placeables,
                searchBounds,
                newBounds,
                time,
                shaderStates);

            return updateHighlightJob.Schedule();
        }

        public JobHandle ApplyHideVolumes(
            ShaderStateManager ssm,
            float time,
            NativeList<HideVolume> hideVolumes,
            JobHandle dependsOn)
        {
            ssm.GetIdInternals(
                out var stateArray,
                out var stateUsage,
                out var freeIdxStack);

            // Writes through the manager's shader state array, using Placeables, the hide volumes
            // and time, after dependsOn.
            return DataModel.ClientZoneJobs.ApplyHideVolumesJob2.Create(
                Placeables,
                hideVolumes,
                time,
                stateArray).Schedule(dependsOn);
        }

        public JobHandle ReDropInAssetsByIds(
            NativeList<NGuid> ids,
            float time,
            NativeArray<ShaderState> shaderState,
            JobHandle dependsOn)
        {
            // Combines the ids list with both lists and writes into the shaderState array the
            // caller passes in.
            var job = DataModel.ClientZoneJobs.ReDropInAssetsByIdJob.Create(
                Placeables,
                Layouts,
                ids,
                time,
                shaderState);

            return job.Schedule(dependsOn);
        }

        #endregion UPDATE

        #region DRAW(ish)
        public JobHandle SurveyAssets(
            uint dataSetIndex,
            NativeList<AssetSurveyEntry> results,
            NativeList<DynamicPlaceableRoot> dynamicPlaceables,
            NativeList<NGuid> dynamicPlaceableIds,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
            NativeList<NGuid> missingPlaceables,
            JobHandle dependsOn)
        {
            // Surveys only the active part of Placeables, with allowMissingLayoutCullingGroups set
            // to false. One job fills results, the dynamic placeable lists and missingPlaceables.
            var surveyJob = DataModel.ClientZoneJobs.SurveyAssets.Create(
                dataSetIndex,
                Placeables.ActiveAsArray(),
                Layouts,
                results,
                dynamicPlaceables,
                dynamicPlaceableIds,
                placeableInfoMap,
                missingPlaceables,
                allowMissingLayoutCullingGroups: false);

            return surveyJob.Schedule(dependsOn);
        }

        public JobHandle WriteStaticColliders(
            NativeHashMap<NGuid, BlobView<PlaceableData>> tiles,
            NativeList<Unity.Physics.PhysicsBlobReference<Unity.Physics.Collider>> tileColliders,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
            NativeList<PlaceableAssetCollider> placeableAssetColliders,
            NativeList<Unity.Physics.RigidBody> results,
            JobHandle dependsOn)
        {
            // Builds into results from the active placeables, using tile blob data, tile colliders
            // and per-asset colliders.
            var batchJob = DataModel.ClientZoneJobs.BatchStaticColliders.Create(
                tiles,
                tileColliders,
                placeableInfoMap,
                placeableAssetColliders,
                Placeables.ActiveAsArray(),
                Layouts,
                results);

            return batchJob.Schedule(dependsOn);
        }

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
            NativeArray<System.IntPtr> matricesPtrArr,
            NativeArray<PlaceableGpuIdentifier> identifiers,
            NativeArray<UnityEngine.Bounds> bounds,
            NativeArray<ushort> volumeMasks,
            JobHandle dependsOn)
        {
            // Writes into caller-owned arrays from outputStartOffset onward, including raw
            // pointers in matricesPtrArr. Those arrays must stay allocated and untouched elsewhere
            // until the handle completes.
            var batch = ClientZoneJobs.WriteAssetsToBatch.ForZoneJob.Create(
                placeables,
                placeableId,
                layoutsContainingPlaceable,
                meshRendererIndex,
                subAssetCount,
                Placeables.ActiveAsArray(),
                Layouts,
                placeableAssetInfo,
                placeableInfoMap,
                shaderState,
                outputStartOffset,
                tsBatches,
                tsBatchInfoIndex,
                matricesPtrArr,
                identifiers,
                bounds,
                volumeMasks);

            return batch.Schedule(dependsOn);
        }

        public JobHandle WriteStaticLightsToBatch(
            DataSetIndex dataSetIndex,
            NativeList<PlaceableLocalAssetData> placeableAssetInfo,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
            NativeHashMap<NGuid, int> placeablesWithLights,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeableDb,
            int gpuLightOffset,
            NativeList<PlaceableLightLayout> localLightLayouts,
            PlaceableLightManager.LightSet lightSet,
            NativeArray<ShaderState> shaderState,
            JobHandle dependsOn)
        {
            // Works over the active placeables and writes into lightSet and localLightLayouts,
            // offset by gpuLightOffset.
            var job = DataModel.ClientZoneJobs.WriteStaticLightsToBatch.Create(
                Placeables.ActiveAsArray(),
                Layouts,
                placeableAssetInfo,
                placeableInfoMap,
                placeablesWithLights,
                placeableDb,
                gpuLightOffset,
                localLightLayouts, lightSet,
                shaderState);

            return job.Schedule(dependsOn);
        }
        #endregion DRAW

        #region SLOW
        public int SlowGetAssetCount()
        {
            // Counts only the active part, the same part the survey, collider and batch jobs see.
            return Placeables.ActiveLength;
        }
        #endregion SLOW
    }
}
