/*
 * Gives one caller its own dense batch ids on top of a shared SharedBatchRenderer by keeping a map
 * from local id to master id. Each call translates the local id and forwards it to the master.
 * Removal swap-backs on either side are reported to the other through OnAdapterBatchMoved and
 * OnMasterBatchMoved, so both mappings stay consistent.
 */
using System;
using DataModel;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

public class SharedBatchRendererAdapter : IDisposable
{
    private readonly SharedBatchRenderer _batchRendererGroup;

    private NativeList<int> _localToMasterBatchIdMap;
    
    public SharedBatchRendererAdapter(SharedBatchRenderer batchRendererGroup)
    {
        _batchRendererGroup = batchRendererGroup;
        _localToMasterBatchIdMap = new NativeList<int>(32, Allocator.Persistent);
    }
    
    public void Dispose()
    {
        _localToMasterBatchIdMap.Dispose();
        _localToMasterBatchIdMap = default;
    }

    public int AddBatch(Mesh mesh, int subMeshIndex, Material material, int layer, ShadowCastingMode castShadows,
        bool receiveShadows, bool invertCulling, Bounds bounds, int instanceCount, MaterialPropertyBlock customProps,
        GameObject associatedSceneObject)
    {
        // Local ids are dense, so the next id is the current map length.
        var localId = _localToMasterBatchIdMap.Length;
        var masterId = _batchRendererGroup.AddBatch(mesh, subMeshIndex, material, layer, castShadows,
            receiveShadows, invertCulling, bounds, instanceCount, customProps, associatedSceneObject, this, localId);
        _localToMasterBatchIdMap.Add(masterId);
        return localId;
    }

    public void RemoveBatch(int batchId)
    {
        var masterBatchId = _localToMasterBatchIdMap[batchId];
        // The master is updated first; if its swap-back moves one of this adapter's batches,
        // OnMasterBatchMoved rewrites that entry before the local swap-back below.
        _batchRendererGroup.RemoveBatch(masterBatchId);
        _localToMasterBatchIdMap.RemoveAtSwapBack(batchId);
        // If a later entry was moved into batchId, the master records batchId as that batch's new
        // local id.
        if (batchId < _localToMasterBatchIdMap.Length)
        {
            _batchRendererGroup.OnAdapterBatchMoved(_localToMasterBatchIdMap[batchId], batchId);
        }
    }

    public void PushMetadataToBatches(ref TsBatchInfo batchInfo,
        NativeArray<Bounds> zoneBounds, NativeArray<ushort> hideVolumeMasks)
    {
        // Every batch in the info gets the same zone offset, so each one indexes the zone arrays
        // from the same base.
        var zoneOffset = batchInfo.ZoneWideDataOffset;
        var unityBatches = batchInfo.UnityBatchLength;
        for (int i = 0; i < unityBatches; i++)
        {
            var engineBatchId = batchInfo.GetUnityBatchId(i);
            var cullData = new SharedBatchRenderer.BatchCullData(zoneOffset, zoneBounds, hideVolumeMasks);
            _batchRendererGroup.PushMetadataToBatch(_localToMasterBatchIdMap[engineBatchId], ref cullData);
        }
    }

    public void OnMasterBatchMoved(int localId, int masterId) => _localToMasterBatchIdMap[localId] = masterId;

    public void SetInstancingData(int batchIndex, int instanceCount, MaterialPropertyBlock customProps)
    {
        _batchRendererGroup.SetInstancingData(_localToMasterBatchIdMap[batchIndex], instanceCount, customProps);
    }

    public NativeArray<Matrix4x4> GetBatchMatrices(int batchIndex)
    {
        return _batchRendererGroup.GetBatchMatrices(_localToMasterBatchIdMap[batchIndex]);
    }
}
