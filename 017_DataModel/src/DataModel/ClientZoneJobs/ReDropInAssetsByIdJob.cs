using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace DataModel.ClientZoneJobs
{
    /// <summary>
    /// Restarts the drop-in effect for every piece of the layouts whose asset id is in the list,
    /// e.g. the placeables that have just finished loading. The asset cursor advances by every
    /// layout's count to stay on the right run.
    /// </summary>
    [BurstCompile]
    public struct ReDropInAssetsByIdJob : IJob
    {
        private NativeGreedyList<Placeable> _assetData;
        private NativeList<PlaceableLayout> _layouts;
        [ReadOnly] private NativeList<NGuid> _ids;
        private float _time;
        /// <summary>
        /// Several pieces can share a shader state slot, and the safety check is off for this
        /// array.
        /// </summary>
        [NativeDisableContainerSafetyRestriction]
        private NativeArray<ShaderState> _localShaderState;

        public static ReDropInAssetsByIdJob Create(NativeGreedyList<Placeable> assetData, NativeList<PlaceableLayout> layouts, NativeList<NGuid> ids, float time, NativeArray<ShaderState> localShaderState)
        {
            return new ReDropInAssetsByIdJob
            {
                _assetData = assetData,
                _layouts = layouts,
                _ids = ids,
                _time = time,
                _localShaderState = localShaderState
            };
        }

        public void Execute()
        {
            var sg = new ShaderState.StateGen(_time);

            var assetIndex = 0;
            for (var li = 0; li < _layouts.Length; ++li)
            {
                var layout = _layouts[li];
                if (!_ids.Contains(layout.AssetId))
                {
                    assetIndex += layout.AssetCount;
                    continue;
                }

                for (var ai = 0; ai < layout.AssetCount; ++ai, ++assetIndex)
                {
                    _localShaderState[_assetData[assetIndex].ShaderStateId] = sg.Gen(assetIndex);
                }
            }
        }
    }
}
