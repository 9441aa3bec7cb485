/*
 * Serializes copied placeables into a byte buffer: a header, the number of asset groups, a
 * reserved zero ushort, one layout record per unique asset id with its count, then each group's
 * records converted relative to the minimum position, and a trailing reserved ushort. The records
 * come in the same group order as the layout entries, because both loops walk the same unique-key
 * array.
 */
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace DataModel.ClientZoneJobs
{
	[BurstCompile]
	public struct CollateCopyJob : IJob
	{
		NativeList<byte> _resultBuffer;
        [ReadOnly]NativeParallelMultiHashMap<NGuid, PlaceableDataExtractedForCopy> _copied;

        [ReadOnly]NativeArray<float3> _minPosPerZone;
        [ReadOnly] NativeHashMap<NGuid, int> _copiedAssetsTotals;

        #region Factory Method

        public static CollateCopyJob Create(
            NativeParallelMultiHashMap<NGuid, PlaceableDataExtractedForCopy> copied,
            NativeHashMap<NGuid, int> copiedAssetsTotals,
            NativeArray<float3> minPosPerZone,
            NativeList<byte> resultBuffer)
		{
            return new CollateCopyJob
            {
                _resultBuffer = resultBuffer,
                _copied = copied,
                _minPosPerZone = minPosPerZone,
                _copiedAssetsTotals = copiedAssetsTotals
            };
        }

        #endregion // Factory Method

        public void Execute()
        {
            var totalCopiedOverAllZones = _copied.Count();
            ushort reserved = 0;

            // Only element 0 is read, so every group is made relative to one shared minimum.
            var minPos = _minPosPerZone[0];

            // 1) extract unique assets

            var assetIds = _copied.GetUniqueKeys(Allocator.Temp, out var assetIdCount);

            // this is really only going to be 1, but just allow for the general case:
            var totalTileGridsCount = (ushort)assetIdCount;
            // 2) make sure we have enough space
            _resultBuffer.Capacity = Copied.CalculateCopyBufferByteSizeV2(assetIdCount,
                totalCopiedOverAllZones,
                0,
                0);

            // 3) serialize

            Copied.SerializeAndAppendHeader(_resultBuffer);

            _resultBuffer.SerializeUnmanagedAndAppend(totalTileGridsCount);
            _resultBuffer.SerializeUnmanagedAndAppend((ushort)0);
            for (var i = 0; i < assetIdCount; i++)
            {
                var id = assetIds[i];
                var count = _copiedAssetsTotals[id];

                // The count is narrowed to ushort in the record, and the totals map must hold an
                // entry for every unique key.
                var layout = new Copied.Layout(id, (ushort)count);
                _resultBuffer.SerializeUnmanagedAndAppend(layout);
            }

            // serialize the data under each asset id, in the order of the unique keys

            for (var assetIdI = 0; assetIdI < assetIdCount; assetIdI++)
            {
                var count = 0;
                var assetId = assetIds[assetIdI];

                var it = _copied.GetValuesForKey(assetId);
                while(it.MoveNext())
                {
                    var val = it.Current;
                    var converted = PlaceableCopyDataV2.Create(val, minPos);

                    _resultBuffer.SerializeUnmanagedAndAppend(converted);
                    count++;
                }

                // this loop should contain as many entries as we expect from the totals map.
                if(count != _copiedAssetsTotals[assetId])
                    throw new System.Exception("Unexpected number of assets in copied data");
            }
            // A Temp allocation used only to fix the group order; it is released before the
            // trailer is written.
            assetIds.Dispose();

            _resultBuffer.SerializeUnmanagedAndAppend(reserved);
        }
	}
}
