/*
 * Turns reservations into actual disables. Within layouts suitable for the given point in time, an
 * asset whose DisabledBy is reserved by the given id receives ActionId.Create of that id, and all
 * other assets are left as they were. Assets are packed in layout order, so one cursor steps
 * through every asset of a suitable layout and jumps by AssetCount over unsuitable ones.
 */
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace DataModel.ClientZoneJobs
{
    [BurstCompile]
    public struct DisableInTimeByIdJob : IJob
    {
        private HistoryIds _pointInTime;
        private bool _useGlobalHistoryId;
        private NativeGreedyList<Placeable> _assetData;
        private NativeArray<PlaceableLayout> _layouts;
        private uint _disabledId;

        public static DisableInTimeByIdJob Create(HistoryIds pointInTime, bool useGlobalHistoryId, NativeGreedyList<Placeable> assetData, NativeArray<PlaceableLayout> layouts, uint disabledId)
        {
            return new DisableInTimeByIdJob()
            {
                _pointInTime = pointInTime,
                _useGlobalHistoryId = useGlobalHistoryId,
                _assetData = assetData,
                _layouts = layouts,
                _disabledId = disabledId,
            };
        }

        public void Execute()
        {
            int aci = 0;
            var numLayouts = _layouts.Length;
            for (int li = 0; li < numLayouts; ++li)
            {
                var layout = _layouts[li];
                if (AssetHelperTasks.LayoutSuitableToOperateOn(_useGlobalHistoryId, layout.HistoryIds, _pointInTime))
                {
                    var numAssets = layout.AssetCount;
                    for (int ai = 0; ai < numAssets; ++ai)
                    {
                        ref var asset = ref _assetData.UnsafeElementRef(aci);

                        if (asset.DisabledBy.IsReservedBy(_disabledId))
                        {
                            asset.DisabledBy = ActionId.Create(_disabledId);
                        }

                        aci++;
                    }
                }
                else
                {
                    // Skipping by AssetCount keeps the cursor on the next layout's first asset;
                    // without it, later layouts would test the wrong assets.
                    aci += layout.AssetCount;
                }
            }
        }
    }
}
