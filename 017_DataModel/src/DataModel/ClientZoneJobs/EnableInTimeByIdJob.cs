/*
 * Reverses a disable by id. Inside layouts suitable for the given point in time, an asset whose
 * DisabledBy is set to exactly this id has it replaced by DisabledBy.Unset(), while assets
 * disabled by other ids stay disabled. Layouts and assets are walked together, and unsuitable
 * layouts are skipped by their AssetCount.
 */
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace DataModel.ClientZoneJobs
{
    [BurstCompile]
    public struct EnableInTimeByIdJob : IJob
    {
        private HistoryIds _pointInTime;
        private bool _useGlobalHistoryId;
        private NativeGreedyList<Placeable> _assetData;
        private NativeArray<PlaceableLayout> _layouts;
        private uint _disabledId;

        public static EnableInTimeByIdJob Create(HistoryIds pointInTime, bool useGlobalHistoryId, NativeGreedyList<Placeable> assetData, NativeArray<PlaceableLayout> layouts, uint disabledId)
        {
            return new EnableInTimeByIdJob()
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

                        // Only this id is cleared; an asset that another action disabled first
                        // keeps that action's mark.
                        if (asset.DisabledBy.IsSetTo(_disabledId))
                        {
                            asset.DisabledBy = asset.DisabledBy.Unset();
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
