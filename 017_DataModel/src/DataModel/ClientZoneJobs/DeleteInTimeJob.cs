/*
 * Removes from a zone the placeables of every layout that matches a history point, in one pass
 * over the layouts. Matching layouts have their placeables copied to Deleted with DisabledBy
 * cleared; the layouts themselves are copied to DeletedLayouts and left in place with a zero asset
 * count. The placeables of the other layouts are moved down over the gaps. Afterwards the
 * follow-on structure of the layouts is validated.
 */
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace DataModel.ClientZoneJobs
{
	[BurstCompile]
	public struct DeleteInTimeJob : IJob
	{
        #region Factory Method

        public static DeleteInTimeJob Create(
            HistoryIds pointInTime,
            bool useGlobalHistoryId,
            NativeGreedyList<Placeable> assetData,
            NativeArray<PlaceableLayout> layouts,
            NativeGreedyList<Placeable> deleted,
            NativeList<PlaceableLayout> deletedLayouts
            )
		{
            return new DeleteInTimeJob
            {
                PointInTime = pointInTime,
                UseGlobalHistoryId = useGlobalHistoryId,
                AssetData = assetData,
                Layouts = layouts,
                Deleted = deleted,
                DeletedLayouts = deletedLayouts
            };
        }
        #endregion // Factory Method

        HistoryIds PointInTime;
        bool UseGlobalHistoryId;
        NativeGreedyList<Placeable> AssetData;
        NativeArray<PlaceableLayout> Layouts;
        // outputs
        NativeGreedyList<Placeable> Deleted;
        NativeList<PlaceableLayout> DeletedLayouts;

        public void Execute()
        {
            // preReadCursor walks the original data and postWriteCursor the compacted data; for
            // counts 2, 3 and 1 with the middle layout deleted, the last placeable moves from
            // index 5 to 2 and ActiveLength drops by 3.
            int preReadCursor = 0;
            int postWriteCursor = 0;

            var followOnParentIndex = -1;

            // collate deleted layouts & reap array space
            var layoutTotal = Layouts.Length;
            for (var i = 0; i < layoutTotal; i++)
            {
                var layout = Layouts[i];

                // remember the index of the last layout that is not a follow-on
                if(layout.FollowOn == false)
                    followOnParentIndex = i;
                
                if (AssetHelperTasks.LayoutSuitableToOperateOn(UseGlobalHistoryId, layout.HistoryIds, PointInTime))
                {
                    // skip over the asset data, but copy it to the output area verbatim
                    for(var j = preReadCursor; j < preReadCursor + layout.AssetCount; j++)
                    {
                        ref var assetData = ref AssetData.UnsafeElementRef(j);

                        // marker
                        assetData.DisabledBy = default;

                        Deleted.Add(assetData);
                    }
                    // Added before the count is zeroed, so the deleted copy keeps its real count
                    // and matches the run just appended to Deleted.
                    DeletedLayouts.Add(layout);
                    preReadCursor += layout.AssetCount;
                    // Shrinks the active range by each deleted run as it is found.
                    AssetData.ActiveLength -= layout.AssetCount;
                    // vital
                    layout.AssetCount = 0;
                    // Writing the zeroed count back keeps any later walk that advances by each
                    // layout's count in line with the compacted data.
                    Layouts[i] = layout;
                    Layouts.ElementRef(followOnParentIndex);
                }
                else
                {
                    // compact the kept asset data
                    for(var j = 0; j < layout.AssetCount; j++)
                    {
                        // Reads and writes hit the same index until the first deleted layout;
                        // after that postWriteCursor trails preReadCursor by the number of
                        // placeables deleted so far.
                        AssetData[postWriteCursor] = AssetData[preReadCursor];
                        preReadCursor++;
                        postWriteCursor++;
                    }
                }
            }

            // copy remaining
            AssetHelperTasks.CopyRemaining(AssetData, preReadCursor, postWriteCursor);

            FollowOnScanner.AssertValid(Layouts);
        }
	}
}
