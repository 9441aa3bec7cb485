using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace DataModel.ClientZoneJobs
{
    /// <summary>
    /// DeleteInTimeJob for pieces of clients other than the acting one: every piece of a layout
    /// that existed at the point in time moves to the deleted list, under a fresh layout id of its
    /// own (a layout that follows nothing), because those pieces come back into another client's
    /// undone-deleted list (UndoOtherClientDelete). The emptied layout stays with a zero count.
    /// </summary>
    [BurstCompile]
    public struct DeleteOthersInTimeJob : IJob
    {
        public static DeleteOthersInTimeJob Create(
            HistoryIds pointInTime,
            bool useGlobalHistoryId,
            NativeGreedyList<Placeable> assetData,
            NativeList<PlaceableLayout> layouts,
            NativeGreedyList<Placeable> deleted,
            NativeList<PlaceableLayout> deletedLayouts,
            NativeIdGeneratorInt64 layoutIdGenerator)
        {
            return new DeleteOthersInTimeJob
            {
                PointInTime = pointInTime,
                UseGlobalHistoryId = useGlobalHistoryId,
                AssetData = assetData,
                Layouts = layouts,
                Deleted = deleted,
                DeletedLayouts = deletedLayouts,
                LayoutIdGenerator = layoutIdGenerator
            };
        }

        HistoryIds PointInTime;
        bool UseGlobalHistoryId;
        NativeGreedyList<Placeable> AssetData;
        NativeList<PlaceableLayout> Layouts;
        // outputs
        NativeGreedyList<Placeable> Deleted;
        NativeList<PlaceableLayout> DeletedLayouts;
        NativeIdGeneratorInt64 LayoutIdGenerator;

        public void Execute()
        {
            // As in DeleteInTimeJob, kept pieces compact toward postWriteCursor, which never
            // passes preReadCursor.
            int preReadCursor = 0;
            int postWriteCursor = 0;

            for (var i = 0; i < Layouts.Length; i++)
            {
                var layout = Layouts[i];
                if (layout.AssetCount > 0 && AssetHelperTasks.LayoutSuitableToOperateOn(UseGlobalHistoryId, layout.HistoryIds, PointInTime))
                {
                    for (var j = preReadCursor; j < preReadCursor + layout.AssetCount; j++)
                    {
                        ref var asset = ref AssetData.UnsafeElementRef(j);
                        asset.DisabledBy = default;
                        Deleted.Add(asset);
                    }

                    var uniqueId = (uint)LayoutIdGenerator.GenId();
                    DeletedLayouts.Add(new PlaceableLayout(uniqueId, uniqueId, layout.AssetId, layout.Kind, layout.HistoryIds, layout.AssetCount));

                    preReadCursor += layout.AssetCount;
                    AssetData.ActiveLength -= layout.AssetCount;
                    layout.AssetCount = 0;
                    Layouts[i] = layout;
                }
                else
                {
                    for (var j = 0; j < layout.AssetCount; j++)
                    {
                        AssetData[postWriteCursor] = AssetData[preReadCursor];
                        preReadCursor++;
                        postWriteCursor++;
                    }
                }
            }

            AssetHelperTasks.CopyRemaining(AssetData, preReadCursor, postWriteCursor);

            FollowOnScanner.AssertValid(Layouts);
        }
    }
}
