/*
 * Builds per-data-set and per-mesh-renderer summaries of surveyed placeables for lighting and
 * rendering, as two Burst jobs plus the value types they produce. Both jobs read the same inputs:
 * a list of survey entries (placeable id, data set, placement count, bounds) and each placeable's
 * asset data, found through _placeableInfoMap and a view into the shared asset list. AuditLights
 * sums light prototype counts per data set and overall, and records which placeables carry lights.
 * CreateSubAssetLookup counts static and dynamic sub-assets per mesh renderer index, filling
 * RenderSummary totals and a renderer-to-data-set lookup of DataSetStaticSubassetLayoutSubsection
 * records. LocalBounds packs bounds as half-precision offsets, and DynamicMeshRendererBatchInfo
 * holds batch positions that can be sorted by renderer index.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;

using DataModel;

using Bounce.Unmanaged;
using Bounce.TaleSpire.AssetManagement;

using Debug = UnityEngine.Debug;
using Random = Unity.Mathematics.Random;

#pragma warning disable CS0169

/// <summary>
/// Immutable per-renderer tally of static and dynamic instance counts and their combined bounds. It
/// grows by being replaced whole through Add, not by changing its fields.
/// </summary>
[BurstCompile]
public readonly struct RenderSummary
{
	/// <summary>
	/// Folds one more survey entry into dst: each sub-asset count is multiplied by the entry's
	/// placement count, and the bounds are widened to enclose the entry. Example: dst StaticCount
	/// 4, PlaceableCount 3 and staticSubAssetCount 2 give StaticCount 4 + 3 × 2 = 10.
	/// </summary>
	[BurstCompile]
	public static void Add( ref RenderSummary dst, ref AssetSurveyEntry entry, int staticSubAssetCount, int dynamicSubAssetCount )
	{
		int staticCount = dst.StaticCount + entry.PlaceableCount * staticSubAssetCount;
		int dynamicCount = dst.DynamicCount + entry.PlaceableCount * dynamicSubAssetCount;
		// Bounds is copied into a local first because Encapsulate mutates its target, and calling
		// it on the readonly field would change only a defensive copy.
		UnityEngine.Bounds bounds = dst.Bounds;
		bounds.Encapsulate( entry.Bounds );
		dst = new RenderSummary( staticCount, dynamicCount, bounds );
	}

	public readonly int StaticCount;
	public readonly int DynamicCount;
	public readonly UnityEngine.Bounds Bounds;
	public int Count {
		get {
			return StaticCount + DynamicCount;
		}
	}
	/// <summary>
	/// Starts a summary from a single entry, scaled the same way as Add: PlaceableCount 5 with
	/// dynamicSubAssetCount 1 gives DynamicCount 5.
	/// </summary>
	public RenderSummary( ref AssetSurveyEntry entry, int staticSubAssetCount, int dynamicSubAssetCount ) {
		StaticCount = entry.PlaceableCount * staticSubAssetCount;
		DynamicCount = entry.PlaceableCount * dynamicSubAssetCount;
		Bounds = entry.Bounds;
	}
	private RenderSummary( int staticCount, int dynamicCount, UnityEngine.Bounds bounds ) {
		StaticCount = staticCount;
		DynamicCount = dynamicCount;
		Bounds = bounds;
	}
}

/// <summary>
/// Stores bounds as two half3 offsets from a reference point, 6 bytes each, which matches the
/// declared 12-byte size. Unpack must get the same refPoint. Half precision gets coarser as offsets
/// grow. Example: min (10,2,5) with refPoint (8,2,4) is stored as (2,0,1), and Unpack with (8,2,4)
/// gives back (10,2,5).
/// </summary>
[StructLayout( LayoutKind.Sequential, Size = 12 )]
public struct LocalBounds
{
	public LocalBounds( UnityEngine.Bounds bounds, float3 refPoint )
	{
		Min = new half3( (float3)bounds.min - refPoint );
		Max = new half3( (float3)bounds.max - refPoint );
	}

	public UnityEngine.Bounds Unpack( float3 refPoint )
	{
		UnityEngine.Bounds bounds = new UnityEngine.Bounds();
		float3 min = refPoint + (float3)Min;
		float3 max = refPoint + (float3)Max;
		bounds.SetMinMax( min, max );
		return bounds;
	}

	public half3 Min;
	public half3 Max;
}

/// <summary>
/// Sums light prototype counts from the assets of surveyed placeables. Results go per data set into
/// the two multi-maps and per prototype into totals across all data sets, and placeables with any
/// light entries are flagged. Static and dynamic lights follow the same path into separate outputs.
/// </summary>
[BurstCompile]
internal struct AuditLights : IJob
{
	/// <summary>
	/// Only stores the containers. The job writes its results into the ones passed here, so the
	/// caller keeps ownership of them.
	/// </summary>
	public static AuditLights Create(
		NativeList<AssetSurveyEntry> assetSurvey,
		NativeList<PlaceableLocalAssetData> placeableAssetInfo,
		NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
		NativeHashMap<DataSetIndex, int> tempDataSets,
		NativeMultiHashMap<DataSetIndex, TsLightCount> staticLightSurvey,
		NativeMultiHashMap<DataSetIndex, TsLightCount> dynamicLightSurvey,
		NativeHashMap<int, int> staticLightSurveyTotals,
		NativeHashMap<int, int> dynamicLightSurveyTotals,
		NativeHashMap<NGuid, int> placesablesWithLights
	){
		return new AuditLights() {
			_assetSurvey = assetSurvey,
			_placeableAssetInfo = placeableAssetInfo,
			_placeableInfoMap = placeableInfoMap,
			_tempDataSets = tempDataSets,
			_staticLightSurvey = staticLightSurvey,
			_dynamicLightSurvey = dynamicLightSurvey,
			_staticLightSurveyTotals = staticLightSurveyTotals,
			_dynamicLightSurveyTotals = dynamicLightSurveyTotals,
			_placeablesWithLights = placesablesWithLights
		};
	}

	public void Execute()
	{
		// The first pass uses _tempDataSets as a set: writing 0 for each entry's data set
		// collapses repeated indices, so GetUniqueKeys then yields each distinct one once.
		int assetSurveyCount = _assetSurvey.Length;
		for ( int i = 0; i < assetSurveyCount; i++ )
		{
			ref readonly var entry = ref _assetSurvey.ElementReadOnlyRef( i );

			_tempDataSets[entry.DataSetIndex] = 0;
		}
		
		var dataSets = _tempDataSets.GetUniqueKeys( Allocator.Temp, out int dataSetCount );

		// Scratch accumulators for one data set. They are reused each iteration and cleared at its
		// end, so counts never carry over into the next data set.
		NativeList<TsLightCount> lightCounts = new NativeList<TsLightCount>(2, Allocator.Temp);
		NativeList<TsLightCount> dynamicLightCounts = new NativeList<TsLightCount>(4, Allocator.Temp);
		for ( int i = 0; i < dataSetCount; i++ )
		{
			DataSetIndex dataSetIndex = dataSets[i];
			// Each data set rescans the whole survey, so the work grows with the number of data
			// sets times the number of entries.
			for ( int j = 0; j < assetSurveyCount; j++ )
			{
				ref readonly var entry = ref _assetSurvey.ElementReadOnlyRef( j );
				
				if(entry.DataSetIndex.Equals( dataSetIndex ))
				{
					NGuid id = entry.PlaceableId;
					int placeableCount = entry.PlaceableCount;

					// iterate the placeable and all its packages
					var loadState = _placeableInfoMap[id];
					// The lookup just above requires every surveyed PlaceableId to be present in
					// _placeableInfoMap. GetView then exposes this placeable's slice of
					// _placeableAssetInfo, one element per asset package.
					var assetsDataView = loadState.Index.GetView( _placeableAssetInfo );

					bool wasAddedToPlaceableWithLightsSurvey = false;
					for(int k = 0; k < assetsDataView.Length; k++)
					{
						var assetsData = assetsDataView[k];
						// The bool |= operator does not short-circuit, so both the static and
						// dynamic calls always run. The flag ends up true if any package lists a
						// light of either kind.
						wasAddedToPlaceableWithLightsSurvey |= AddAssetsLightsToTotals( ref assetsData.Resources.StaticLightCounts, placeableCount, lightCounts, _staticLightSurveyTotals);
						wasAddedToPlaceableWithLightsSurvey |= AddAssetsLightsToTotals( ref assetsData.Resources.DynamicLightCounts, placeableCount, dynamicLightCounts, _dynamicLightSurveyTotals);
					}

					if(wasAddedToPlaceableWithLightsSurvey ){
						// The value is never read; the map works as a set of placeables that have
						// lights.
						_placeablesWithLights[entry.PlaceableId] = 0;
					}
				}
			}

			// add this data set to the survey
			for(int k = 0; k < lightCounts.Length; k++)
			{
				// Each distinct prototype found in this data set becomes one (data set, count)
				// pair.
				_staticLightSurvey.Add( dataSetIndex, lightCounts[k] );
			}

			// add this data set to the survey
			for(int k = 0; k < dynamicLightCounts.Length; k++)
			{
				_dynamicLightSurvey.Add( dataSetIndex, dynamicLightCounts[k] );
			}

			lightCounts.Clear();
			dynamicLightCounts.Clear();
		}
	}

	// This function adds light counts to the existing lightCounts and lightSurveyTotals lists/hashmaps
	// Returns true if asset contributes to the lightSurveyTotals
	private static bool AddAssetsLightsToTotals(
		ref BlobArray<TsLightCount> assetLightCounts,
	 	int placeableCount, // placement count
		NativeList<TsLightCount> dstLights,
		NativeHashMap<int, int> lightSurveyTotals
	){
		// add up light counts
		int assetLightCountsCount = assetLightCounts.Length;
		for(int j = 0; j < assetLightCountsCount; j++)
		{
			var lightCount = assetLightCounts[j];
			// Each light count is scaled by the placement count. Example: Count 2 with
			// placeableCount 5 adds 10 both to this data set's list and to the totals.
			var lightIncrementCount = lightCount.Count * placeableCount;

			// update this dataset's local light survey
			int lightCountIndex = FindLightIndex( dstLights, lightCount.LightPrototypeIndex );
			// A prototype not yet in this data set's list is appended; one already present is
			// incremented in place through ElementRef.
			if(lightCountIndex == -1 ){
				dstLights.Add( new TsLightCount(
						lightCount.LightPrototypeIndex, lightIncrementCount )
				);
			}else{
				dstLights.ElementRef( lightCountIndex ) += lightIncrementCount;
			}

			// update component-wide survey
			if(lightSurveyTotals.TryGetValue( lightCount.LightPrototypeIndex, out int value )){
				lightSurveyTotals[lightCount.LightPrototypeIndex] = value + lightIncrementCount;
			}else{
				lightSurveyTotals[lightCount.LightPrototypeIndex] = lightIncrementCount;
			}
		}

		// Returns true whenever the asset lists any light kind, even if those counts are zero.
		return assetLightCounts.Length > 0;
	}

	/// <summary>
	/// Linear scan that returns the first position whose LightPrototypeIndex matches, or -1 if none
	/// does. The list holds one entry per distinct prototype in the current data set.
	/// </summary>
	private static int FindLightIndex(NativeList<TsLightCount> lights, int lightKindId){
		int lightCountLength = lights.Length;
		for(int i = 0; i < lightCountLength; i++ )
		{
			if(lights[i].LightPrototypeIndex == lightKindId)
			{
				return i;
			}
		}
		return -1;
	}

	[ReadOnly]
	private NativeList<AssetSurveyEntry> _assetSurvey;

	[ReadOnly]
	private NativeList<PlaceableLocalAssetData> _placeableAssetInfo;

	[ReadOnly]
	private NativeHashMap<NGuid, PlaceableLoadState> _placeableInfoMap;

	/// <summary>
	/// Only its keys matter; Execute writes 0 as every value.
	/// </summary>
	private NativeHashMap<DataSetIndex, int> _tempDataSets;
	private NativeMultiHashMap<DataSetIndex, TsLightCount> _staticLightSurvey;
	private NativeMultiHashMap<DataSetIndex, TsLightCount> _dynamicLightSurvey;
	/// <summary>
	/// Maps a light prototype index to its count summed over all data sets;
	/// _dynamicLightSurveyTotals below works the same way.
	/// </summary>
	private NativeHashMap<int, int> _staticLightSurveyTotals;
	private NativeHashMap<int, int> _dynamicLightSurveyTotals;
	private NativeHashMap<NGuid, int> _placeablesWithLights;
}

/// <summary>
/// For each survey entry, counts how many static and dynamic sub-assets each mesh renderer index
/// receives. It then records the entry under each of those renderers in the static lookup and
/// merges it into that renderer's RenderSummary.
/// </summary>
[BurstCompile]
internal struct CreateSubAssetLookup : IJob
{
	public static CreateSubAssetLookup Create(
		NativeList<AssetSurveyEntry> assetSurvey,
		NativeList<PlaceableLocalAssetData> placeableAssetInfo,
		NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
		NativeHashMap<int, RenderSummary> meshRenderSummaries,
		NativeMultiHashMap<int, DataSetStaticSubassetLayoutSubsection> meshRendererIndexToDataSetLookup
	){
		return new CreateSubAssetLookup() {
			// inputs
			_assetSurvey = assetSurvey,
			_placeableAssetInfo = placeableAssetInfo,
			_placeableInfoMap = placeableInfoMap,

			// output
			_meshRenderSummaries = meshRenderSummaries,
			_staticMeshRendererIndexToDataSetLookup = meshRendererIndexToDataSetLookup,
		};
	}

	public void Execute()
	{
		// Three parallel lists: position j holds a renderer index and its static and dynamic
		// counts. They are cleared for each entry, so the counts are per single placeable, not
		// multiplied by placements.
		NativeList<int> meshRendererIndices = new NativeList<int>(20, Allocator.Temp);
		NativeList<int> staticSubassetCounts = new NativeList<int>(20, Allocator.Temp);
		NativeList<int> dynamicSubassetCounts = new NativeList<int>(20, Allocator.Temp);
		int assetSurveyCount = _assetSurvey.Length;
		for ( int i = 0; i < assetSurveyCount; i++ )
		{                
			var entry = _assetSurvey[i];
			var loadState = _placeableInfoMap[entry.PlaceableId];                
			var index = loadState.Index;

			meshRendererIndices.Clear();
			staticSubassetCounts.Clear();
			dynamicSubassetCounts.Clear();

               var assetsDataView = index.GetView( _placeableAssetInfo );
               for(int j = 0; j < assetsDataView.Length; j++)
               {
				var assetsData = assetsDataView[j];
				ref var staticSubAssets = ref assetsData.Resources.StaticSubAssets;
				for(int k = 0; k < staticSubAssets.Length; k++)
				{					
					int meshRendererIndex = staticSubAssets[k].RendererIndex;
					// IndexOf is a linear search. On first sighting a renderer gets static 1 and
					// dynamic 0; after that, only its static count grows.
					var foundIndex = meshRendererIndices.IndexOf(meshRendererIndex);
					if(foundIndex == -1)
					{
						meshRendererIndices.Add( meshRendererIndex );
						staticSubassetCounts.Add( 1 );
						dynamicSubassetCounts.Add( 0 );
					}
					else
					{
						++staticSubassetCounts[foundIndex];
					}
				}
				
				ref var dynamicSubAssets = ref assetsData.Resources.DynamicSubAssets;
				for(int k = 0; k < dynamicSubAssets.Length; k++)
				{
					int meshRendererIndex = dynamicSubAssets[k].RendererIndex;
					if(meshRendererIndex == -1){
						// -1 is an invalid renderer index, just ignore it
						continue;
					}
					var foundIndex = meshRendererIndices.IndexOf(meshRendererIndex);
					if(foundIndex == -1)
					{
						meshRendererIndices.Add( meshRendererIndex );
						staticSubassetCounts.Add( 0 );
						dynamicSubassetCounts.Add( 1 );
					}
					else
					{
						++dynamicSubassetCounts.ElementRef(foundIndex);
					}
				}
				
				// Every renderer index in every mesh set is counted as a dynamic sub-asset, the
				// same way as the DynamicSubAssets loop above.
				ref var multiMeshSets = ref assetsData.Resources.MeshSets;
				for(int k = 0; k < multiMeshSets.Length; k++)
				{
					ref var meshRendererIndicesInSet = ref multiMeshSets[k].MeshRendererIndices;
					for(int l = 0; l < meshRendererIndicesInSet.Length; l++)
					{
						int meshRendererIndex = meshRendererIndicesInSet[l];
						if(meshRendererIndex == -1){
							// -1 is an invalid renderer index, just ignore it
							continue;
						}
						var foundIndex = meshRendererIndices.IndexOf(meshRendererIndex);
						if(foundIndex == -1)
						{
							meshRendererIndices.Add( meshRendererIndex );
							staticSubassetCounts.Add( 0 );
							dynamicSubassetCounts.Add( 1 );
						}
						else
						{
							++dynamicSubassetCounts.ElementRef(foundIndex);
						}
					}
				}
			}

			// Example: static renderers [4,4,7] and dynamic [7] give renderer 4 with static 2 and
			// dynamic 0, and renderer 7 with static 1 and dynamic 1. Both get a lookup record,
			// even when the static count is 0.
			int tempCount = meshRendererIndices.Length;
			for(int j = 0; j < tempCount; j++)
			{
				int meshRendererIndex = meshRendererIndices[j];
				int staticSubAssetCount = staticSubassetCounts[j];
				_staticMeshRendererIndexToDataSetLookup.Add( meshRendererIndex, new DataSetStaticSubassetLayoutSubsection( entry, staticSubAssetCount ) );

				int dynamicSubAssetCount = dynamicSubassetCounts[j];
				// The summary for this renderer is merged in if it already exists and created
				// otherwise. Placement scaling happens inside RenderSummary.
				if(_meshRenderSummaries.TryGetValue( meshRendererIndex, out var renderSummary ))
				{
					RenderSummary.Add( ref renderSummary, ref entry, staticSubAssetCount, dynamicSubAssetCount );
					_meshRenderSummaries[meshRendererIndex] = renderSummary;
				}
				else
				{
					_meshRenderSummaries.Add( meshRendererIndex, new RenderSummary( ref entry, staticSubAssetCount, dynamicSubAssetCount ) );
				}
			}
		}
	}

	// inputs
	[ReadOnly]
	private NativeList<AssetSurveyEntry> _assetSurvey;

	[ReadOnly]
	private NativeList<PlaceableLocalAssetData> _placeableAssetInfo;

	[ReadOnly]
	private NativeHashMap<NGuid, PlaceableLoadState> _placeableInfoMap;

	// output
	private NativeHashMap<int, RenderSummary> _meshRenderSummaries;
	/// <summary>
	/// Maps a renderer index to one record per survey entry that uses that renderer.
	/// </summary>
	private NativeMultiHashMap<int, DataSetStaticSubassetLayoutSubsection> _staticMeshRendererIndexToDataSetLookup;
}

/// <summary>
/// Copy of a survey entry's identity and layout subsection, together with the per-placement static
/// sub-asset count for one renderer.
/// </summary>
[BurstCompile]
public readonly struct DataSetStaticSubassetLayoutSubsection
{
	public DataSetStaticSubassetLayoutSubsection(AssetSurveyEntry assetSurveyEntry, int subAssetCount) {
		DataSetIndex = assetSurveyEntry.DataSetIndex;
		PlaceableId = assetSurveyEntry.PlaceableId;
		PlaceableCount = assetSurveyEntry.PlaceableCount;
		StaticSubAssetCount = subAssetCount;
		LayoutSubsection  = assetSurveyEntry.LayoutSubsection;
	}

	/// <summary>
	/// For example, 3 placements × 2 static sub-assets = 6 instances.
	/// </summary>
	public int StaticInstanceCount => PlaceableCount * StaticSubAssetCount;

	public readonly DataSetIndex DataSetIndex;
	public readonly NGuid PlaceableId;
	public readonly int PlaceableCount;
	public readonly int StaticSubAssetCount;
	public readonly LayoutSubsection LayoutSubsection;
}

[Unity.Burst.BurstCompile]
public struct DynamicMeshRendererBatchInfo {
	public int MeshRendererIndex;
	/// general offset within buffer
	public int Offset;
	/// general index of batch. Used to index into Instances buffer
	public int BatchDstIndex; 
	/// We don't store start index, we store count and rely on offsets
	public int Count;

	/// <summary>
	/// Returns a copy moved one slot further on, with the other fields kept. The original is
	/// unchanged, so callers must store the result.
	/// </summary>
	public DynamicMeshRendererBatchInfo Increment() {
		return new DynamicMeshRendererBatchInfo( MeshRendererIndex, Offset + 1, BatchDstIndex, Count );
	}

	public DynamicMeshRendererBatchInfo( int meshRendererIndex, int offset, int batchDstIndex, int count ) {
		MeshRendererIndex = meshRendererIndex;
		Offset = offset;
		BatchDstIndex = batchDstIndex;
		Count = count;
	}

	/// <summary>
	/// Orders by MeshRendererIndex only. Records with equal indices compare as 0, so their relative
	/// order after sorting depends on the sort used.
	/// </summary>
	public struct Comparer : IComparer<DynamicMeshRendererBatchInfo>
	{
		public int Compare( DynamicMeshRendererBatchInfo x, DynamicMeshRendererBatchInfo y ) {
			return x.MeshRendererIndex.CompareTo( y.MeshRendererIndex );
		}
	}
}
