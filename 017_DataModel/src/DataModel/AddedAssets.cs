/*
 * Holds a zone's uncommitted placeables and hands them to the zone's render, physics, light, hide
 * and animation passes. The data is a greedy list of transforms plus a list of layouts, and each
 * layout covers a range of those transforms. Each scheduling method creates one job over the two
 * lists and schedules it. Most of these methods return a default JobHandle, with no work
 * scheduled, when the transform list is not created. Dispose frees both lists and resets them to
 * default, so afterwards those guarded methods and both lookups do nothing.
 */
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel.ClientZoneJobs;
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using UnityEngine;

namespace DataModel
{
    public class AddedAssets : IAssetSet, ITransitoryAssets, IDisposable
    {
        public readonly Zone Zone;
        /// <summary>
        /// Read-only jobs get only the active slice (ActiveAsArray). The disable, enable, re-drop
        /// and highlight jobs get the whole greedy list.
        /// </summary>
        public NativeGreedyList<Placeable> UncommittedTransforms { get; private set; }
        public NativeList<PlaceableLayout> UncommittedLayouts { get; private set; }

        /// <summary>
        /// Both lists are released by this object's Dispose, so from here on they belong to it.
        /// </summary>
        public AddedAssets( Zone zone, NativeGreedyList<Placeable> transforms, NativeList<PlaceableLayout> layouts )
        {
            Zone = zone;
            UncommittedTransforms = transforms;
            UncommittedLayouts = layouts;
        }

        #region Dispose
        public void Dispose()
        {
            if (UncommittedTransforms.IsCreated)
            {
                UncommittedTransforms.Dispose();
                // Resetting to default makes IsCreated false. A second Dispose then does nothing,
                // and the guarded methods return default handles instead of touching freed lists.
                UncommittedTransforms = default;
            }

            if (UncommittedLayouts.IsCreated)
            {
                UncommittedLayouts.Dispose();
                UncommittedLayouts = default;
            }
        }
        #endregion

        #region Asset Rendering

        // Called by zone to prep assets before rendering
        public JobHandle SurveyAssets(
            uint dataSetIndex,
            NativeList<AssetSurveyEntry> results,
            NativeList<DynamicPlaceableRoot> dynamicPlaceables,
            NativeList<NGuid> dynamicPlaceableIds,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
            NativeList<NGuid> missingPlaceables,
            JobHandle dependsOn )
        {
            // A default JobHandle counts as already complete, so callers can still combine it or
            // wait on it.
            if (!UncommittedTransforms.IsCreated)
                return default;

            var surveyAssetsJob = ClientZoneJobs.SurveyAssets.Create( dataSetIndex, UncommittedTransforms.ActiveAsArray(), UncommittedLayouts, results,
                dynamicPlaceables, dynamicPlaceableIds, placeableInfoMap, missingPlaceables, 0 );
            return surveyAssetsJob.Schedule( dependsOn );
        }

        // Called by zone to prep physics layers
        public JobHandle WriteStaticColliders(
            NativeHashMap<NGuid, BlobView<PlaceableData>> tiles,
            NativeList<Unity.Physics.PhysicsBlobReference<Unity.Physics.Collider>> tileColliders,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap, NativeList<PlaceableAssetCollider> placeableAssetColliders,
            NativeList<Unity.Physics.RigidBody> results,
            JobHandle dependsOn )
        {
            if (!UncommittedTransforms.IsCreated)
                return default;

            var job = BatchStaticColliders.Create( tiles, tileColliders, placeableInfoMap, placeableAssetColliders, UncommittedTransforms.ActiveAsArray(), UncommittedLayouts, results );
            return job.Schedule( dependsOn );
        }

        /// <summary>
        /// This method schedules without an IsCreated check, so the transform list must exist when
        /// it is called.
        /// </summary>
        public JobHandle WriteAssetBatchDataUnsafely( NativeHashMap<NGuid, BlobView<PlaceableData>> placeables, DataSetIndex dataSetIndex, NGuid placeableId, LayoutSubsection layoutsContainingPlaceable, int meshRendererIndex, int subAssetCount,
            NativeList<PlaceableLocalAssetData> placeableAssetInfo, NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap, NativeArray<ShaderState> shaderState, int outputStartOffset, NativeList<TsBatchInfo> tsBatches, int tsBatchInfoIndex,
            NativeArray<System.IntPtr> matricesPtrArr, NativeArray<PlaceableGpuIdentifier> identifiers, NativeArray<Bounds> bounds, NativeArray<ushort> volumeMasks,  JobHandle dependsOn )
        {
            var writeJob = WriteAssetsToBatch.ForZoneJob.Create( placeables, placeableId, layoutsContainingPlaceable, meshRendererIndex, subAssetCount,
                UncommittedTransforms.ActiveAsArray(), UncommittedLayouts,
                placeableAssetInfo, placeableInfoMap, shaderState, outputStartOffset,
                tsBatches, tsBatchInfoIndex, matricesPtrArr, identifiers, bounds, volumeMasks );
            return writeJob.Schedule( dependsOn );
        }

        /// <summary>
        /// This method also has no IsCreated check, so the transform list must exist when it is
        /// called.
        /// </summary>
        public JobHandle WriteStaticLightsToBatch( DataSetIndex dataSetIndex,
            NativeList<PlaceableLocalAssetData> placeableAssetInfo,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
            NativeHashMap<NGuid, int> placeablesWithLights,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeableDb,
            int gpuLightOffset,
            NativeList<PlaceableLightManager.LightSet.LightLayout> localLightLayouts,
            PlaceableLightManager.LightSet lightSet,
            NativeArray<ShaderState> shaderState, JobHandle dependsOn )
        {
            var writeJob = ClientZoneJobs.WriteStaticLightsToBatch.Create( 
                UncommittedTransforms.ActiveAsArray(), UncommittedLayouts,
                placeableAssetInfo, placeableInfoMap, placeablesWithLights, placeableDb,
                gpuLightOffset, localLightLayouts, lightSet, shaderState );
            return writeJob.Schedule( dependsOn );
        }

        #endregion

        #region Asset Deletion + Hiding + Unhiding/Showing
        public JobHandle DisableIntersectingSelection( Selection selection, uint disabledId, JobHandle dependsOn )
        {
            var layoutPred = new DeleteIntersectingLayoutPredicate( selection.PointInTime, false );
            var deletePred = new DeleteIntersectingDeletePredicate( selection );

            if (!UncommittedTransforms.IsCreated)
                return default;

            // The layout predicate takes the selection's point in time and the delete predicate
            // takes the whole selection. Together they decide which uncommitted assets get
            // disabledId.
            var job = DisableMatchingAssetsJob<DeleteIntersectingLayoutPredicate, DeleteIntersectingDeletePredicate>.Create( UncommittedTransforms, UncommittedLayouts,
                disabledId, layoutPred, deletePred );
            // Scheduled after dependsOn, so this job waits for that prior work to finish.
            var subRegistryHandle = job.Schedule( dependsOn );

            // The returned handle covers both the disable job and dependsOn, so waiting on it also
            // waits for the earlier work.
            return JobHandle.CombineDependencies( subRegistryHandle, dependsOn );
        }


        public JobHandle DisableById( HistoryIds pointInTime, uint disabledId )
        {
            if (!UncommittedTransforms.IsCreated)
                return default;

            // Scheduled with no input dependency. It takes the same arguments as EnableInTimeById
            // below.
            var job = DisableInTimeByIdJob.Create( pointInTime, false, UncommittedTransforms, UncommittedLayouts, disabledId );
            return job.Schedule();
        }

        public JobHandle EnableInTimeById( HistoryIds pointInTime, uint disabledId )
        {
            if (!UncommittedTransforms.IsCreated)
                return default;

            var job = EnableInTimeByIdJob.Create( pointInTime, false, UncommittedTransforms, UncommittedLayouts, disabledId );
            return job.Schedule();
        }
        #endregion

        #region Animation
        public JobHandle DropIn( float time, NativeArray<ShaderState> shaderState )
        {
            // An uncreated layout list is treated as empty.
            var layoutCount = UncommittedLayouts.IsCreated ? UncommittedLayouts.Length : 0;
            if (!UncommittedTransforms.IsCreated || layoutCount == 0)
                return default;

            // Start 0 and count layoutCount make the job cover every layout. For example, with 3
            // layouts, layouts 0 to 2 are dropped in again at the given time.
            var job = ReDropInAssets.Create( UncommittedTransforms, UncommittedLayouts, 0, layoutCount, time, shaderState );
            return job.Schedule();
        }

        public JobHandle ReDropInAssetsByIds( NativeList<NGuid> ids, float time, NativeArray<ShaderState> shaderState, JobHandle dependsOn )
        {
            // Returns default when there is no transform list, and also when there are no layouts
            // to match the ids against.
            if (!UncommittedTransforms.IsCreated || UncommittedLayouts.Length == 0)
                return default;

            var job = ReDropInAssetsByIdJob.Create( UncommittedTransforms, UncommittedLayouts, ids, time, shaderState );
            return job.Schedule( dependsOn );
        }

        #endregion


        public JobHandle UpdateHighlight( Bounds searchBound, Bounds newBounds, float time, NativeArray<ShaderState> localShaderState )
        {
            if (!UncommittedTransforms.IsCreated)
                return default;

            // Unlike the other jobs, this one gets no layout list, only the transforms and the two
            // bounds.
            var job = UpdateHighlightJob.Create( UncommittedTransforms, searchBound, newBounds, time, localShaderState );
            return job.Schedule();
        }


        public unsafe bool TryGetAssetLayoutFromPointer( void* ptr, out PlaceableLayout* layoutPtr )
        {
            // Need to check if this is from added assets (ie. this is uncommitted)
            if (UncommittedTransforms.IsCreated)
            {
                // Gives the position of ptr within the active transforms, or -1 when ptr points
                // anywhere else.
                var index = Zone.IndexOfAsset( ptr, UncommittedTransforms.ActiveAsArray() );
                if (index != -1)
                {
                    // Maps that asset index to the uncommitted layout whose range contains it.
                    layoutPtr = Zone.FindLocalLayoutIdForLayoutContainingAssetIndex( UncommittedLayouts, index );
                    return true;
                }
            }

            layoutPtr = default;
            return false;
        }

        /// <summary>
        /// Linear search by CzaLocalUniqueId; if ids repeat, the first match wins. The check is on
        /// the transform list, not the layout list, so after Dispose this returns false.
        /// </summary>
        public bool TryGetLayout( uint layoutId, out PlaceableLayout layout )
        {
            if (UncommittedTransforms.IsCreated)
            {
                var uncommittedLayouts = UncommittedLayouts;
                var count = uncommittedLayouts.Length;
                for (int i = 0; i < count; ++i)
                {
                    if (uncommittedLayouts[i].CzaLocalUniqueId == layoutId)
                    {
                        // The out value is a copy of the struct, so changing it leaves the stored
                        // layout unchanged.
                        layout = uncommittedLayouts[i];
                        return true;
                    }
                }
            }

            layout = default;
            return false;
        }
    }
}
