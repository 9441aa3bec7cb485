using System;
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace DataModel.ClientZoneJobs
{
    /// <summary>
    /// Job that writes the world-space static lights of every placed piece with lights into the
    /// render and GPU light buffers, and records each piece's light range in its shader state.
    /// </summary>
    [BurstCompile]
    public struct WriteStaticLightsToBatch : IJob
    {
        public static WriteStaticLightsToBatch Create(
            NativeArray<Placeable> transforms,
            NativeArray<PlaceableLayout> layouts,
            NativeList<PlaceableLocalAssetData> placeableAssetInfo,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
            NativeHashMap<NGuid, int> placeablesWithLights,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeableDb,
            int gpuLightOffset,
            NativeList<PlaceableLightManager.LightSet.LightLayout> localLightLayouts,
            
            PlaceableLightManager.LightSet lightSet,
            NativeArray<ShaderState> shaderState)
        {
            return new WriteStaticLightsToBatch()
            {
                _placeables = transforms,
                _layouts = layouts,
                _placeableAssetInfo = placeableAssetInfo,
                _placeableInfoMap = placeableInfoMap,
                _localLightLayouts = localLightLayouts,

                _placeablesWithLights = placeablesWithLights,
                _placeableDb = placeableDb,
                _gpuLightOffset = gpuLightOffset,

                _staticLightRenderData = lightSet.StaticLightRenderData,
                _staticLightGpuData = lightSet.StaticLightGpuData,
                _staticLightGpuSection = lightSet.StaticLightGpuSection,
                
                _shaderState = shaderState,
            };
        }
        
        [ReadOnly] 
        private NativeArray<Placeable> _placeables;

        [ReadOnly] 
        private NativeArray<PlaceableLayout> _layouts;

        /// <summary>
        /// Used to find information that would normally be contained in PlaceableLoadState that is not available
        /// in a burst function.
        /// </summary>
        [ReadOnly] 
        private NativeList<PlaceableLocalAssetData> _placeableAssetInfo;
        [ReadOnly] 
        private NativeHashMap<NGuid, PlaceableLoadState> _placeableInfoMap;

        /// <summary>
        /// Layouts we care about for this zone.
        /// </summary>
        [ReadOnly] 
        private NativeHashMap<NGuid, int> _placeablesWithLights;
        
        /// <summary>
        /// Placeables we care about, that contain the data we need
        /// </summary>
        [ReadOnly] 
        private NativeHashMap<NGuid, BlobView<PlaceableData>> _placeableDb;
        
        /// <summary>
        /// The size of any existing block of lights stored in the statick batch.
        /// </summary>
        [ReadOnly] 
        private int _gpuLightOffset;
        
        /// <summary>
        /// The offsets into both the render data and the gpu data regions for placeables.
        /// </summary>
        private NativeList<PlaceableLightManager.LightSet.LightLayout> _localLightLayouts;

        /// <summary>
        /// For each placeable transform, where is the total number of lights it has? (We could alternatively index into prototypes but we use this for data compactness)
        /// </summary>
        [NativeDisableContainerSafetyRestriction] 
        private NativeList<PlaceableLightManager.TsLightRenderData> _staticLightRenderData;
        [NativeDisableContainerSafetyRestriction] 
        private NativeList<TsLight.GpuData> _staticLightGpuData;
        
        private GpuLightBuffer.Section _staticLightGpuSection;

        // -- ShaderState for updating the actual indices into the _staticLight buffers
        [NativeDisableContainerSafetyRestriction] 
        private NativeArray<ShaderState> _shaderState;

        public void Execute()
        {
            // Running GPU light count for the zone. It starts after the lights already held in the
            // static batch.
            int gpuLights = _gpuLightOffset; // Start at the offset into the GPU section we currently place static batch lights AFTER

            // Visit each placeable layout; if not has lights, skip it
            int layoutCount = _layouts.Length;
            int index = 0;
            for (int l = 0; l < layoutCount; l++)
            { 
                ref PlaceableLayout layout = ref _layouts.ElementReadOnlyRef(l);
                ushort count = layout.AssetCount;
                    
                if (layout.IsDisabled || !_placeablesWithLights.ContainsKey(layout.AssetId))
                {
                    // The index is still moved past pieces with no lights, or of a disabled
                    // layout (which the survey sizing the buffers leaves out), so that later
                    // layouts stay aligned.
                    index += count;
                }
                else
                {
                    if (_placeableDb.TryGetValue(layout.AssetId, out var blob))
                    {
                        BatchJobHelpers.CalcLocalOffsetIfIsProp(ref blob.Value, out var isProp, out var offsetFromLocal);
                    
                        var placeableInfo = _placeableInfoMap[layout.AssetId];
                        // Unregistered placeables have no asset data view, so writing stops with
                        // an error.
                        if(!placeableInfo.IsRegistered) throw new Exception("Unregistered placeable found when writing static lights");
                        AssetsDataView assetData =
                            placeableInfo.Index.GetView(_placeableAssetInfo);

                        // Compute info we need
                        int nTotalLights = 0;
                        // Lights per piece are the sum over all sub-assets of the placeable, counting
                        // lights that have a local layout entry. Sub-assets with 2 and 3 lights give 5.
                        for (int i = 0; i < assetData.Length; i++)
                        {
                            PlaceableLocalAssetData item = assetData[i];
                            ref BlobArray<TsStaticLightInfo> infos = ref item.Resources.StaticLightsInfo;
                            for (int s = 0; s < infos.Length; s++)
                            {
                                if (IndexOfLightLayout(_localLightLayouts, infos[s].LightPrototypeIndex) != -1)
                                    nTotalLights++;
                            }
                        }

                        // GPU lights are interleaved by enabled piece: the k-th one's lights start
                        // at k times the stride past the layout's base.
                        int gpuStride = nTotalLights;

                        int layoutStart = index;
                        int layoutEnd = layoutStart + count;
                        
                        int gpuLightsAlreadyWritten = gpuLights;
                        {
                            for (int i = layoutStart; i < layoutEnd; i++)
                            {
                                ref var item = ref _placeables.ElementReadOnlyRef(i);
                                // Disabled pieces get no block, as the survey that sizes the
                                // buffers counts enabled pieces only.
                                if (item.DisabledBy.IsSet) continue;
                                
                                // Each piece records its first GPU light and its light count. The
                                // count is cast to a byte, so more than 255 lights per piece wrap.
                                ShaderState.SetStaticLightState(ref _shaderState.ElementRef(item.ShaderStateId), (uint)(_staticLightGpuSection.Index + gpuLightsAlreadyWritten), (byte)nTotalLights);
                                // The first enabled piece starts at the base, the next at base +
                                // stride, and so on.
                                gpuLightsAlreadyWritten += gpuStride;
                            }
                        }
                        
                        // Process all assetdata blobs, looking for ones with nonzero lights
                        int gpuLightsWrittenForLayout = 0;
                        // For each assetData - all will index the same placeable
                        for (int ad = 0; ad < assetData.Length; ad++)
                        {
                            // For each asset info in the layout - each corresponds to a prefab under the prefab
                            PlaceableLocalAssetData prefabInLayout = assetData[ad];
                            
                            if(prefabInLayout.Resources.StaticLightCounts.Length == 0) continue; // Skip - no lights
                            
                            RigidTransform placeableLocalRigidTransform = prefabInLayout.PlaceableLocalRigidTransform;

                            ref BlobArray<TsStaticLightInfo> staticLights = ref prefabInLayout.Resources.StaticLightsInfo;
                            int count1 = staticLights.Length;
                            
                            // For each light in prefabInLayout.Resources.StaticLightsInfo...
                            for (int p = 0; p < count1; p++)
                            {
                                ref var sl = ref staticLights[p];
                                
                                // Lights whose prototype has no local layout entry are skipped,
                                // with no render or GPU data written for them.
                                int localLightLayout = IndexOfLightLayout(_localLightLayouts, sl.LightPrototypeIndex);

                                if (localLightLayout == -1) continue;
                                
                                // Light-to-root transform composed with the sub-asset's offset
                                // inside the placeable.
                                RigidTransform transformFromRootTransform = math.mul(placeableLocalRigidTransform,
                                    sl.TransformFromRoot);

                                var color = sl.LightColorAndIntensity;
                                var lightKind = sl.Kind;
                                var range = sl.Range;
                                var spotAngle = sl.SpotAngle;
                                
                                ref var layoutStartEnd = ref _localLightLayouts.ElementRef(localLightLayout);
                                
                                int startOffset = layoutStartEnd.StartIndex;
                                int startOffsetCount = 0;

                                // This light's slot inside each piece's block. Adding gpuStride
                                // per piece moves to the same slot of the next piece.
                                int gpuCount = gpuLights + gpuLightsWrittenForLayout;
                                for (int t = layoutStart; t < layoutEnd; t++)
                                {
                                    ref var d = ref _placeables.ElementReadOnlyRef(t);
                                    // Disabled pieces are skipped; they have no block, so gpuCount
                                    // stays for the next piece.
                                    if (d.DisabledBy.IsSet) continue;
                                    
                                    var layoutEuler = AssetMath.DecodeAngleToQuaternion(d.Rotation);
                                    BatchJobHelpers.AssetDataToRigidTransform(ref d, isProp, offsetFromLocal, out var transformInWorldSpace, out var _);

                                    // Concatenate both rigid transforms
                                    var staticLightTransformInWorldSpace = math.mul(transformInWorldSpace, transformFromRootTransform);

                                    // This writes the render data and the gpu data
                                    int renderDataWriteIndex = startOffset;
                                    
                                    // Only point and spot lights are supported. Any other kind
                                    // throws.
                                    _staticLightRenderData[renderDataWriteIndex] = lightKind switch
                                    {
                                        TsLight.LightKind.Point => 
                                            PlaceableLightManager.TsLightRenderData.CreateForPointLight(staticLightTransformInWorldSpace, range, color),
                                        TsLight.LightKind.Spot => 
                                            PlaceableLightManager.TsLightRenderData.CreateForSpotLight(staticLightTransformInWorldSpace, range, spotAngle, color),
                                        _ => throw new Exception()
                                    };

                                    int gpuWriteIndex = gpuCount;
                                    _staticLightGpuData[gpuWriteIndex] = new TsLight.GpuData(color, staticLightTransformInWorldSpace.pos, range);
                                    
                                    startOffset++;
                                    startOffsetCount = startOffsetCount + 1;
                                    gpuCount += gpuStride;
                                }

                                // The layout's write cursor moves on only by the pieces actually
                                // written, so the next layout with this prototype appends after
                                // them.
                                layoutStartEnd.Advance(startOffsetCount);

                                // Counts lights that had a layout entry. Together with gpuCount
                                // this gives the slot index within a piece's block.
                                gpuLightsWrittenForLayout++;
                            }
                        }

                        index += count;
                        // The total moves on past the blocks given to the enabled pieces above.
                        gpuLights = gpuLightsAlreadyWritten;
                    }
                    else index += count;
                }
            }
        }
        
        /// <summary>
        /// Linear search over the local light layouts that returns the first entry for this
        /// prototype, or -1 when there is none.
        /// </summary>
        private static int IndexOfLightLayout(NativeList<PlaceableLightManager.LightSet.LightLayout> lightLayouts, int lightKindId)
        {
            for (int i = 0; i < lightLayouts.Length; i++)
            {
                if (lightLayouts[i].LightKind == lightKindId)
                    return i;
            }
            return -1;
        }
    }
}
