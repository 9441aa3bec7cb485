/*
 * Renders a copied set of placeables through a Unity BatchRendererGroup. Spawn converts the copied
 * assets and layouts into Placeable and PlaceableLayout arrays on a background job and requests
 * prototype loads for any assets not yet registered. Each UpdateTransform call rebuilds every
 * batch whenever the number of pending loads changes, then writes the stored local-space matrices,
 * multiplied by the given position and rotation, into the batches. Materialize builds one
 * TsSlabBatchInfo per mesh renderer, splits its instances across Unity batches of up to 500, fills
 * their matrices and keeps a copy in _untranslated. _previousJob chains this work, so culling,
 * Reset and Dispose wait for the last scheduled job.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Bounce;
using Bounce.BlobAssets;
using Bounce.ManagedCollections;
using Bounce.Singletons;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using static DataModel.AssetMath;

namespace DataModel
{
	/// <summary>
	/// Instances are created only through Spawn, and Dispose must be called to free the persistent
	/// native containers.
	/// </summary>
	public class SlabRenderer : IDisposable
	{
		/// <summary>
		/// Unity batch ids from this group index GetBatchMatrices, _untranslated and
		/// _unityBatchIdToTsBatchIndexLookup in step.
		/// </summary>
		private BatchRendererGroup _batchRendererGroup;
		/// <summary>
		/// Maps a mesh renderer index to its entry in _tsBatches, filled by GetTsBatch during each
		/// rebuild.
		/// </summary>
		private NativeHashMap <int, int> _meshRendererIndexToTsBatchIndexMap;
		/// <summary>
		/// Position in this list is the Unity batch id, and the value is the owning index in
		/// _tsBatches.
		/// </summary>
		private NativeList<int> _unityBatchIdToTsBatchIndexLookup;
		/// <summary>
		/// One entry per mesh renderer, each holding its Unity batch ids in a slice of
		/// _sharedBatchArrayData.
		/// </summary>
		private NativeList<TsSlabBatchInfo> _tsBatches;
		/// <summary>
		/// Backing store for every TsSlabBatchInfo's batch id slots, reallocated to the exact total
		/// length on each Materialize.
		/// </summary>
		private NativeArray<ushort> _sharedBatchArrayData;
		/// <summary>
		/// Local-space matrices per Unity batch, at the same index as the batch id and sized to
		/// that batch's instance count.
		/// </summary>
		private readonly List <NativeArray<Matrix4x4>> _untranslated = new List <NativeArray<Matrix4x4>>(10);
		private readonly List <WriteBatchTaskDescription> _tmpjobDescriptions = new List <WriteBatchTaskDescription>(20);
		/// <summary>
		/// Ids whose prototypes were requested but may not be registered yet; UpdateTransform trims
		/// it as loads finish.
		/// </summary>
		private readonly List <NGuid> _assetsToLoad = new List <NGuid>();
		/// <summary>
		/// Starts at -1, which no list count can equal, so the first UpdateTransform always
		/// materializes.
		/// </summary>
		private int _lastAssetsToLoadCount = -1;
		private NativeArray <PlaceableLayout> _layouts;
		private NativeArray<Placeable> _assets;
		/// <summary>
		/// The most recent scheduled work; it is completed before any container it touches is
		/// cleared, reused or disposed.
		/// </summary>
		private JobHandle _previousJob;

		private SlabRenderer()
		{
			
		}

		public static SlabRenderer Spawn(Copied copied)
		{
			var self = new SlabRenderer();
			self.Init(copied);
			return self;
		}

		/// <summary>
		/// Only assets missing from PlaceableManager are requested and queued, so an already loaded
		/// copy produces an empty _assetsToLoad.
		/// </summary>
		private void Init(Copied copied)
		{
			_batchRendererGroup = new BatchRendererGroup(CullingCallback);
			_meshRendererIndexToTsBatchIndexMap = new NativeHashMap <int, int>(10, Allocator.Persistent);
			_unityBatchIdToTsBatchIndexLookup = new NativeList<int>(10, Allocator.Persistent);
			_tsBatches = new NativeList<TsSlabBatchInfo>(32, Allocator.Persistent);
			var sharedLayout = copied.Layouts;
			
			for (var i = 0; i < copied.Layouts.Length; i++)
			{
				var assetId = sharedLayout[i].AssetId;
            
				if (PlaceableManager.PlaceableIsRegistered(assetId))
				{
					continue;
				}

				SimpleSingletonBehaviour<PlaceableManager>.Instance.LoadPlaceablePrototype(null, assetId);
				_assetsToLoad.Add(sharedLayout[i].AssetId);
			}

			_assets = new NativeArray<Placeable>(copied.Assets.Length, Allocator.Persistent);
			_layouts = new NativeArray <PlaceableLayout>(copied.Layouts.Length, Allocator.Persistent);
			// The conversion job is scheduled without dependencies; storing its handle makes the
			// first Materialize and Dispose wait for it.
			_previousJob = CopiedToFakeAssetData.Create(AssetDb.Placeables, copied.Assets, copied.Layouts, _assets, _layouts).Schedule();
		}

		public void Dispose()
		{
			// Completing first keeps running jobs from touching containers freed below; IsCreated
			// checks let the method skip containers that were never created.
			_previousJob.Complete();
			_batchRendererGroup?.Dispose();
			_batchRendererGroup = null;
			
			if (_meshRendererIndexToTsBatchIndexMap.IsCreated)
			{
				_meshRendererIndexToTsBatchIndexMap.Dispose();
				_meshRendererIndexToTsBatchIndexMap = default;
			}
			
			if (_unityBatchIdToTsBatchIndexLookup.IsCreated)
			{
				_unityBatchIdToTsBatchIndexLookup.Dispose();
				_unityBatchIdToTsBatchIndexLookup = default;
			}
			
			if (_sharedBatchArrayData.IsCreated)
			{
				_sharedBatchArrayData.Dispose();
				_sharedBatchArrayData = default;
			}
			
			if (_tsBatches.IsCreated)
			{
				_tsBatches.Dispose();
				_tsBatches = default;
			}
			if (_assets.IsCreated)
			{
				_assets.Dispose();
				_assets = default;
			}
			
			if (_layouts.IsCreated)
			{
				_layouts.Dispose();
				_layouts = default;
			}
			
			for (int i = 0, count = _untranslated.Count; i < count; i++)
			{
				_untranslated[i].Dispose();
			}

			_untranslated.Clear();
			Debug.Log("~~~ SlabRenderer has disposed");
		}
		
		private void Reset()
		{
			_previousJob.Complete();
			
			if (_batchRendererGroup != null)
			{
				// The count is read once, and index 0 is removed that many times, so the loop
				// empties the group however the remaining batches are renumbered.
				int batchCount = _batchRendererGroup.GetNumBatches();
				
				for (var i = 0; i < batchCount; i++)
				{
					_batchRendererGroup.RemoveBatch(/*batchIndex:*/ 0);
				}
			}
			
			_meshRendererIndexToTsBatchIndexMap.Clear();
			_unityBatchIdToTsBatchIndexLookup.Clear();
			_tsBatches.Clear();
			
			
			// These arrays are recreated by SetBatch on the next Materialize, one per new Unity
			// batch.
			for (int i = 0, count = _untranslated.Count; i < count; i++)
			{
				_untranslated[i].Dispose();
			}

			_untranslated.Clear();
		}

		public JobHandle UpdateTransform(float3 pos, quaternion rot)
		{
			// Only the tail is checked, so trimming stops at the last unregistered id: with [A, B]
			// where only B is registered, B is removed, A stays and the count drops from 2 to 1.
			while (_assetsToLoad.Count != 0 && PlaceableManager.PlaceableIsRegistered(_assetsToLoad[_assetsToLoad.Count - 1]))
			{
				_assetsToLoad.RemoveAtSwapBack(_assetsToLoad.Count - 1);
			}

			// Any change in the pending count triggers a full rebuild so newly loaded assets
			// appear; once the list is empty the count stays 0 and no further rebuilds happen.
			if (_lastAssetsToLoadCount != _assetsToLoad.Count)
			{
				Reset();
				Materialize(_previousJob);
				_lastAssetsToLoadCount = _assetsToLoad.Count;
			}

			var transform = Matrix4x4.TRS(pos, rot, Vector3.one);
			var batchCount = _untranslated.Count;
			using var jobConsolidator = new NativeList <JobHandle>(batchCount, Allocator.Temp);

			for (var i = 0; i < batchCount; i++)
			{
				// Index i names both the local matrix array and the Unity batch, which holds
				// because SetBatch adds them together.
				var handle = ApplyTransforms.Create(_untranslated[i], _batchRendererGroup.GetBatchMatrices(i), transform).Schedule();
				jobConsolidator.Add(handle);
			}

			// CullingCallback schedules its jobs after this handle, so culling runs after the
			// matrix writes.
			_previousJob = JobHandle.CombineDependencies(jobConsolidator);
			return _previousJob;
		}
		
		/// <summary>
		/// Adds the TsSlabBatchInfo for one mesh renderer and creates its Unity batches; the
		/// returned index is also stored in _meshRendererIndexToTsBatchIndexMap.
		/// </summary>
		private int GetTsBatch(NativeArray <ushort> sharedBatchArrayData, int batchArrayLen, int sharedDataOffset, int meshRendererIndex, RenderSummary subAssetSummary)
		{
			int tsBatchesCountBeforeAdding = _tsBatches.Length;
			_tsBatches.Add(new TsSlabBatchInfo(sharedBatchArrayData, batchArrayLen, sharedDataOffset, meshRendererIndex));
			ref var tsBatchInfo = ref _tsBatches.ElementRef(tsBatchesCountBeforeAdding);
			var assetMeshRendererInfo = PlaceableManager.GetAssetMeshRendererByIndex(meshRendererIndex);
			// If this yields 2 and 300, a 300-instance batch goes into slot 2 first, then
			// 500-instance batches into slots 1 and 0.
			TsBatchInfo.CalcBatchedIndex(subAssetSummary.Count, out int lastBatchDstIndex, out int lastBatchInstanceCount);
			
			if (lastBatchInstanceCount != 0)
			{
				SetBatch(ref tsBatchInfo, tsBatchesCountBeforeAdding, lastBatchDstIndex, assetMeshRendererInfo, lastBatchInstanceCount);
			}

			int firstBatchDstIndex = lastBatchDstIndex - 1;
			
			for (int i = 0; i < lastBatchDstIndex; i++)
			{
				SetBatch(ref tsBatchInfo, tsBatchesCountBeforeAdding, firstBatchDstIndex - i, assetMeshRendererInfo, 500);
			}

			// Materialize passes unique keys, so each mesh renderer gets one entry per rebuild.
			_meshRendererIndexToTsBatchIndexMap[meshRendererIndex] = tsBatchesCountBeforeAdding;
			return tsBatchesCountBeforeAdding;
		}

		private void SetBatch(ref TsSlabBatchInfo tsBatchInfo, int tsBatchIndex, int dstIndex, AssetMeshRenderer info, int instanceCount)
		{
			// The bounds form a fixed cube of side 10000 at the origin, and they are not
			// recomputed when UpdateTransform moves the instances.
			int unityBatchIdInt = _batchRendererGroup.AddBatch(info.Mesh, info.SubMeshIndex, info.Material, info.Layer, info.CastShadows, info.ReceiveShadows, false, new Bounds(Vector3.zero, 10000f * Vector3.one), instanceCount);
			_untranslated.Add(new NativeArray <Matrix4x4>(instanceCount, Allocator.Persistent));
			// Convert.ToUInt16 throws OverflowException if a batch id exceeds 65535.
			tsBatchInfo.SetUnityBatch(dstIndex, Convert.ToUInt16(unityBatchIdInt));
			// Appending here keeps the lookup's length equal to the number of Unity batches added
			// since the last Reset.
			_unityBatchIdToTsBatchIndexLookup.Add(tsBatchIndex);
		}

		/// <summary>
		/// Calls to this check are removed when DEBUG is undefined; it throws if a Unity batch id
		/// is not listed exactly once in its owner, or if a mapped TsSlabBatchInfo holds a
		/// different mesh renderer index.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		private void SanityCheck()
		{
			var unityBatchCount = _unityBatchIdToTsBatchIndexLookup.Length;

			for (int unityBatchId = 0; unityBatchId < unityBatchCount; unityBatchId++)
			{
				var tsBatchId = _unityBatchIdToTsBatchIndexLookup[unityBatchId];
				ref var tsBatchInfo = ref _tsBatches.ElementRef(tsBatchId);

				var foundCount = 0;

				for (int j = 0; j < tsBatchInfo.UnityBatchLength; j++)
				{
					if (tsBatchInfo.GetUnityBatchId(j) != unityBatchId)
					{
						continue;
					}

					foundCount++;
				}

				if (foundCount != 1)
				{
					throw new Exception("~E0");
				}
			}
			
			using var meshRendererIndexKeys = _meshRendererIndexToTsBatchIndexMap.GetUniqueKeys(Allocator.Temp, out var meshRendererIndexCount);

			for (int i = 0; i < meshRendererIndexCount; i++)
			{
				var batchIndex = meshRendererIndexKeys[i];
				var tsBatchId = _meshRendererIndexToTsBatchIndexMap[batchIndex];

				if (_tsBatches.ElementRef(tsBatchId).MeshRendererIndex != batchIndex)
				{
					throw new Exception("~E1");
				}
			}
		}

		/// <summary>
		/// Culling job that marks every instance of one batch visible, so slabs are never culled.
		/// </summary>
		[BurstCompile]
		public struct CullNoneZoneBatch : IJob
		{
			private int _batchIndex;
			private BatchVisibility _batchVisibility;
			/// <summary>
			/// The safety restriction is lifted so one job per batch can write its own range of the
			/// shared culling arrays at the same time.
			/// </summary>
			[NativeDisableContainerSafetyRestriction] private NativeArray <int> _visibleIndices;
			[NativeDisableContainerSafetyRestriction] private NativeArray <BatchVisibility> _batchVisibilities;
			public static CullNoneZoneBatch Create(int batchIndex, BatchVisibility batchVisibility, NativeArray <int> visibleIndices, NativeArray <BatchVisibility> batchVisibilities)
			{
				return new CullNoneZoneBatch{_batchIndex = batchIndex, _batchVisibility = batchVisibility, _visibleIndices = visibleIndices, _batchVisibilities = batchVisibilities};
			}

			public void Execute()
			{
				for (int i = 0, count = _batchVisibility.instancesCount; i < count; i++)
				{
					// Each batch writes instance indices 0 to count-1 starting at its own offset
					// in the shared visible-index array.
					_visibleIndices[_batchVisibility.offset + i] = i;
				}

				_batchVisibility.visibleCount = _batchVisibility.instancesCount;
				// BatchVisibility is a struct, so the modified copy must be written back for the
				// new visibleCount to take effect.
				_batchVisibilities[_batchIndex] = _batchVisibility;
			}
		}
		

		/// <summary>
		/// Builds all batches from _assets and _layouts and fills their matrices, completing every
		/// job before it returns.
		/// </summary>
		private unsafe void Materialize(JobHandle dependsOn)
		{
			NativeList<PlaceableLocalAssetData> localAssetData = default;
			NativeHashMap<NGuid, PlaceableLoadState> loadingState = default;
			NativeList<PlaceableAssetCollider> assetColliders = default;
			PlaceableManager.GetInternalPlaceableData(out localAssetData, out loadingState, out assetColliders);
			var shaderState = new NativeArray <ShaderState>(1, Allocator.TempJob);
			var assetSurvey = new NativeList<AssetSurveyEntry>(100, Allocator.TempJob);
			var dynamicAssets = new NativeList<DynamicPlaceableRoot>(100, Allocator.TempJob);
			var dynamicAssetsIds = new NativeList<NGuid>(100, Allocator.TempJob);
			var meshRendererToSummaryMap = new NativeHashMap<int, RenderSummary>(100, Allocator.TempJob);
			var collectiveLayoutSubsections = new NativeMultiHashMap<int, DataSetStaticSubassetLayoutSubsection>(100, Allocator.TempJob);
			var assetsToReset = new NativeList<NGuid>(10, Allocator.TempJob);
			var newlyLoadedExact = new NativeSharedInt(Allocator.TempJob);
			
			// Surveys which assets are present and which are dynamic, after the conversion or
			// previous job finishes.
			var handle1 = ClientZoneJobs.SurveyAssets.Create(0, _assets, _layouts, assetSurvey, dynamicAssets, dynamicAssetsIds, loadingState, assetsToReset, 0).Schedule(dependsOn);
			
			assetsToReset.Dispose(handle1);
			newlyLoadedExact.Dispose(handle1);
			
			// Groups static sub-asset layouts by mesh renderer and produces a RenderSummary with
			// an instance count per renderer.
			var handle2 = CreateSubAssetLookup.Create(assetSurvey, localAssetData, loadingState, meshRendererToSummaryMap, collectiveLayoutSubsections).Schedule(handle1);
			assetSurvey.Dispose(handle2);
			
			// Completed here because the sizes of the arrays below depend on the lookup's
			// contents.
			handle2.Complete();
			int totalCount = 0;
			using (var renderSummaryValues = meshRendererToSummaryMap.GetValueArray(Allocator.TempJob))
			{
				for (int i = 0; i < renderSummaryValues.Length; i++)
				{
					totalCount += renderSummaryValues[i].Count;
				}
			}

			var dynamicAsStaticBatchInfos = new NativeList<DynamicMeshRendererBatchInfo>(0, Allocator.TempJob);
			using var uniqueMeshRendererIndices = collectiveLayoutSubsections.GetUniqueKeys(Allocator.Temp, out int meshCount);
			_tmpjobDescriptions.Clear();
			var identifiers = new NativeArray<PlaceableGpuIdentifier>(totalCount, Allocator.TempJob);
			var bounds = new NativeArray<Bounds>(totalCount, Allocator.TempJob);
			var volumeMasks = new NativeArray<ushort>(totalCount, Allocator.TempJob);
			var totalOutputBatchLength = 0;
			
			// Example: if CalcBatchedLength gives 3 and 1 for two renderers, their slices of the
			// shared array start at 0 and 3, with a total length of 4.
			var lens = new NativeArray<int>(meshCount, Allocator.Temp);
			var tsVoutputStartIndicies = new NativeArray<int>(meshCount, Allocator.Temp);
			
			for (int i = 0; i < meshCount; i++)
			{
				int meshRendererIndex = uniqueMeshRendererIndices[i];
				var summary = meshRendererToSummaryMap[meshRendererIndex];
				var outputBatchLength = TsSlabBatchInfo.CalcBatchedLength(summary.Count);
				lens[i] = outputBatchLength;
				tsVoutputStartIndicies[i] = totalOutputBatchLength;
				totalOutputBatchLength += outputBatchLength;
			}
	
			
			if (_sharedBatchArrayData.IsCreated)
			{
				_sharedBatchArrayData.Dispose();
			}
			
			_sharedBatchArrayData = new NativeArray <ushort>(totalOutputBatchLength, Allocator.Persistent);
			
			
			int startIndex = 0, runningTotalIndex = 0;
			for (var i = 0; i < meshCount; i++)
			{
				var meshRendererIndex = uniqueMeshRendererIndices[i];
				var meshRenderSummary = meshRendererToSummaryMap[meshRendererIndex];
				// Batches are created in renderer order, so the Unity batch ids come out grouped
				// by mesh renderer.
				var tsBatchIndex = GetTsBatch(_sharedBatchArrayData, lens[i], tsVoutputStartIndicies[i], meshRendererIndex, meshRenderSummary);
				var subAssetSubsections = collectiveLayoutSubsections.GetValuesForKey(meshRendererIndex);
				int subAssetSummaryRunningTotal = 0;
				
				while (subAssetSubsections.MoveNext())
				{
					var current = subAssetSubsections.Current;
					var staticInstanceCount = current.StaticInstanceCount;
					
					// Subsections with no static instances or sub-assets get no write job, but
					// their count still advances the running offset.
					if (staticInstanceCount != 0 && current.StaticSubAssetCount != 0)
					{
						_tmpjobDescriptions.Add(new WriteBatchTaskDescription()
						{
							DataSetIndex = default,
							PlaceableId = current.PlaceableId,
							LayoutsContainingPlaceable = current.LayoutSubsection,
							MeshRendererIndex = meshRendererIndex,
							StaticSubAssetCount = current.StaticSubAssetCount,
							OutputStartOffset = subAssetSummaryRunningTotal,
							TsBatchInfoIndex = tsBatchIndex,
							Identifiers = identifiers.GetSubArray(startIndex, meshRenderSummary.Count),
							Bounds = bounds.GetSubArray(startIndex, meshRenderSummary.Count),
							VolumeMasks = volumeMasks.GetSubArray(startIndex, meshRenderSummary.Count)
						});
					}

					// Static instances of a renderer are laid out one after another, each
					// subsection starting where the previous one ended.
					subAssetSummaryRunningTotal += staticInstanceCount;
				}
				
				// Instances counted in the summary beyond the static ones are dynamic; they fill
				// the positions after the static ones, and runningTotalIndex packs them across all
				// renderers.
				var totalDynamicAutoBoxed = meshRenderSummary.Count - subAssetSummaryRunningTotal;

				if (totalDynamicAutoBoxed != 0)
				{
					dynamicAsStaticBatchInfos.Add(new DynamicMeshRendererBatchInfo(meshRendererIndex, runningTotalIndex, subAssetSummaryRunningTotal, totalDynamicAutoBoxed));
					runningTotalIndex += totalDynamicAutoBoxed;
				}
				
				startIndex += meshRenderSummary.Count;
			}
			
			// After the loop this equals the number of Unity batches just created.
			var newBatchesLen = _unityBatchIdToTsBatchIndexLookup.Length;
			var matrixOutputPtrs = new NativeArray<IntPtr>(newBatchesLen, Allocator.TempJob);
	
			for (int unityBatchId = 0; unityBatchId < newBatchesLen; unityBatchId++)
			{
				var matrixBatch = _batchRendererGroup.GetBatchMatrices(unityBatchId);
				// Raw pointers let the write jobs address any batch's matrices by Unity batch id.
				matrixOutputPtrs[unityBatchId] = (IntPtr)matrixBatch.GetUnsafePtr();
			}
			
			using var taskConsolidater = new NativeList <JobHandle>(meshCount, Allocator.Temp);
			
			for (int i = 0, count = _tmpjobDescriptions.Count; i < count; i++)
			{
				var jobDescription = _tmpjobDescriptions[i];
				// All write jobs depend only on handle2, so they can run concurrently.
				var handle = ClientZoneJobs.WriteAssetsToBatch.ForSlabJob.Create(
					AssetDb.Placeables,
					jobDescription.PlaceableId,
					jobDescription.LayoutsContainingPlaceable,
					jobDescription.MeshRendererIndex,
					jobDescription.StaticSubAssetCount,
					_assets,
					_layouts,
					localAssetData,
					loadingState,
					shaderState,
					jobDescription.OutputStartOffset,
					_tsBatches,
					jobDescription.TsBatchInfoIndex,
					matrixOutputPtrs,
					jobDescription.Identifiers,
					jobDescription.Bounds,
					jobDescription.VolumeMasks).Schedule(handle2);
				
				taskConsolidater.Add(handle);
			}
			
			var allTasks = JobHandle.CombineDependencies(taskConsolidater);
			shaderState.Dispose(allTasks);
			identifiers.Dispose(allTasks);
			bounds.Dispose(allTasks);
			volumeMasks.Dispose(allTasks);
			matrixOutputPtrs.Dispose(allTasks);
			// Completed before the dynamic copy below, which writes into the same batch matrices
			// on the main thread.
			allTasks.Complete();
			var dynamicOutputVec4s = new NativeArray <float4x4>(runningTotalIndex, Allocator.TempJob);
			// The batch info entries are sorted with DynamicMeshRendererBatchInfo.Comparer before
			// BatchDynamicAsStatic receives them.
			dynamicAsStaticBatchInfos.AsArray().Sort(new DynamicMeshRendererBatchInfo.Comparer());

			if (dynamicAssets.Length > 0)
			{
				var batchInfos = new NativeArray<DynamicMeshRendererBatchInfo>(dynamicAsStaticBatchInfos.AsArray(), Allocator.TempJob);
				var handleForBatching = BatchDynamicAsStatic.Create(dynamicAssets.AsArray(), dynamicAssetsIds.AsArray(), batchInfos, localAssetData, loadingState, dynamicOutputVec4s).Schedule();
				batchInfos.Dispose(handleForBatching);
				
				handleForBatching.Complete();
			
				// float4x4 and Matrix4x4 are both 64 bytes, so the buffer can be viewed as
				// Matrix4x4 for the copy.
				var dynamicOutputs = dynamicOutputVec4s.Reinterpret<Matrix4x4>();

				foreach (var task in dynamicAsStaticBatchInfos)
				{
					if (!_meshRendererIndexToTsBatchIndexMap.TryGetValue(task.MeshRendererIndex, out var tsBatchInfoIndex))
					{
						continue;
					}

					ref var batchInfo = ref _tsBatches.ElementRef(tsBatchInfoIndex);
					var batchCount = batchInfo.UnityBatchLength;
					// Converts the instance position into a starting Unity batch slot and an
					// offset within it.
					TsBatchInfo.CalcBatchedIndex(task.BatchDstIndex, out var tsBatchStartIndex, out var tsBatchSubdivisionStartIndex);
					int tsAssetsRemainingToCopy = task.Count;
					int srcOffset = task.Offset;

					for (int i = tsBatchStartIndex; i < batchCount; i++)
					{
						var unityBatchId = batchInfo.GetUnityBatchId(i);
						var batchDst = _batchRendererGroup.GetBatchMatrices(unityBatchId);
						// Only the first batch starts at a nonzero offset: with offset 480 and 40
						// instances, 20 go into that batch and the remaining 20 start at position
						// 0 of the next.
						var count = math.min(tsAssetsRemainingToCopy, 500 - tsBatchSubdivisionStartIndex);
						NativeArray <Matrix4x4>.Copy(dynamicOutputs, srcOffset, batchDst, tsBatchSubdivisionStartIndex, count);
						tsBatchSubdivisionStartIndex = 0;
						tsAssetsRemainingToCopy -= count;
						srcOffset += count;
					}
				}
			}
			
			dynamicOutputVec4s.Dispose();
			dynamicAssets.Dispose();
			dynamicAssetsIds.Dispose();
			dynamicAsStaticBatchInfos.Dispose();
			taskConsolidater.Clear();
			
			// This snapshot of the finished batch matrices is what UpdateTransform later
			// transforms into world space.
			int unmappedCount = _untranslated.Count;
			
			for (int i = 0; i < unmappedCount; i++)
			{
				var src = _untranslated[i];
				var dst = _batchRendererGroup.GetBatchMatrices(i);
				// Arguments bind positionally to Create(src, dst), so the batch matrices become
				// the job's source and _untranslated[i] its destination.
				var handle = CopyTransforms.Create(dst, src).Schedule(allTasks);
				taskConsolidater.Add(handle);
			}

			var finalGather = JobHandle.CombineDependencies(taskConsolidater);
			meshRendererToSummaryMap.Dispose(finalGather);
			collectiveLayoutSubsections.Dispose(finalGather);
			_previousJob = finalGather;
			// The handle is stored and completed, so Materialize returns with every batch fully
			// written.
			finalGather.Complete();
		}

		/// <summary>
		/// The handle returned here is handed back to the BatchRendererGroup, with each batch's job
		/// ordered after _previousJob.
		/// </summary>
		private JobHandle CullingCallback(BatchRendererGroup rendererGroup, BatchCullingContext cullingContext)
		{
			using var jobConsolidator = new NativeList <JobHandle>(cullingContext.batchVisibility.Length, Allocator.Temp);

			for (int i = 0; i < cullingContext.batchVisibility.Length; i++)
			{
				rendererGroup.GetBatchMatrices(i);
				var batchVisibility = cullingContext.batchVisibility[i];
				var hCleanBatch = CullNoneZoneBatch.Create(i, batchVisibility, cullingContext.visibleIndices, cullingContext.batchVisibility).Schedule(_previousJob);
				jobConsolidator.Add(hCleanBatch);
			}
			
			return JobHandle.CombineDependencies(jobConsolidator);
		}
		
		/// <summary>
		/// Copies one whole array into another of the same length.
		/// </summary>
		[BurstCompile]
		private struct CopyTransforms : IJob
		{
			[ReadOnly] private NativeArray <Matrix4x4> _src;
			[NativeDisableContainerSafetyRestriction] private NativeArray <Matrix4x4> _dst;
			
			public static CopyTransforms Create(NativeArray <Matrix4x4> src, NativeArray <Matrix4x4> dst)
			{
				return new CopyTransforms{_src = src, _dst = dst};
			}

			public void Execute()
			{
				_dst.CopyFrom(_src);
			}
		}

		/// <summary>
		/// Turns local matrices into world matrices by multiplying each by the slab's TRS matrix,
		/// with the TRS on the left.
		/// </summary>
		[BurstCompile]
		private struct ApplyTransforms : IJob
		{
			[ReadOnly] private NativeArray <Matrix4x4> _src;
			private NativeArray <Matrix4x4> _dst;
			private Matrix4x4 _transform;

			public static ApplyTransforms Create(NativeArray <Matrix4x4> src, NativeArray <Matrix4x4> dst, Matrix4x4 transform)
			{
				return new ApplyTransforms{_src = src, _dst = dst, _transform = transform};
			}

			public void Execute()
			{
				for (int i = 0, count = _src.Length; i < count; i++)
				{
					_dst[i] = _transform * _src[i];
				}
			}
		}

		/// <summary>
		/// Converts the copied asset and layout arrays into the Placeable and PlaceableLayout
		/// shapes that the survey and write jobs take.
		/// </summary>
		[BurstCompile]
		private struct CopiedToFakeAssetData : IJob
		{
			[ReadOnly] private NativeHashMap <NGuid, BlobView<PlaceableData>> _placeables;
			[ReadOnly] private NativeArray<PlaceableCopyDataV2> _srcAssets;
			[ReadOnly] private NativeArray <Copied.Layout> _srcLayouts;
			private NativeArray <Placeable> _dstAssets;
			private NativeArray <PlaceableLayout> _dstLayouts;
			
			public static CopiedToFakeAssetData Create(NativeHashMap <NGuid, BlobView<PlaceableData>> placeables, NativeArray <PlaceableCopyDataV2> srcAssets, NativeArray <Copied.Layout> srcLayouts, NativeArray <Placeable> dstAssets, NativeArray <PlaceableLayout> dstLayouts)
			{
				return new CopiedToFakeAssetData{_placeables = placeables, _srcAssets = srcAssets, _srcLayouts = srcLayouts, _dstAssets = dstAssets, _dstLayouts = dstLayouts};
			}
			
			public void Execute()
			{
				var length = _dstLayouts.Length;
				int startIndex = 0;
				
				// Assets are consumed in order: layouts with counts 3 and 2 take source assets 0
				// to 2 and 3 to 4.
				for (var layoutIndex = 0; layoutIndex < length; layoutIndex++)
				{
					var sLayout = _srcLayouts[layoutIndex];
					PlaceableKind placeableKind = default;
					// A unit box centered at (0, 0.5, 0) is used when the asset id is missing from
					// the placeables table.
					Bounds shapeBound = new Bounds(new Vector3(0f, 1f/2f, 0f), Vector3.one);
					var hasScript = false;

					if (_placeables.TryGetValue(sLayout.AssetId, out var blobView))
					{
						ref var val = ref blobView.Value;
						hasScript = val.HasScript;
						placeableKind = val.Kind;
						shapeBound = val.ColliderBoundsBound;
					}
					
					var layoutIndexUInt = (uint)layoutIndex;
					// The layout index is passed as both offset and size.
					var layout = new PlaceableLayout(/*offset:*/ layoutIndexUInt, /*size:*/ layoutIndexUInt, sLayout.AssetId, placeableKind, default, sLayout.AssetCount);
					_dstLayouts[layoutIndex] = layout;
					var endIndex = startIndex+ sLayout.AssetCount;
					// Assets with a script get handle index 0, and all others get -1.
					var generalModHandleIndex = hasScript ? 0 : -1;

					switch (placeableKind)
					{
						case PlaceableKind.Tile:
						{
							var shapeBoundSize = (float3)shapeBound.size;
							
							while (startIndex < endIndex)
							{
								ref var firstSrcAsset = ref _srcAssets.ElementReadOnlyRef(startIndex);
								var notMin = firstSrcAsset.Origin;
								// Tile bounds run from the origin to origin plus the size rotated
								// by the asset's rotation.
								var rotatedSize = RotateTileSize(shapeBoundSize, firstSrcAsset.Rotation);
								var notMax = notMin + rotatedSize;
								var bounds = new Bounds();
								bounds.SetMinMax(notMin, notMax);
								_dstAssets[startIndex] = new Placeable(firstSrcAsset.Origin, bounds, firstSrcAsset.PackedRotationAndReserved.GetRotation(), generalModHandleIndex, 0);
								startIndex++;
							}
							
							break;
						}
						case PlaceableKind.Prop:
						case PlaceableKind.Symmetric:
						{
							while (startIndex < endIndex)
							{
								ref var readOnlyRef = ref _srcAssets.ElementReadOnlyRef(startIndex);
								// Props and symmetric assets rotate the shared collider bounds
								// about each asset's origin.
								_dstAssets[startIndex] = new Placeable(readOnlyRef.Origin, RotatePropBounds(ref shapeBound, readOnlyRef.Origin, readOnlyRef.Rotation), readOnlyRef.PackedRotationAndReserved.GetRotation(), generalModHandleIndex, 0);
								startIndex++;
							}
							break;
						}
						default:
							// Any other kind throws, including the enum's default value when that
							// value matches neither branch.
							throw new ArgumentOutOfRangeException();
					}
				}
			}
		}
	}
}
