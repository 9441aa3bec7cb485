/*
 * Holds a scheduled job plus the buffers it fills, and turns its results into draw commands once
 * Complete is called. Complete waits for the job, then for each result slot records draws of that
 * slot's mesh and submesh, using the first totals-count matrices of the matching batch array.
 * Afterwards it disposes the two native arrays it was given.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace DataModel
{
	public readonly struct PushIntoCommandBufferJobHandle
	{
		public readonly bool IsCreated;

		private readonly Unity.Collections.NativeArray<int> _perResultMeshRendererIndices;
		
		private readonly Unity.Jobs.JobHandle _jobHandle;

		private readonly Unity.Collections.NativeArray<int> _totals;
		
		private readonly List<TemporaryBatchArray> _tmpBatchArrays;

		private readonly CommandBuffer _cmdBuffer;

		private readonly Material _mat;
		
		public PushIntoCommandBufferJobHandle(Unity.Collections.NativeArray<int> perResultMeshRendererIndices, Unity.Jobs.JobHandle jobHandle, Unity.Collections.NativeArray<int> totals, List<TemporaryBatchArray> tmpBatchArrays, CommandBuffer cmdBuffer, Material mat)
		{
			this._perResultMeshRendererIndices = perResultMeshRendererIndices;
			this._jobHandle = jobHandle;
			this._totals = totals;
			this._tmpBatchArrays = tmpBatchArrays;
			this._cmdBuffer = cmdBuffer;
			this._mat = mat;
			IsCreated = true;
		}

		public void Complete()
		{
			// A default-constructed struct has IsCreated false, so Complete returns before
			// touching its unset fields.
			if (!IsCreated)
			{
				return;
			}

			// The job must finish before its native arrays and batch arrays are read on the main
			// thread.
			_jobHandle.Complete();
			
			// Slot m pairs indices[m], totals[m] and batch array m; totals[m] = 3 draws the first
			// three matrices.
			var length = _totals.Length;
			for (int m = 0; m < length; m++)
			{
				AssetMeshRenderer mr = PlaceableManager.GetAssetMeshRendererByIndex(_perResultMeshRendererIndices[m]);
				if (_mat.enableInstancing)
				{
					_cmdBuffer.DrawMeshInstanced(mr.Mesh, mr.SubMeshIndex, _mat, -1, _tmpBatchArrays[m].AsManagedArray, _totals[m] );
				}
				else
				{
					var mArr = _tmpBatchArrays[m].AsManagedArray;
					var arrLen = _totals[m];
					// This path draws one mesh per filled element of the managed array, up to
					// totals[m].
					for (int i = 0; i < arrLen; i++)
					{
						_cmdBuffer.DrawMesh(mr.Mesh, mArr[i] , _mat, mr.SubMeshIndex, -1 );
					}
				}
			}
			// Only the native arrays are disposed here; the batch arrays, command buffer and
			// material stay with the caller.
			_perResultMeshRendererIndices.Dispose();
			_totals.Dispose();
		}
	}
}
