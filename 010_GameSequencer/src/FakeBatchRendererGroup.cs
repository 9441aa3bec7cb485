/*
 * Keeps a list of draw batches, each pairing a mesh, material and render settings with its own
 * persistent matrix array sized by the instance count given at creation. Batch ids are list
 * positions: AddBatch appends, RemoveBatch swaps the last batch into the freed slot, and the other
 * methods index by id. Dispose frees every batch's matrices and empties the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Collections;
using System;

public class FakeBatchRendererGroup : IDisposable 
{
    /// <summary>
    /// A batch id is its index in this list, so ids hold only until a removal.
    /// </summary>
    readonly List<FakeBatch> _batches = new List<FakeBatch>(20);

    class FakeBatch : IDisposable 
	{
		public Mesh                 Mesh;
		public int                  SubMeshIndex;
		public Material             Material;
		public int                  Layer;
		public ShadowCastingMode    CastShadows;
		public bool                 ReceiveShadows;
		public bool                 InvertCulling;
		public Bounds               Bounds;
		public int                  InstanceCount;
		public MaterialPropertyBlock CustomProps;
		public GameObject           AssociatedSceneObject;
        public NativeArray<Matrix4x4> Matrices;

        public FakeBatch(Mesh mesh, int subMeshIndex, Material material, int layer, ShadowCastingMode castShadows, bool receiveShadows,
            bool invertCulling, Bounds bounds, int instanceCount, MaterialPropertyBlock customProps, GameObject associatedSceneObject)
        {
            Mesh                    = mesh;
            SubMeshIndex            = subMeshIndex;
            Material                = material;
            Layer                   = layer;
            CastShadows             = castShadows;
            ReceiveShadows          = receiveShadows;
            InvertCulling           = invertCulling;
            Bounds                  = bounds;
            InstanceCount           = instanceCount;
            CustomProps             = customProps;
            AssociatedSceneObject   = associatedSceneObject;
            // Zero-filled and persistent until Dispose. Its length stays instanceCount even if
            // SetInstancingData later changes InstanceCount.
            Matrices                = new NativeArray<Matrix4x4>(instanceCount, Allocator.Persistent, NativeArrayOptions.ClearMemory);
        }

        public void Dispose()
        {
            Matrices.Dispose();
        }
    }

    public void Dispose()
    {
        foreach(var batch in _batches)
        {
            batch.Dispose();
        }
        // Once cleared, the group is empty and AddBatch numbers ids from 0 again.
        _batches.Clear();
    }

    public int AddBatch(Mesh mesh, int subMeshIndex, Material material, int layer, ShadowCastingMode castShadows,
                bool receiveShadows, bool invertCulling, Bounds bounds, int instanceCount,
                MaterialPropertyBlock customProps, GameObject associatedSceneObject)
    {
        // The id is the count before adding, so the third batch gets 2.
        int id = _batches.Count;
        _batches.Add(new FakeBatch(mesh, subMeshIndex, material, layer, castShadows,
                receiveShadows, invertCulling, bounds, instanceCount, customProps, associatedSceneObject));
        return id;
    }

    public void RemoveBatch(int batchId)
    {
        // The last batch moves into the removed slot, so its ID changes to batchId. The removed
        // batch's matrices are disposed here.
        _batches[batchId].Dispose();
        _batches.RemoveAtSwapBack(batchId);
    }

    public void SetInstancingData(int batchIndex, int instanceCount, MaterialPropertyBlock customProps)
    {
        // FakeBatch is a class, so setting fields on this local changes the stored batch. Matrices
        // is not reallocated for the new count.
        var batch           = _batches[batchIndex];
        batch.InstanceCount = instanceCount;
        batch.CustomProps   = customProps;
    }

    public NativeArray<Matrix4x4> GetBatchMatrices(int batchIndex)
    {
        // The returned array shares the batch's memory, so writes land in the batch. It becomes
        // invalid once that batch is removed or the group is disposed.
        return _batches[batchIndex].Matrices;
    }
}
