using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;

namespace DataModel.ClientZoneJobs
{
    /// <summary>
    /// Job that starts or reverses the highlight animation for pieces near the search bounds,
    /// according to whether they overlap the new bounds.
    /// </summary>
    [BurstCompile]
    public struct UpdateHighlightJob : IJob
    {
        /// <summary>
        /// <c>PlaceableTransform</c>'s that are currently placed in the world, for which we'll check for intersections
        /// </summary>
        private NativeGreedyList<Placeable> _assetData;
        
        /// <summary>
        /// used for determining which placeables should not be highlighted. Recommend setting to some infinitesimal size
        /// </summary>
        private Bounds _searchBounds;

        /// <summary>
        /// <c>Bounds</c> that determine whether this <b>should</b> have a vfx associated with DropIn. Note: This does not
        /// imply that the transform is associated with the drop in transforms. That fact should be used to update the
        /// bounds of the system earlier.
        /// </summary>
        private Bounds _newBounds;

        private float _time;

        /// <summary>
        /// The VFX state for this unit.
        /// </summary>
        [NativeDisableContainerSafetyRestriction] 
        private NativeArray<ShaderState> _localShaderState;


        public static UpdateHighlightJob Create(
            NativeGreedyList<Placeable> assetData, Bounds searchBounds,
            Bounds newBounds, float time,
            NativeArray<ShaderState> localShaderState)
        {
            return new UpdateHighlightJob()
            {
                _assetData = assetData,
                _searchBounds = searchBounds,
                _newBounds = newBounds,
                _localShaderState = localShaderState,
                _time = time,
            };
        }
        
        public void Execute()
        {
            int length = _assetData.ActiveLength;

            for (int i = 0; i < length; i++)
            {
                // Does it intersect?
                if (_assetData[i].SelectionBounds.Intersects(_searchBounds))
                {
                    // Index into VFX state.
                    int vfxId = _assetData[i].ShaderStateId;
                    // The shader state id must be a valid index into the local shader state array.
                    ref ShaderState shaderState = ref _localShaderState.ElementRef(vfxId);

                    // Should I enter / exit drop in state?
                    if (shaderState.DropInDirectionIsIn)
                    {
                        bool newHighlightBasedOnBounds = _assetData[i].SelectionBounds.Intersects(_newBounds);
                        // The animation is only triggered when the highlight changes, so it does
                        // not restart every frame.
                        if (newHighlightBasedOnBounds != shaderState.IsHighlighted)
                        {
                            ShaderState.AdditiveDirection intoPermit = newHighlightBasedOnBounds ?  ShaderState.AdditiveDirection.In :  ShaderState.AdditiveDirection.Out;
                            ShaderState.UpdateAdditiveState(ref shaderState, _time, ShaderState.AdditiveAnimationKind.Highlight, intoPermit);
                        }
                    }
                }
            }
        }
    }
}
