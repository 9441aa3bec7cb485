/*
 * Burst job that hands each placeable whose selection bounds meet the search bounds to a visitor
 * of type T, along with its layout, its shader state and the time. The asset data is flat and in
 * layout order, with AssetCount consecutive entries for each layout. A running index, not the
 * layout index, locates each entry.
 */
using Bounce.BlobAssets;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;

// ReSharper disable RedundantNameQualifier
namespace DataModel.ClientZoneJobs
{
    [BurstCompile]
    public struct VisitPlaceablesJob<T> : IJob where T : unmanaged, PlacableVisitor<T>
    {
        public static VisitPlaceablesJob<T> Create(
            NativeArray<PlaceableLayout> layouts,
            NativeArray<Placeable> assetData,
            Bounds searchBounds,
            float time,

            NativeArray<ShaderState> localShaderState,
            T visitor)
        {
            return new VisitPlaceablesJob<T>()
            {
                _layouts = layouts,
                _assetData = assetData,
                _searchBounds = searchBounds,
                _time = time,
                _localShaderState = localShaderState,
                _visitor = visitor,
            };
        }

        private NativeArray<PlaceableLayout> _layouts; // - used to determine the number of things to read in asset data
        private NativeArray<Placeable> _assetData; // - the data that gets read
        private Bounds _searchBounds; // - used to determine which placeables get visited
        private float _time;
        private T _visitor;
        
        /// <summary>
        /// Safety checks are off so the visitor can write a shader state through a ref. Entries are
        /// picked by ShaderStateId, so the array must cover every id in use.
        /// </summary>
        [NativeDisableContainerSafetyRestriction]
        private NativeArray<ShaderState> _localShaderState;


        // -- Visits all placeables intersecting the search bounds

        public void Execute()
        {
            // Counts every asset, visited or not, so layouts of 2 and 3 assets cover entries 0 to
            // 4.
            int index = 0;

            // For each layout section.
            int count = _layouts.Length;
            for (int l = 0; l < count; l++)
            {
                ref PlaceableLayout layout = ref _layouts.ElementReadOnlyRef(l);
                    
                ushort assetCount = layout.AssetCount;
                for (int a = 0; a < assetCount; a++)
                {
                    ref Placeable assetData = ref _assetData.ElementReadOnlyRef(index);
                    
                    if (assetData.SelectionBounds.Intersects(_searchBounds))
                    {
                        int vfxId = assetData.ShaderStateId;
                        ref ShaderState vfxState = ref _localShaderState.ElementRef(vfxId);
                        
                        _visitor.Visit(in layout, in assetData, ref vfxState, _time);
                    }

                    index++;
                }
            }
        }
    }
}
