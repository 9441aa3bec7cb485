/*
 * Clears the disabling action on every layout. It then scans the active assets and regenerates the
 * shader state of each asset whose current state is dropping in, using a generator built from the
 * given time and the asset's index. Asset DisabledBy values are not touched.
 */
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace DataModel.ClientZoneJobs
{
    internal struct EnableAllWithDropInJob : IJob
    {
        private NativeGreedyList<Placeable> _assetData;
        private NativeList<PlaceableLayout> _layouts;
        /// <summary>
        /// The attribute switches off the container safety checks for this array, so the job may
        /// read and write it without those checks.
        /// </summary>
        [NativeDisableContainerSafetyRestriction]
        private NativeArray<ShaderState> _localShaderState;
        private float _time;

        public static EnableAllWithDropInJob Create(NativeGreedyList<Placeable> assetData, NativeList<PlaceableLayout> layouts, NativeArray<ShaderState> localShaderState, float time)
        {
            return new EnableAllWithDropInJob()
            {
                _assetData = assetData,
                _layouts = layouts,
                _localShaderState = localShaderState,
                _time = time
            };
        }

        public void Execute()
        {
            var sg = new ShaderState.StateGen(_time);

            var numLayouts = _layouts.Length;
            for (int i = 0; i < numLayouts; ++i)
            {
                _layouts.ElementRef(i).DisabledBy = default;
            }

            var numAssets = _assetData.ActiveLength;
            for (var i = 0; i < numAssets; ++i)
            {
                var shaderStateId = _assetData[i].ShaderStateId;
                if (_localShaderState.ElementRef(shaderStateId).DropInDirectionIsIn)
                {
                    _localShaderState[shaderStateId] = sg.Gen(i);
                }
            }
        }
    }
}
