/*
 * Marks each asset that has no disabling action yet, inside layouts suitable for the given point
 * in time, as disabled by the given id. Layouts and the packed asset list are walked together,
 * each layout owning AssetCount consecutive assets, and unsuitable layouts are skipped by
 * advancing the cursor by their count.
 */
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace DataModel.ClientZoneJobs
{
    [BurstCompile]
    public struct DisableInTimeJob : IJob
    {
        private HistoryIds _pointInTime;
        private bool _useGlobalHistoryId;
        private NativeGreedyList<Placeable> _assetData;
        private NativeArray<PlaceableLayout> _layouts;
        private uint _disabledId;

        public static DisableInTimeJob Create(HistoryIds pointInTime, bool useGlobalHistoryId, NativeGreedyList<Placeable> assetData, NativeArray<PlaceableLayout> layouts, uint disabledId)
        {
            return new DisableInTimeJob()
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

                        // Assets already disabled by another action keep that action's id, so a
                        // later EnableInTimeByIdJob for this id leaves them disabled.
                        if (!asset.DisabledBy.IsSet)
                        {
                            asset.DisabledBy = ActionId.Create(_disabledId);
                        }

                        aci++;
                    }
                }
                else
                {
                    aci += layout.AssetCount;
                }
            }
        }
    }
}
