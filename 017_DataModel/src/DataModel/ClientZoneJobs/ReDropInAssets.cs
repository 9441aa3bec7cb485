using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace DataModel.ClientZoneJobs
{
    /// <summary>
    /// Restarts the drop-in effect for the pieces of layouts [startLayout, endLayout), e.g. the
    /// layouts a redo brought back. Pieces are laid out in layout order, so the first piece is
    /// found by skipping the pieces of the layouts before startLayout.
    /// </summary>
    [BurstCompile]
    public struct ReDropInAssets : IJob
    {
        private NativeGreedyList<Placeable> _assetData;
        private NativeList<PlaceableLayout> _layouts;
        private int _startLayout;
        private int _endLayout;
        private float _time;
        /// <summary>
        /// Several pieces can share a shader state slot, and the safety check is off for this
        /// array.
        /// </summary>
        [NativeDisableContainerSafetyRestriction]
        private NativeArray<ShaderState> _localShaderState;

        public static ReDropInAssets Create(NativeGreedyList<Placeable> assetData, NativeList<PlaceableLayout> layouts, int startLayout, int endLayout, float time, NativeArray<ShaderState> localShaderState)
        {
            return new ReDropInAssets
            {
                _assetData = assetData,
                _layouts = layouts,
                _startLayout = startLayout,
                _endLayout = endLayout,
                _time = time,
                _localShaderState = localShaderState
            };
        }

        public void Execute()
        {
            var sg = new ShaderState.StateGen(_time);

            var assetIndex = 0;
            for (var li = 0; li < _startLayout; ++li)
            {
                assetIndex += _layouts[li].AssetCount;
            }

            for (var li = _startLayout; li < _endLayout; ++li)
            {
                var count = _layouts[li].AssetCount;
                for (var ai = 0; ai < count; ++ai, ++assetIndex)
                {
                    _localShaderState[_assetData[assetIndex].ShaderStateId] = sg.Gen(assetIndex);
                }
            }
        }
    }
}
