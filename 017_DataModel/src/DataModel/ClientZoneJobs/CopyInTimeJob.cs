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
	/// Holds the inputs for copying the placeables at a given point in history, with results
	/// grouped per asset id, per asset totals and the minimum position per zone.
	/// </summary>
	[BurstCompile]
	public struct CopyInTimeJob : IJob
	{
		HistoryIds _pointInTime;
        /// <summary>
        /// Selects whether layouts are matched by the global history id when judged against the
        /// point in time.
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

        public static CopyInTimeJob Create(
            HistoryIds pointInTime,
            bool useGlobalHistoryId,
            NativeGreedyList<Placeable> assetData,
            NativeArray<PlaceableLayout> layouts,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeables,

            NativeMultiHashMap<NGuid, PlaceableDataExtractedForCopy> copied,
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
    }
}
