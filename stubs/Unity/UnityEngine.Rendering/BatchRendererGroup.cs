// Stand-in for UnityEngine.Rendering.BatchRendererGroup (engine rendering): keeps each batch's instance
// matrices in real native memory (removing a batch moves the last one into its place); draws nothing, so
// the culling callback is kept but never called.
using System;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;

namespace UnityEngine.Rendering
{
    public class BatchRendererGroup : IDisposable
    {
        public delegate JobHandle OnPerformCulling(BatchRendererGroup rendererGroup, BatchCullingContext cullingContext);

        readonly OnPerformCulling m_Culling;
        readonly List<NativeArray<Matrix4x4>> m_Matrices = new List<NativeArray<Matrix4x4>>();

        public BatchRendererGroup(OnPerformCulling cullingCallback)
        {
            m_Culling = cullingCallback;
        }

        public int GetNumBatches() => m_Matrices.Count;

        public int AddBatch(Mesh mesh, int subMeshIndex, Material material, int layer, ShadowCastingMode castShadows,
            bool receiveShadows, bool invertCulling, Bounds bounds, int instanceCount)
            => AddBatch(mesh, subMeshIndex, material, layer, castShadows, receiveShadows, invertCulling, bounds, instanceCount, null, null);

        /// <summary>The new batch's index; its matrices start zeroed.</summary>
        public int AddBatch(Mesh mesh, int subMeshIndex, Material material, int layer, ShadowCastingMode castShadows,
            bool receiveShadows, bool invertCulling, Bounds bounds, int instanceCount, MaterialPropertyBlock customProps,
            GameObject associatedSceneObject)
        {
            m_Matrices.Add(new NativeArray<Matrix4x4>(instanceCount, Allocator.Persistent));
            return m_Matrices.Count - 1;
        }

        /// <summary>The last batch takes the removed one's index.</summary>
        public void RemoveBatch(int index)
        {
            m_Matrices[index].Dispose();
            int last = m_Matrices.Count - 1;
            m_Matrices[index] = m_Matrices[last];
            m_Matrices.RemoveAt(last);
        }

        public NativeArray<Matrix4x4> GetBatchMatrices(int batchIndex) => m_Matrices[batchIndex];

        /// <summary>A new instance count gives the batch new matrices, keeping the ones that still fit.</summary>
        public void SetInstancingData(int batchIndex, int instanceCount, MaterialPropertyBlock customProps)
        {
            var old = m_Matrices[batchIndex];
            if (old.Length == instanceCount) return;
            var matrices = new NativeArray<Matrix4x4>(instanceCount, Allocator.Persistent);
            NativeArray<Matrix4x4>.Copy(old, matrices, Math.Min(old.Length, instanceCount));
            old.Dispose();
            m_Matrices[batchIndex] = matrices;
        }

        public void Dispose()
        {
            foreach (var matrices in m_Matrices) matrices.Dispose();
            m_Matrices.Clear();
        }
    }
}
