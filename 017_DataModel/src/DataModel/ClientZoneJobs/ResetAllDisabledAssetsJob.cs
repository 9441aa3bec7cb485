/*
 * Clears the disabling action on every asset within the active length. Entries beyond ActiveLength
 * and all layouts are left unchanged.
 */
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace DataModel.ClientZoneJobs
{

    [BurstCompile]
    public struct ResetAllDisabledAssetsJob : IJob
    {
        private NativeGreedyList<Placeable> _assetData;

        public static ResetAllDisabledAssetsJob Create(NativeGreedyList<Placeable> assetData)
        {
            return new ResetAllDisabledAssetsJob()
            {
                _assetData = assetData,
            };
        }

        public void Execute()
        {
            var numAssets = _assetData.ActiveLength;
            for (int ai = 0; ai < numAssets; ++ai)
            {
                ref var asset = ref _assetData.UnsafeElementRef(ai);

                // Assets already at default are not written.
                if (!asset.DisabledBy.IsDefault)
                {
                    asset.DisabledBy = default;
                }
            }
        }
    }

}
