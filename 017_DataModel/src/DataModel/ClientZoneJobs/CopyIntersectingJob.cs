/*
 * Gathers placeables for a copy like CopyInTimeJob but restricted to a selection. Layouts are
 * filtered by the selection's point in time, and placeables by whether their selection bounds
 * overlap the selection's bounds. Matches go through CopyInTimeJob.CopyAsset, so the results
 * accumulate in the same output maps and minimum.
 */
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace DataModel.ClientZoneJobs
{
	[BurstCompile]
	public struct CopyIntersectingJob : IJob
	{
		/// <summary>
		/// Supplies both the history point used to filter layouts and the bounds tested against
		/// each placeable.
		/// </summary>
		Selection _selection;
        bool _useGlobalHistoryId;
        [ReadOnly]NativeGreedyList<Placeable> _assetData;
        [ReadOnly]NativeArray<PlaceableLayout> _layouts;
        [ReadOnly]NativeHashMap<NGuid, BlobView<PlaceableData>> _placeables;

        // outputs
        NativeParallelMultiHashMap<NGuid, PlaceableDataExtractedForCopy> _copied;
        NativeHashMap<NGuid, int> _copiedAssetsTotals;
        NativeArray<float3> _minPosPerZone;

        #region Factory Method

        public static CopyIntersectingJob Create(
            Selection selection,
            bool useGlobalHistoryId,
            NativeGreedyList<Placeable> assetData,
            NativeArray<PlaceableLayout> layouts,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeables,

            NativeParallelMultiHashMap<NGuid, PlaceableDataExtractedForCopy> copied,
            NativeHashMap<NGuid, int> copiedAssetsTotals,
            NativeArray<float3> minPosPerZone
            )
		{
            return new CopyIntersectingJob
            {
                _selection = selection,
                _useGlobalHistoryId = useGlobalHistoryId,
                _assetData = assetData,
                _layouts = layouts,
                _placeables = placeables,
                
                _copied = copied,
                _copiedAssetsTotals = copiedAssetsTotals,
                _minPosPerZone = minPosPerZone
            };
        }

        #endregion // Factory Method

        /// <summary>
        /// Copies the assets that are not disabled, from the layouts that existed at the point in
        /// time and whose selection bounds overlap the selection. The asset cursor advances by
        /// every layout's count to stay on the right run.
        /// </summary>
        public void Execute()
        {
            var aci = 0;
            for (var li = 0; li < _layouts.Length; ++li)
            {
                var layout = _layouts[li];
                if (!AssetHelperTasks.LayoutSuitableToOperateOn(_useGlobalHistoryId, layout.HistoryIds, _selection.PointInTime))
                {
                    // Unsuitable layouts are skipped whole, with the cursor jumping over their run
                    // in one step.
                    aci += layout.AssetCount;
                    continue;
                }

                for (var ai = 0; ai < layout.AssetCount; ++ai, ++aci)
                {
                    var asset = _assetData[aci];
                    // Placeables that fail either test are dropped, while ++aci in the loop header
                    // keeps the cursor on this layout's run.
                    if (asset.DisabledBy.IsSet || !asset.SelectionBounds.Intersects(_selection.Bounds))
                    {
                        continue;
                    }
                    CopyInTimeJob.CopyAsset(in layout, in asset, _placeables, _copied, _copiedAssetsTotals, _minPosPerZone);
                }
            }
        }
    }
}
