/*
 * Gathers the placeables to copy from a zone at a given point in history. Execute walks the
 * layouts with a cursor into the asset data and passes each enabled placeable of a suitable layout
 * to CopyAsset. CopyAsset converts the placeable by the asset's kind, files it under the layout's
 * asset id, and updates the per-id totals and the running minimum origin. The outputs are only
 * added to, never cleared, so their results build on whatever they already hold, and
 * CollateCopyJob later reads them.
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
	public struct CopyInTimeJob : IJob
	{
		HistoryIds _pointInTime;
        /// <summary>
        /// Passed with each layout's history ids to AssetHelperTasks.LayoutSuitableToOperateOn to
        /// decide which layouts take part.
        /// </summary>
        bool _useGlobalHistoryId;
        [ReadOnly]NativeGreedyList<Placeable> _assetData;
        [ReadOnly]NativeArray<PlaceableLayout> _layouts;
        [ReadOnly]NativeHashMap<NGuid, BlobView<PlaceableData>> _placeables;

        // outputs
        NativeParallelMultiHashMap<NGuid, PlaceableDataExtractedForCopy> _copied;
        NativeHashMap<NGuid, int> _copiedAssetsTotals;
        /// <summary>
        /// A single-element array holding the minimum origin; CopyAsset only lowers it, so the
        /// caller's starting value is an upper bound on the result.
        /// </summary>
        NativeArray<float3> _minPosPerZone;

        #region Factory Method

        public static CopyInTimeJob Create(
            HistoryIds pointInTime,
            bool useGlobalHistoryId,
            NativeGreedyList<Placeable> assetData,
            NativeArray<PlaceableLayout> layouts,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeables,

            NativeParallelMultiHashMap<NGuid, PlaceableDataExtractedForCopy> copied,
            NativeHashMap<NGuid, int> copiedAssetsTotals,
            NativeArray<float3> minPosPerZone
            )
		{
            return new CopyInTimeJob
            {
                _pointInTime = pointInTime,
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
        /// time. The asset cursor advances by
        /// every layout's count to stay on the right run.
        /// </summary>
        public void Execute()
        {
            // The inner loop advances this together with ai, so a layout of count 3 starting at 5
            // reads indices 5, 6 and 7 and leaves the cursor at 8.
            var aci = 0;
            for (var li = 0; li < _layouts.Length; ++li)
            {
                var layout = _layouts[li];
                if (!AssetHelperTasks.LayoutSuitableToOperateOn(_useGlobalHistoryId, layout.HistoryIds, _pointInTime))
                {
                    aci += layout.AssetCount;
                    continue;
                }

                for (var ai = 0; ai < layout.AssetCount; ++ai, ++aci)
                {
                    var asset = _assetData[aci];
                    // The for-loop's ++aci still runs on continue, so the cursor stays aligned.
                    if (asset.DisabledBy.IsSet)
                    {
                        continue;
                    }
                    CopyAsset(in layout, in asset, _placeables, _copied, _copiedAssetsTotals, _minPosPerZone);
                }
            }
        }

        /// <summary>
        /// Adds one asset under its layout's asset id, counts it and lowers the minimum origin.
        /// Tiles keep their origin, props too; anything else uses the bottom centre of its bounds.
        /// Shared with CopyIntersectingJob, which copies into the same outputs.
        /// </summary>
        internal static void CopyAsset(in PlaceableLayout layout, in Placeable asset,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeables,
            NativeParallelMultiHashMap<NGuid, PlaceableDataExtractedForCopy> copied,
            NativeHashMap<NGuid, int> copiedAssetsTotals, NativeArray<float3> minPosPerZone)
        {
            // Ids missing from the placeables map fall through to the default case, like any
            // unrecognised kind.
            var kind = placeables.TryGetValue(layout.AssetId, out var placeable) ? placeable.Value.Kind : PlaceableKind.Unknown;
            PlaceableDataExtractedForCopy extracted;
            switch (kind)
            {
                case PlaceableKind.Tile:
                    PlaceableDataExtractedForCopy.FromTile(in asset, out extracted);
                    break;
                case PlaceableKind.Prop:
                    PlaceableDataExtractedForCopy.FromProp(in asset, out extracted);
                    break;
                default:
                    PlaceableDataExtractedForCopy.FromUnknown(in asset, out extracted);
                    break;
            }

            copied.Add(layout.AssetId, extracted);
            // TryGetValue leaves total at 0 for a new id, so the first copy stores 1 and each
            // further one adds 1.
            copiedAssetsTotals.TryGetValue(layout.AssetId, out var total);
            copiedAssetsTotals[layout.AssetId] = total + 1;
            // math.min works per component, so the result can combine x, y and z from different
            // placeables.
            minPosPerZone[0] = math.min(minPosPerZone[0], extracted.Origin);
        }
    }
}
