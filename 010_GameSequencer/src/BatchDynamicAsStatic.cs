/*
 * Computes a world matrix for every renderer of the dynamic sub assets in each placed asset and
 * writes it into a shared matrix array, as a Burst-compiled job. Execute walks placeables, then
 * each placed asset, then each local asset record of that placeable, chaining script, local asset
 * and sub asset transforms. DynamicBatchHelpers.FindMeshRendererOffsetIndex maps a renderer index
 * to an entry of the intermediate batch info, whose Offset picks the output slot. Each used entry
 * is then replaced by its Increment result, so that array is both read and advanced as the job
 * runs.
 */
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using Spaghet.VM;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

[BurstCompile]
public struct BatchDynamicAsStatic : IJob
{
    [ReadOnly]
    private NativeArray<DynamicPlaceableRoot>                   _dynamicPlaceables;
    /// <summary>
    /// Indexed in step with _dynamicPlaceables: entry i is the key for root i in _placeableInfoMap
    /// and the placeable data lookup, so it must be at least as long.
    /// </summary>
    [ReadOnly]
    private NativeArray<NGuid>                                  _dynamicPlaceablesIds;
    /// <summary>
    /// Not read-only, because Execute writes each entry it uses back after calling Increment, so
    /// its contents change during the job.
    /// </summary>
    private NativeArray<DynamicMeshRendererBatchInfo>           _dynamicMeshRendererIntermediateInfo;
    [ReadOnly]
    private NativeList<PlaceableLocalAssetData>                 _placeableAssetInfo;
    [ReadOnly]
    private NativeHashMap<NGuid, PlaceableLoadState>            _placeableInfoMap;
    [ReadOnly]
    private NativeHashMap<NGuid, BlobView<PlaceableData>>  _placeablesData;
    /// <summary>
    /// Safety checks are off because slots are chosen by each info entry's Offset, not by loop
    /// index.
    /// </summary>
    [NativeDisableContainerSafetyRestriction]
    private NativeArray<float4x4> _matrices;

    public static BatchDynamicAsStatic Create(NativeArray<DynamicPlaceableRoot>                 dynamicPlaceables,
                                              NativeArray<NGuid>                                dynamicPlaceablesIds,
                                              NativeArray<DynamicMeshRendererBatchInfo>         dynamicMeshRendererIntermediateOffsets,
                                              NativeList<PlaceableLocalAssetData>               placeableAssetInfo,
                                              NativeHashMap<NGuid, PlaceableLoadState>          placeableInfoMap,
                                              NativeArray<float4x4>                             matrices)
    {
        // _placeablesData is not a parameter; it is taken from AssetDb.Placeables when the job is
        // created.
        return new BatchDynamicAsStatic
        {
            _dynamicPlaceables                  = dynamicPlaceables,
            _dynamicPlaceablesIds               = dynamicPlaceablesIds,
            _dynamicMeshRendererIntermediateInfo= dynamicMeshRendererIntermediateOffsets,
            _placeableAssetInfo                 = placeableAssetInfo,
            _placeableInfoMap                   = placeableInfoMap,
            _placeablesData                     = AssetDb.Placeables,
            _matrices                           = matrices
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
        // Scratch matrices for one local asset's sub assets, indexed by sub asset position so that
        // children can read their root's matrix.
        var tempMatrices = new NativeList<float4x4>(8, Allocator.Temp);

        int len1 = _dynamicPlaceables.Length;
        for(int i = 0; i < len1; i++)
        {
            var ph = _dynamicPlaceables[i].GetAssets();
            var placeableId = _dynamicPlaceablesIds[i];
            
            int len2 = ph.Length;

            // Every placeable id must already have a load state entry in this map.
            var index = _placeableInfoMap[placeableId].Index;

            /// placeable info pulled for every placeable, yes, but note all assets in a placeable share an index

            var lads = index.GetView(_placeableAssetInfo);

            for(int j = 0; j < len2; j++)
            {
                ref readonly var p = ref ph[j];

                /// these have to be recalculated every placeable because they are specific to the SCP within this placeable

                DataModel.BatchJobHelpers.TryFetchPlaceableDataAndCalcLocalOffsetIfIsProp(
                    in _placeablesData,
                    placeableId,
                    out bool isProp,
                    out float3 localFloorOffset,
                    out BlobView<PlaceableData> placeableData
                );

                /// these have to be recalculated every placeable because they are specific to the SCP within this placeable

                DataModel.BatchJobHelpers.AssetDataToRigidTransform(
                    in p,
                    isProp,
                    localFloorOffset,
                    out RigidTransform scriptTransform,
                    out var dynSclSrcSelectionBounds
                );

                // Script-level transform with unit scale, built once per placed asset and reused
                // for every local asset and root sub asset beneath it.
                var cachedMatrixTRS = float4x4.TRS(scriptTransform.pos, scriptTransform.rot, new float3(1));

                // Reset for each placed asset, then recomputed for each local asset that has
                // dynamic sub assets.
                int rendererIdxBase = -1;

                foreach(var lad in lads)
                {
                    #region Mesh Renderers

                    // Transform of this local asset relative to the placeable root; it sits
                    // between the script matrix and the sub asset's own matrix.
                    var ladMatrixTRS = lad.CalcPlaceableLocalTransform();

                    ref var dynSubAssets = ref lad.Resources.DynamicSubAssets;

                    var len3 = dynSubAssets.Length;

                    if(len3 != 0)
                    {
                        // The list only grows: with 3 and then 5 sub assets it resizes to 5 and
                        // keeps that size for later, smaller sets. ResizeUninitialized leaves the
                        // new entries unset until they are written.
                        if(len3 > tempMatrices.Length)
                        {
                            tempMatrices.ResizeUninitialized(len3);
                        }
                        
                        {
                            /// find '-1' root sub asset index
                            /// find root renderer index
                            /// using to offset renderer indices later

                            for(int k = 0; k < len3; k++)
                            {
                                // The first sub asset whose renderer has an entry fixes the base,
                                // and later lookups start from it. If nothing matches, the base
                                // ends as -1.
                                rendererIdxBase = DynamicBatchHelpers.FindMeshRendererOffsetIndex(_dynamicMeshRendererIntermediateInfo, dynSubAssets[k].RendererIndex);
                                if(rendererIdxBase != -1) break;
                            }
                        }

                        for(int k = 0; k < len3; k++)
                        {
                            ref var dynSubAsset = ref dynSubAssets[k];

                            var position = dynSubAsset.Position;
                            var rotation = dynSubAsset.Rotation;
                            var scale    = dynSubAsset.Scale;

                            var localTRS = math.mul(dynSubAsset.TransformFromParentToRoot, float4x4.TRS(position, rotation, scale));

                            // Root sub assets (RootIndex -1) chain the script, local asset and sub
                            // asset matrices, and the others multiply by their root's matrix.
                            // tempMatrices is filled in order of k, so RootIndex must name an
                            // earlier sub asset of the same set for a written value to be read.
                            var newTRS = dynSubAsset.RootIndex == -1 ? math.mul(cachedMatrixTRS, math.mul(ladMatrixTRS, localTRS)) : math.mul(tempMatrices[dynSubAsset.RootIndex], localTRS);

                            tempMatrices[k] = newTRS;

                            /// local to script origin to ladRoot to asset local

                            int rendererIndex = dynSubAssets[k].RendererIndex;

                            // A sub asset with renderer -1 still stores its matrix for its
                            // children but writes nothing to _matrices.
                            if(rendererIndex != -1)
                            {
                                if(rendererIdxBase == -1)
                                {
                                    throw new System.Exception("Could not find base offset");
                                }
                                
                                // The search returns the first match at or after the base. With
                                // MeshRendererIndex values 4, 7, 4 and base 2, renderer 4 maps to
                                // entry 2, not 0.
                                int idx = DynamicBatchHelpers.FindMeshRendererOffsetIndex(_dynamicMeshRendererIntermediateInfo, rendererIndex, rendererIdxBase);

                                var idr = _dynamicMeshRendererIntermediateInfo[idx];

                                _matrices[idr.Offset]   = newTRS;

                                // Storing the incremented entry means the next use of this
                                // renderer's entry reads the updated value.
                                _dynamicMeshRendererIntermediateInfo[idx] = idr.Increment();
                            }
                        }
                    }
                    #endregion
                }
            }
        }
    }
}

public static class DynamicBatchHelpers
{
    /// <summary>
    /// Scans linearly from startFrom for the first entry whose MeshRendererIndex equals
    /// renderIndex. It returns -1 when renderIndex is -1 or when nothing matches. With values 3, 8,
    /// 3 and renderIndex 3, it returns 0 from start 0 and 2 from start 1.
    /// </summary>
    [BurstCompile]
    public static int FindMeshRendererOffsetIndex(NativeArray<DynamicMeshRendererBatchInfo> _dynamicMeshRendererIntermediateInfo, int renderIndex, int startFrom = 0)
    {
        if(renderIndex == -1) return -1;
        
        int len = _dynamicMeshRendererIntermediateInfo.Length;

        for(int l = startFrom; l < len; l++)
        {
            if(_dynamicMeshRendererIntermediateInfo[l].MeshRendererIndex == renderIndex)
            {
                return l;
            }
        }

        return -1;
    }
}
