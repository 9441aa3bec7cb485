/*
 * Writes GPU instance data for one placeable within a run of layouts: a world matrix for each
 * enabled instance times each matching sub-asset, plus an identifier, bounds and hide-volume mask
 * per output slot. ForZoneJob and ForSlabJob only store their inputs and forward them to the
 * shared Impl; they differ only in the batch-info type that turns a batch number into a Unity
 * batch id. Impl gathers the sub-asset transforms for one mesh renderer, then walks the layouts.
 * It writes matrices into per-batch buffers through raw pointers and the other outputs at a
 * running global index.
 */
using System.Runtime.CompilerServices;
using Bounce.BlobAssets;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace DataModel.ClientZoneJobs
{
	public interface IDeleteAssetPredicate
	{
		bool ShouldDelete(ref Placeable asset);
	}

	public interface IDeleteLayoutPredicate
	{
		bool LayoutSuitableToDeleteFrom(ref PlaceableLayout layout);
	}

	[BurstCompile]
	public class WriteAssetsToBatch
	{
		/// <summary>
		/// Zone variant, reading batch ids through TsBatchInfo entries. Create fills every field,
		/// and Execute hands each field unchanged to Impl.
		/// </summary>
		[BurstCompile]
		public struct ForZoneJob : IJob
		{
			/// <summary>
			/// ReadOnly inputs are only read by Impl, so other jobs may read the same containers at
			/// the same time.
			/// </summary>
			[ReadOnly]
			private NativeHashMap<NGuid, BlobView<PlaceableData>> _placeables;

			private NGuid _placeableId;

			private LayoutSubsection _layoutsContainingPlaceable;

			/// <summary>
			/// _meshRendererIndex selects which static sub-assets Impl keeps. _subAssetCount must
			/// equal how many of them match, because it sizes the scratch array and sets how many
			/// slots each instance fills.
			/// </summary>
			private int _meshRendererIndex;

			private int _subAssetCount;

			[ReadOnly]
			private NativeArray<Placeable> _transforms;

			[ReadOnly]
			private NativeArray<PlaceableLayout> _layouts;

			[ReadOnly]
			private NativeList<PlaceableLocalAssetData> _placeableAssetInfo;

			[ReadOnly]
			private NativeHashMap<NGuid, PlaceableLoadState> _placeableInfoMap;

			[ReadOnly]
			private NativeArray<ShaderState> _shaderState;

			/// <summary>
			/// First global output slot for this job; Impl also splits it into a batch number and a
			/// slot within that batch.
			/// </summary>
			private int _outputStartOffset;

			[ReadOnly]
			private NativeList<TsBatchInfo> _tsBatches;

			/// <summary>
			/// Index of this job's entry in _tsBatches, whose GetUnityBatchId turns a batch number
			/// into an index of _matricesPtrArr.
			/// </summary>
			private int _tsBatchInfoIndex;

			/// <summary>
			/// Safety checks are off for the four output arrays so that several jobs can write into
			/// them at once. Each job writes only from _outputStartOffset onward, so callers must
			/// give the jobs ranges that do not overlap.
			/// </summary>
			[NativeDisableContainerSafetyRestriction]
			private NativeArray<nint> _matricesPtrArr;

			[NativeDisableContainerSafetyRestriction]
			private NativeArray<PlaceableGpuIdentifier> _identifiers;

			[NativeDisableContainerSafetyRestriction]
			private NativeArray<Bounds> _bounds;

			[NativeDisableContainerSafetyRestriction]
			private NativeArray<ushort> _volumeMasks;

			/// <summary>
			/// The fields are private, so this factory is how callers fill the job; each argument
			/// is copied into the field of the same name.
			/// </summary>
			public static WriteAssetsToBatch.ForZoneJob Create(NativeHashMap<NGuid, BlobView<PlaceableData>> placeables, NGuid placeableId, LayoutSubsection layoutsContainingPlaceable, int meshRendererIndex, int subAssetCount, NativeArray<Placeable> transforms, NativeArray<PlaceableLayout> layouts, NativeList<PlaceableLocalAssetData> placeableAssetInfo, NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap, NativeArray<ShaderState> shaderState, int outputStartOffset, NativeList<TsBatchInfo> tsBatches, int tsBatchInfoIndex, NativeArray<nint> matricesPtrArr, NativeArray<PlaceableGpuIdentifier> identifiers, NativeArray<Bounds> bounds, NativeArray<ushort> volumeMasks)
			{
				WriteAssetsToBatch.ForZoneJob forZoneJob = default(WriteAssetsToBatch.ForZoneJob);
				forZoneJob._placeables = placeables;
				forZoneJob._placeableId = placeableId;
				forZoneJob._layoutsContainingPlaceable = layoutsContainingPlaceable;
				forZoneJob._meshRendererIndex = meshRendererIndex;
				forZoneJob._subAssetCount = subAssetCount;
				forZoneJob._transforms = transforms;
				forZoneJob._layouts = layouts;
				forZoneJob._placeableAssetInfo = placeableAssetInfo;
				forZoneJob._placeableInfoMap = placeableInfoMap;
				forZoneJob._shaderState = shaderState;
				forZoneJob._outputStartOffset = outputStartOffset;
				forZoneJob._tsBatches = tsBatches;
				forZoneJob._tsBatchInfoIndex = tsBatchInfoIndex;
				forZoneJob._matricesPtrArr = matricesPtrArr;
				forZoneJob._identifiers = identifiers;
				forZoneJob._bounds = bounds;
				forZoneJob._volumeMasks = volumeMasks;
				return forZoneJob;
			}

			public void Execute()
			{
				WriteAssetsToBatch.Impl<TsBatchInfo>(this._placeables, this._placeableId, this._layoutsContainingPlaceable, this._meshRendererIndex, this._subAssetCount, this._transforms, this._layouts, this._placeableAssetInfo, this._placeableInfoMap, this._shaderState, this._outputStartOffset, this._tsBatches, this._tsBatchInfoIndex, this._matricesPtrArr, this._identifiers, this._bounds, this._volumeMasks);
			}
		}

		/// <summary>
		/// Slab variant: identical to ForZoneJob except that batch ids come from TsSlabBatchInfo
		/// entries.
		/// </summary>
		[BurstCompile]
		public struct ForSlabJob : IJob
		{
			[ReadOnly]
			private NativeHashMap<NGuid, BlobView<PlaceableData>> _placeables;

			private NGuid _placeableId;

			private LayoutSubsection _layoutsContainingPlaceable;

			private int _meshRendererIndex;

			private int _subAssetCount;

			[ReadOnly]
			private NativeArray<Placeable> _transforms;

			[ReadOnly]
			private NativeArray<PlaceableLayout> _layouts;

			[ReadOnly]
			private NativeList<PlaceableLocalAssetData> _placeableAssetInfo;

			[ReadOnly]
			private NativeHashMap<NGuid, PlaceableLoadState> _placeableInfoMap;

			[ReadOnly]
			private NativeArray<ShaderState> _shaderState;

			private int _outputStartOffset;

			[ReadOnly]
			private NativeList<TsSlabBatchInfo> _tsBatches;

			private int _tsBatchInfoIndex;

			[NativeDisableContainerSafetyRestriction]
			private NativeArray<nint> _matricesPtrArr;

			[NativeDisableContainerSafetyRestriction]
			private NativeArray<PlaceableGpuIdentifier> _identifiers;

			[NativeDisableContainerSafetyRestriction]
			private NativeArray<Bounds> _bounds;

			[NativeDisableContainerSafetyRestriction]
			private NativeArray<ushort> _volumeMasks;

			public static WriteAssetsToBatch.ForSlabJob Create(NativeHashMap<NGuid, BlobView<PlaceableData>> placeables, NGuid placeableId, LayoutSubsection layoutsContainingPlaceable, int meshRendererIndex, int subAssetCount, NativeArray<Placeable> transforms, NativeArray<PlaceableLayout> layouts, NativeList<PlaceableLocalAssetData> placeableAssetInfo, NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap, NativeArray<ShaderState> shaderState, int outputStartOffset, NativeList<TsSlabBatchInfo> tsBatches, int tsBatchInfoIndex, NativeArray<nint> matricesPtrArr, NativeArray<PlaceableGpuIdentifier> identifiers, NativeArray<Bounds> bounds, NativeArray<ushort> volumeMasks)
			{
				WriteAssetsToBatch.ForSlabJob forSlabJob = default(WriteAssetsToBatch.ForSlabJob);
				forSlabJob._placeables = placeables;
				forSlabJob._placeableId = placeableId;
				forSlabJob._layoutsContainingPlaceable = layoutsContainingPlaceable;
				forSlabJob._meshRendererIndex = meshRendererIndex;
				forSlabJob._subAssetCount = subAssetCount;
				forSlabJob._transforms = transforms;
				forSlabJob._layouts = layouts;
				forSlabJob._placeableAssetInfo = placeableAssetInfo;
				forSlabJob._placeableInfoMap = placeableInfoMap;
				forSlabJob._shaderState = shaderState;
				forSlabJob._outputStartOffset = outputStartOffset;
				forSlabJob._tsBatches = tsBatches;
				forSlabJob._tsBatchInfoIndex = tsBatchInfoIndex;
				forSlabJob._matricesPtrArr = matricesPtrArr;
				forSlabJob._identifiers = identifiers;
				forSlabJob._bounds = bounds;
				forSlabJob._volumeMasks = volumeMasks;
				return forSlabJob;
			}

			public void Execute()
			{
				WriteAssetsToBatch.Impl<TsSlabBatchInfo>(this._placeables, this._placeableId, this._layoutsContainingPlaceable, this._meshRendererIndex, this._subAssetCount, this._transforms, this._layouts, this._placeableAssetInfo, this._placeableInfoMap, this._shaderState, this._outputStartOffset, this._tsBatches, this._tsBatchInfoIndex, this._matricesPtrArr, this._identifiers, this._bounds, this._volumeMasks);
			}
		}

		/// <summary>
		/// Fills _subAssetCount slots per enabled instance, ordered by layout, then instance, then
		/// sub-asset. Example: two enabled instances with three sub-assets, starting at offset 10,
		/// fill slots 10 to 15, and slots 10 to 12 share the first instance's identifier, bounds
		/// and mask.
		/// </summary>
		private static unsafe void Impl<T>(NativeHashMap<NGuid, BlobView<PlaceableData>> _placeables, NGuid _placeableId, LayoutSubsection _layoutsContainingPlaceable, int _meshRendererIndex, int _subAssetCount, NativeArray<Placeable> _transforms, NativeArray<PlaceableLayout> _layouts, NativeList<PlaceableLocalAssetData> _placeableAssetInfo, NativeHashMap<NGuid, PlaceableLoadState> _placeableInfoMap, NativeArray<ShaderState> _shaderState, int _outputStartOffset, NativeList<T> _tsBatches, int _tsBatchInfoIndex, NativeArray<nint> _matricesPtrArr, NativeArray<PlaceableGpuIdentifier> _identifiers, NativeArray<Bounds> _bounds, NativeArray<ushort> _volumeMasks) where T : unmanaged, ITsBatchInfo
		{
			int assetOffset = 0;
			// Temp scratch holding one local transform per matching sub-asset, in the order they
			// are found across the placeable's local assets.
			NativeArray<float4x4> subAssetTransforms = new NativeArray<float4x4>(_subAssetCount, Allocator.Temp, NativeArrayOptions.ClearMemory);
			int subAssetTransformCount = 0;
			// The load-state entry for this placeable locates its slice of _placeableAssetInfo.
			// Each entry's local transform is then composed with the root-relative transform of
			// every static sub-asset drawn by _meshRendererIndex.
			AssetsDataView.Index dataIndex = _placeableInfoMap[_placeableId].Index;
			AssetsDataView view = dataIndex.GetView(_placeableAssetInfo);
			int length = view.Length;
			for (int i = 0; i < length; i++)
			{
				PlaceableLocalAssetData placeableLocalAssetData = view[i];
				float4x4 localTransform = placeableLocalAssetData.CalcPlaceableLocalTransform();
				BlobArrayView<StaticSubAsset.Packed> staticSubAssets = placeableLocalAssetData.Resources.StaticSubAssets.TakeView();
				int staticSubAssetCount = staticSubAssets.Length;
				for (int j = 0; j < staticSubAssetCount; j++)
				{
					ref StaticSubAsset.Packed subAsset = ref staticSubAssets[j];
					if (subAsset.RendererIndex == _meshRendererIndex)
					{
						subAssetTransforms[subAssetTransformCount] = math.mul(localTransform, subAsset.TransformFromRoot);
						subAssetTransformCount++;
					}
				}
			}
			// Layouts' instances lie back to back in _transforms, so the first layout's instances
			// start after all earlier layouts' instances. Example: counts 3 and 5 before
			// FirstLayoutIndex 2 give assetOffset 8.
			for (int k = 0; k < _layoutsContainingPlaceable.FirstLayoutIndex; k++)
			{
				assetOffset += _layouts[k].AssetCount;
			}
			BlobView<PlaceableData> placeableData;
			float3 localOffset;
			bool isProp;
			// Prop status and local offset are taken from the first layout only and reused for
			// every layout in the subsection.
			BatchJobHelpers.TryFetchPlaceableDataAndCalcLocalOffsetIfIsProp(ref _layouts.ElementReadOnlyRef(_layoutsContainingPlaceable.FirstLayoutIndex), ref _placeables, _placeableId, out isProp, out localOffset, out placeableData);
			int outputIndex = _outputStartOffset;
			ref T batchInfo = ref _tsBatches.ElementReadOnlyRef(_tsBatchInfoIndex);
			int batchIndex;
			int indexInBatch;
			// Split the starting global slot into a batch number and a slot within it, then
			// resolve that batch's matrix buffer.
			TsBatchInfo.CalcBatchedIndex(outputIndex, out batchIndex, out indexInBatch);
			Matrix4x4* matrices = (Matrix4x4*)(void*)_matricesPtrArr[batchInfo.GetUnityBatchId(batchIndex)];
			for (int l = _layoutsContainingPlaceable.FirstLayoutIndex; l <= _layoutsContainingPlaceable.LastLayoutIndex; l++)
			{
				ref PlaceableLayout layout = ref _layouts.ElementReadOnlyRef(l);
				ushort assetCount = layout.AssetCount;
				// Layouts of another asset, disabled layouts and empty layouts still advance
				// assetOffset, so later layouts find their instances at the right index.
				if (layout.AssetId != _placeableId || layout.IsDisabled || assetCount <= 0)
				{
					assetOffset += assetCount;
					continue;
				}
				int layoutEnd = assetOffset + assetCount;
				for (int m = assetOffset; m < layoutEnd; m++)
				{
					ref Placeable placeable = ref _transforms.ElementReadOnlyRef(m);
					// Disabled instances are skipped without using an output slot, so outputIndex
					// counts only drawn instances.
					if (placeable.DisabledBy.IsSet)
					{
						continue;
					}
					PlaceableGpuIdentifier identifier = PlaceableGpuIdentifiers.Create(ref placeable);
					RigidTransform transform;
					Bounds aabb;
					BatchJobHelpers.AssetDataToRigidTransform(ref placeable, isProp, localOffset, out transform, out aabb);
					// World transform combines the instance position plus a stable jiggle, its
					// rotation and unit scale.
					float4x4 worldTransform = float4x4.TRS(transform.pos + WriteAssetsToBatch.GenStableJiggle(in _placeableId, in transform), transform.rot, Vector3.one);
					for (int n = 0; n < _subAssetCount; n++)
					{
						// Matrices go into the current batch buffer at indexInBatch, while
						// identifiers, bounds and masks use the global outputIndex; both advance
						// together.
						matrices[indexInBatch] = math.mul(worldTransform, subAssetTransforms[n]);
						_identifiers[outputIndex] = identifier;
						_bounds[outputIndex] = aabb;
						_volumeMasks[outputIndex] = _shaderState.ElementReadOnlyRef(placeable.ShaderStateId).HideVolumeState;
						outputIndex++;
						indexInBatch++;
						// When a batch is full, wrap to slot 0 of the next batch. The next buffer
						// is looked up only if another write may follow, which means unless this
						// was the last sub-asset of the last instance of the last layout. So no
						// batch id past the final one is requested after the last write.
						if (indexInBatch == TsBatchInfo.TS_BATCH_SIZE)
						{
							indexInBatch = 0;
							batchIndex++;
							if (l != _layoutsContainingPlaceable.LastLayoutIndex || m + 1 != layoutEnd || n + 1 != _subAssetCount)
							{
								matrices = (Matrix4x4*)(void*)_matricesPtrArr[batchInfo.GetUnityBatchId(batchIndex)];
							}
						}
					}
				}
				assetOffset = layoutEnd;
			}
		}

		/// <summary>
		/// Gives a tiny offset, scaled by 0.001, built from a seed that uses only the id's first
		/// word and the exact bits of position and rotation. Equal ids at equal poses therefore get
		/// equal seeds for the three frand draws.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static unsafe float3 GenStableJiggle(in NGuid id, in RigidTransform rt)
		{
			float3 pos = rt.pos;
			float4 rot = rt.rot.value;
			// Reinterpret the floats as ints so that their exact bit patterns feed the XOR seed.
			int3 posBits = *(int3*)(&pos);
			int4 rotBits = *(int4*)(&rot);
			int seed = (int)id.Data.x ^ posBits.x ^ posBits.y ^ posBits.z ^ rotBits.x ^ rotBits.y ^ rotBits.z ^ rotBits.w;
			return new float3(Bounce.Mathematics.Random.frand(ref seed), Bounce.Mathematics.Random.frand(ref seed), Bounce.Mathematics.Random.frand(ref seed)) * 0.001f;
		}
	}
}
