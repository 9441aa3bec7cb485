/*
 * Writes hide-volume bitmasks into per-placeable shader states. Both jobs delegate to
 * ApplyToAssetRange, which for each placeable in a range computes a mask from its selection bounds
 * against the hide volumes and stores it in the shader state indexed by the placeable's
 * ShaderStateId. ApplyHideVolumesJobForUnpresented covers the active placeables and first checks
 * that the zone's presenting flag agrees with the data, while ApplyHideVolumesJob2 covers the
 * list's full length.
 */
using System;
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace DataModel.ClientZoneJobs
{
	/// <summary>
    /// applies hide volume state for all Placeables of an unpresented zone
    /// while performing a history operation
	/// </summary>
	[BurstCompile]
	public struct ApplyHideVolumesJobForUnpresented : IJob
	{
        [ReadOnly] NativeArray<HideVolume> _hideVolumes;
        [ReadOnly] NativeGreedyList<Placeable> _assetData;
        
        float _time;

        /// <summary>
        /// Used only to compare against the first placeable's shader state id in Execute.
        /// </summary>
        bool _isPresenting;
        [NativeDisableContainerSafetyRestriction]
        NativeArray<ShaderState> _localShaderState;

        #region Factory Method

        public static ApplyHideVolumesJobForUnpresented Create(
            NativeGreedyList<Placeable> assetData,
            NativeArray<HideVolume> hideVolumes,
            float time,

            bool isPresenting, NativeArray<ShaderState> localShaderState
            )
		{
            return new ApplyHideVolumesJobForUnpresented
            {
                _assetData = assetData,
                _hideVolumes = hideVolumes,
                _localShaderState = localShaderState,
                _time = time,
                _isPresenting = isPresenting
            };
        }

        #endregion // Factory Method

        public void Execute()
        {
            // An empty list skips both the consistency check and the write pass.
            var totalLength = _assetData.ActiveLength;
        
            if (totalLength > 0)
            {
                // the presentation state of the first asset must match the
                // presentation state of the zone.

                var online = _assetData[0].ShaderStateId != 0;

                if (_isPresenting)
                {
                    if(!online)
                        throw new Exception("Undo of unpresented data into presented zone");
                }
                else
                {
                    if(online)
                        throw new Exception("Undo of presented data into unpresented zone");
                }


                // Start 0 with the active length covers every active placeable and nothing past
                // the active end.
                ApplyHideVolumesJobHelpers.ApplyToAssetRange(_localShaderState, _hideVolumes, 
                    _assetData.ActiveAsArray(), _time, 0, totalLength);
            }
        }
	}

    /// <summary>
    /// applies hide volume state for all Placeables in the full asset data
    /// </summary>
	[BurstCompile]
    public struct ApplyHideVolumesJob2 : IJob
    {
        [ReadOnly] NativeArray<HideVolume> _hideVolumes;
        [ReadOnly] NativeGreedyList<Placeable> _assetData;
        
        float _time;

        [NativeDisableContainerSafetyRestriction]
        NativeArray<ShaderState> _localShaderState;
        
        #region Factory Method

        public static ApplyHideVolumesJob2 Create(
            NativeGreedyList<Placeable> assetData,
            NativeArray<HideVolume> hideVolumes,
            float time,

            NativeArray<ShaderState> localShaderState
            )
		{
            return new ApplyHideVolumesJob2
            {
                _assetData = assetData,
                _hideVolumes = hideVolumes,
                _localShaderState = localShaderState,
                _time = time
            };
        }

        #endregion // Factory Method

        /// <summary>
        /// There is no presentation check and no empty guard here; a full length of zero simply
        /// makes the range empty.
        /// </summary>
        public void Execute()
        {
            // Warning, the shader state is assumed to have been initialized for all
            // shader state ids accounted within the asset data.

            ApplyHideVolumesJobHelpers.ApplyToAssetRange(_localShaderState, _hideVolumes,
                _assetData.FullAsArray(), _time, 0, _assetData.FullLength);
        }
    }

    public static class ApplyHideVolumesJobHelpers
    {
        /// <summary>
        /// Processes indices start through start + count - 1, so start 10 and count 6 cover 10 to
        /// 15, and a count of 0 does nothing. Every ShaderStateId in the range must be a valid
        /// index into localShaderState.
        /// </summary>
        public static void ApplyToAssetRange(
            NativeArray<ShaderState> localShaderState,
            NativeArray<HideVolume> hideVolumes,
            NativeArray<Placeable> assetData, 
            float time, 
            int start,
            int count)
        {
            var limit = start + count;
            for (var i = start; i < limit; i++)
            {
                ref var placeable = ref assetData.ElementReadOnlyRef(i);

                // compute bit mask for shader state
                var hideMask = AssetHelperTasks.ComputeHideMask(hideVolumes, placeable.SelectionBounds);

                // lookup shader state
                var stateId = placeable.ShaderStateId;

                ref var state = ref localShaderState.ElementRef(stateId);

                // write state if needed
                if(state.HideVolumeState != hideMask)
                    state.HideVolumeState = hideMask;
            }
        }
    }
}
