/*
 * Writes the GPU identifier, world selection bounds and hide-volume mask into every renderer slot
 * of dynamic placed assets. It also records each asset's slice of the dynamic light buffer in its
 * shader state, as a Burst-compiled job. Execute walks placeables, placed assets and the local
 * asset records reached through each asset's script state. Slots come from the intermediate batch
 * info through DynamicBatchHelpers.FindMeshRendererOffsetIndex, and each used entry is replaced by
 * its Increment result. Light buffer indices run as one counter across the whole pass.
 */
using Bounce.Unmanaged;
using DataModel;
using Spaghet.VM;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

[BurstCompile]
public struct WriteUnchangingComponentsOfDynamics : IJob
{
    [ReadOnly]
    private NativeArray<DynamicPlaceableRoot>                   _dynamicPlaceables;
    /// <summary>
    /// Written back after every use, so its entries change during the job.
    /// </summary>
    private NativeArray<DynamicMeshRendererBatchInfo>           _dynamicMeshRendererIntermediateInfo;
    [ReadOnly]
    private NativeList<PrivateState>                            _state;
    [ReadOnly]
    private NativeList<Bounce.TaleSpire.AssetManagement.PlaceableLocalAssetData>                _placeableAssetInfo;

    /// <summary>
    /// Only its Index is read, as the start of the running light buffer counter.
    /// </summary>
    private GpuLightBuffer.Section                              _lightBufferSection;

    /// <summary>
    /// Safety checks are off on the output arrays because slots are chosen by each entry's Offset,
    /// not by loop index.
    /// </summary>
    [NativeDisableContainerSafetyRestriction]
    private NativeArray<PlaceableGpuIdentifier>                 _identifiers;
    [NativeDisableContainerSafetyRestriction]
    private NativeArray<Bounds>                                 _bounds;
    [NativeDisableContainerSafetyRestriction]
    private NativeArray<ushort>                                 _dynamicVolumeMasks;
    [NativeDisableContainerSafetyRestriction]
    private NativeArray<ShaderState>                            _shaderState;

    public static WriteUnchangingComponentsOfDynamics Create(
        NativeArray<DynamicPlaceableRoot>                           dynamicPlaceables,
        NativeArray<DynamicMeshRendererBatchInfo>                   dynamicMeshRendererIntermediateOffsets,
        NativeList<PrivateState>                                    state,
        NativeList<Bounce.TaleSpire.AssetManagement.PlaceableLocalAssetData>                        placeableAssetInfo,
        NativeArray<ShaderState>                                    shaderState,
        PlaceableLightManager.LightSet                              lightSet,
        NativeArray<PlaceableGpuIdentifier>                         identifiers,
        NativeArray<Bounds>                                         bounds,
        NativeArray<ushort>                                         dynamicVolumeMasks
        )
    {
        return new WriteUnchangingComponentsOfDynamics
        {
            _dynamicPlaceables                  = dynamicPlaceables,
            _dynamicMeshRendererIntermediateInfo= dynamicMeshRendererIntermediateOffsets,
            _state                              = state,
            _placeableAssetInfo                 = placeableAssetInfo,
            _shaderState                        = shaderState,
            _lightBufferSection                 = lightSet.DynamicLightGpuSection,
            _identifiers                        = identifiers,
            _bounds                             = bounds,
            _dynamicVolumeMasks                 = dynamicVolumeMasks,
        };
    }

    private static readonly ScriptTransform _scriptTransformClearValue = new ScriptTransform
    {
        Position            = default,
        EulerRotation       = default,
        Scale               = new float3(1),
        PositionSet         = false,
        EulerRotationSet    = false,
        ScaleSet            = false,
    };

    public void Execute()
    {
        // Running position in the light buffer. It advances by each local asset's light count in
        // iteration order, so the order of placeables and assets decides each asset's slice.
        int lightBufferIndex = _lightBufferSection.Index;

        int len1 = _dynamicPlaceables.Length;
        for(int i = 0; i < len1; i++)
        {
            var ph = _dynamicPlaceables[i].GetAssets();

            int len2 = ph.Length;

            for(int j = 0; j < len2; j++)
            {
                ref readonly var p = ref ph[j];

                // The same bounds, mask and identifier go to every renderer slot of this placed
                // asset.
                var worldSpaceSelectionBounds = p.SelectionBounds;

                // Read before this asset's light state is set on the same shader state entry
                // below.
                var shaderState = _shaderState.ElementReadOnlyRef(p.ShaderStateId).HideVolumeState;

                // removes issue where hidden objects would set shader state to not hidden after being set hidden, and visa versa
                ref var ps = ref _state.ElementReadOnlyRef(p.ScriptIndex);

                var gpuId = PlaceableGpuIdentifiers.Create(in p);

                // Local asset records are reached through the script state at ScriptIndex, not
                // through a placeable id.
                var viewIdx = ps.AssetsDataViewIndex;
                var ladArray = viewIdx.GetView(_placeableAssetInfo);

                int len3 = ladArray.Length;
                for(int k = 0; k < len3; k++)
                {
                    var lad = ladArray[k];

                    #region Mesh Renderers

                    ref var dynSubAssets = ref lad.Resources.DynamicSubAssets;
                    ref var meshIndices = ref lad.Resources.MeshSets;

                    var len4 = dynSubAssets.Length;

                    if(len4 != 0)
                    {
                        // Chosen per local asset as the first sub asset renderer that has an
                        // entry. Later searches start here, so they match entries at or after it.
                        int rendererIndexOffsetLocation = -1;

                        for(int l = 0; l < len4; l++)
                        {
                            rendererIndexOffsetLocation = DynamicBatchHelpers.FindMeshRendererOffsetIndex(_dynamicMeshRendererIntermediateInfo, dynSubAssets[l].RendererIndex);
                            if(rendererIndexOffsetLocation != -1) break;
                        }

                        /// write identifiers

                        for(int l = 0; l < len4; l++)
                        {
                            int rendererIndex = dynSubAssets[l].RendererIndex;

                            // Sub assets with no renderer (-1) take no slot.
                            if(rendererIndex != -1)
                            {
                                if(rendererIndexOffsetLocation == -1)
                                {
                                    throw new System.Exception("Could not find base offset");
                                }

                                int idx = DynamicBatchHelpers.FindMeshRendererOffsetIndex(_dynamicMeshRendererIntermediateInfo, rendererIndex, rendererIndexOffsetLocation);

                                var idr = _dynamicMeshRendererIntermediateInfo[idx];

                                _identifiers    [idr.Offset]   = gpuId;
                                _bounds         [idr.Offset]   = worldSpaceSelectionBounds;
                                _dynamicVolumeMasks[idr.Offset] = shaderState;

                                _dynamicMeshRendererIntermediateInfo[idx] = idr.Increment();
                            }
                        }

                        // Mesh set renderers are written only when a base was found; otherwise
                        // this local asset writes no mesh set slots.
                        if(rendererIndexOffsetLocation != -1)
                        {
                            /// write identifiers into mesh groupings

                            var len5 = meshIndices.Length;
                            for(int l = 0; l < len5; l++)
                            {
                                var mip = meshIndices[l];
                                ref var mri = ref mip.MeshRendererIndices;
                                
                                var len6 = mri.Length;
                                for(int m = 0; m < len6; m++)
                                {
                                    int rendererIndex = mri[m];
                                    // Each renderer listed in a mesh set takes a slot. A renderer
                                    // listed twice is looked up twice and reads the entry as
                                    // updated by the earlier write.
                                    int idx = DynamicBatchHelpers.FindMeshRendererOffsetIndex(_dynamicMeshRendererIntermediateInfo, rendererIndex, rendererIndexOffsetLocation);

                                    var idr = _dynamicMeshRendererIntermediateInfo[idx];

                                    _identifiers    [idr.Offset]    = gpuId;
                                    _bounds         [idr.Offset]    = worldSpaceSelectionBounds;
                                    _dynamicVolumeMasks[idr.Offset] = shaderState;

                                    _dynamicMeshRendererIntermediateInfo[idx] = idr.Increment();
                                }
                            }
                        }
                    }
                        
                    #endregion

                    #region Lights

                    var lightsLength = lad.Resources.DynamicLightsInfo.Length;

                    // Each local asset passes the current counter and its light count, so the same
                    // ShaderStateId is set once per local asset. With section Index 10 and counts
                    // of 2 then 3, the calls get 10 and 12, and the counter ends at 15.
                    DataModel.ShaderState.SetDynamicLightState(ref _shaderState.ElementRef(p.ShaderStateId), (uint)lightBufferIndex, (byte)lightsLength);

                    lightBufferIndex += lightsLength;

                    #endregion
                }
            }
        }
    }
}
