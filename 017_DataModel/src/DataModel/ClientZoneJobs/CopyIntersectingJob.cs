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
	/// <summary>
	/// Holds the inputs for copying placeables that intersect the selection. It writes the same
	/// output maps as CopyInTimeJob, so CollateCopyJob can consume the results of either.
	/// </summary>
	[BurstCompile]
	public struct CopyIntersectingJob : IJob
	{
		Selection _selection;
        /// <summary>
        /// Passed through unchanged, with the same meaning as in CopyInTimeJob.
        /// </summary>
        bool _useGlobalHistoryId;
        [ReadOnly]NativeGreedyList<Placeable> _assetData;
        [ReadOnly]NativeArray<PlaceableLayout> _layouts;
        [ReadOnly]NativeHashMap<NGuid, BlobView<PlaceableData>> _placeables;

        // outputs
        NativeMultiHashMap<NGuid, PlaceableDataExtractedForCopy> _copied;
        NativeHashMap<NGuid, int> _copiedAssetsTotals;
        NativeArray<float3> _minPosPerZone;

        #region Factory Method

        public static CopyIntersectingJob Create(
            Selection selection,
            bool useGlobalHistoryId,
            NativeGreedyList<Placeable> assetData,
            NativeArray<PlaceableLayout> layouts,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeables,

            NativeMultiHashMap<NGuid, PlaceableDataExtractedForCopy> copied,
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
    }
}
