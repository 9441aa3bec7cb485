/*
 * Appends a 3D block of identical placeables of one asset to a zone's asset data and records them
 * as one new layout. Execute walks the per-axis counts, snapping each position to the tile grid
 * and building bounds from the rotated size. When presenting, it first acquires shader state ids
 * into _shaderStateIdsTmp, which the loop reads one per placeable, and at the end it applies hide
 * volumes to the new range only. If the asset's placeable data has a script, state slots are
 * requested and their indices are written into the placeables just added. The layout's asset count
 * is the block's product, so the layout spans exactly the appended run.
 */
using System;
using Bounce.BlobAssets;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Spaghet.Runtime;
using Spaghet.VM;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace DataModel.ClientZoneJobs
{
	[BurstCompile]
	public struct AddAssetsJob : IJob
	{
        /// <summary>
        /// Placeables are appended after the list's current active length, which Execute records
        /// first so the hide volume pass touches only the new run.
        /// </summary>
        NativeGreedyList<Placeable> _assetData;

        float3 _rotatedAssetSize;

        /// <summary>
        /// The stride is in tile index units and is converted to a float offset once in Execute;
        /// _assetsCount gives the number of placeables per axis.
        /// </summary>
        int3 _assetIndexStride;
        int3 _assetsCount;

        byte _angle;
        int3 _localTileIndexI;
        int3 _zoneIndexOriginI;

        NativeList<PlaceableLayout> _layouts;
        uint _localLayoutId;

        NGuid _assetId;
        HistoryIds _historyIds;

        bool _isPresenting;

        [NativeDisableContainerSafetyRestriction]
        NativeArray<ShaderState> _localShaderState;
        NativeSharedInt _shaderStateHead;
        NativeFixedStack<int>.ParallelPopper _shaderStateHoles;
        NativeArray<HideVolume> _hideVolumes;
        float _time;
        /// <summary>
        /// Read by index, one entry per created placeable in loop order, so it needs at least the
        /// product of _assetsCount entries; when not presenting, nothing is acquired here and the
        /// entries are whatever the caller left in it.
        /// </summary>
        NativeArray<int> _shaderStateIdsTmp;

        Client _client;
        NativeList<PrivateState> _scriptStateStore;
        NativeSharedIntArray _scriptIdHeads;
        NativeHashMap<UniqueScriptId, int> _stateLookup;
        [ReadOnly] NativeHashMap<NGuid, BlobView<PlaceableData>> _placeables;
        [ReadOnly] NativeHashMap<NGuid, PlaceableLoadState> _placeableInfoMap;

        ulong _debugId;

        #region Factory Method

        public static AddAssetsJob Create(
            NativeGreedyList<Placeable> assetData,

            float3 rotatedAssetSize,

            int3 assetIndexStride,
            int3 assetsCount,

            byte angle,
            int3 localTileIndexI,
            int3 zoneIndexOriginI,

            NativeList<PlaceableLayout> layouts,
            uint layoutId,

            NGuid assetId,
            HistoryIds ids,

            bool isPresenting,

            NativeArray<ShaderState> localShaderState,
            NativeSharedInt shaderStateHead,
            NativeFixedStack<int>.ParallelPopper shaderStateHoles,
            NativeArray<HideVolume> hideVolumes,
            float time,
            NativeArray<int> shaderStateIdsTmp,
        
            // script data
            Client client,
            NativeList<PrivateState> scriptStateStore,
            NativeSharedIntArray scriptIdHeads,
            NativeHashMap<UniqueScriptId, int> stateLookup,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeables,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,

            ulong debugId
            )
		{
            return new AddAssetsJob
            {
                _assetData = assetData,

                _rotatedAssetSize = rotatedAssetSize,

                _assetIndexStride = assetIndexStride,
                _assetsCount = assetsCount,

                _angle = angle,
                _localTileIndexI = localTileIndexI,
                _zoneIndexOriginI = zoneIndexOriginI,

                _layouts = layouts,
                _localLayoutId = layoutId,

                _assetId = assetId,
                _historyIds = ids,

                _isPresenting = isPresenting,

                _localShaderState = localShaderState,
                _shaderStateHead = shaderStateHead,
                _shaderStateHoles = shaderStateHoles,
                _hideVolumes = hideVolumes,
                _time = time,
                _shaderStateIdsTmp = shaderStateIdsTmp,

                _client = client,

                _scriptStateStore = scriptStateStore,
                _scriptIdHeads = scriptIdHeads,
                _stateLookup = stateLookup,
                _placeables = placeables,
                _placeableInfoMap = placeableInfoMap,

                _debugId = debugId
            };
		}

        #endregion // Factory Method

        public void Execute()
        {
            // Captured before any Add so ApplyToAssetRange can later start exactly at the first
            // new placeable.
            var preAssetCount = _assetData.ActiveLength;

            // Total placeables to create: counts (2, 1, 3) give 6, which also becomes the layout's
            // asset count and the number of script slots requested.
            var totalDataNeeded = bmath.cproduct(_assetsCount);

            var assetIndexStrideF = AssetMath.IndexedPositionToOffset(_assetIndexStride);
            // The starting offset is the zone origin plus the local tile, both converted from
            // index space; each loop then adds the converted stride per step.
            var indexTileF = AssetMath.IndexedPositionToOffset(_zoneIndexOriginI) + AssetMath.IndexedPositionToOffset(_localTileIndexI);

            if (_isPresenting)
            {
                // we only support creating shader states if we're going to present them immediately, because otherwise
                // at the time they're created, the camera will no longer be aligned with the zone they're part of, and
                // thus, we won't contribute to its occupancy.

                var cmd = new ShaderState.StateGen(_time);
                ShaderStateManager.AcquireShaderStateIds(_localShaderState, _shaderStateHead, _shaderStateHoles, _shaderStateIdsTmp, cmd);
            }
            
            // Advances once per created placeable, so placeable n gets _shaderStateIdsTmp[n] with
            // x outermost and z innermost.
            var shaderStateIdIndex = 0;

            var z = _localTileIndexI.x;
            var v = indexTileF.x;
            for (var i = 0; i < _assetsCount.x; i++)
            {
                var y = _localTileIndexI.y;
                var u = indexTileF.y;
                for (var j = 0; j < _assetsCount.y; j++)
                {

                    var x = _localTileIndexI.z;
                    var w = indexTileF.z;
                    for (var k = 0; k < _assetsCount.z; k++)
                    {
                        var bounds = new Bounds();

                        // Snapping keeps each position on the tile grid even as stride offsets
                        // accumulate in floats; the bounds then run from the snapped position by
                        // the already rotated size.
                        var pos = AssetMath.SnapToTileGrid(new float3(v, u, w));
                        bounds.SetMinMax(pos, pos + _rotatedAssetSize);

                        // Every placeable shares the angle and takes this step's shader state id;
                        // ScriptIndex is filled in later only for scripted assets.
                        var asset = new Placeable(pos, bounds, _angle, -1, _shaderStateIdsTmp[shaderStateIdIndex]);
                        _assetData.Add(asset);
                        shaderStateIdIndex++;

                        x += _assetIndexStride.z;
                        w += assetIndexStrideF.z;

                        _debugId++;
                    }

                    y += _assetIndexStride.y;
                    u += assetIndexStrideF.y;
                }

                z += _assetIndexStride.x;
                v += assetIndexStrideF.x;
            }

            // Stays default when the asset id is missing from _placeables, and the layout is still
            // added with that kind.
            PlaceableKind kind = default;
            
            if(totalDataNeeded > 0)
            {
                // we have at least one item of data to create
                if(_placeables.TryGetValue(_assetId, out var box))
                {
                    kind = box.Value.Kind;
                    if (box.Value.HasScript)
                    {
                        // this asset uses a script, so request script state slots, 
                        // 'totalDataNeeded' in total.

                        var scratch = new NativeList<int>(10, Allocator.Temp);

                        AssetsDataView.Index assetDataIndex = default;
                        PlaceableManager.TryGetAssetDataIndexForPlaceable(
                            _placeableInfoMap,
                            _assetId,
                            out assetDataIndex);

                        // The loop below reads totalDataNeeded entries from scratch, in the same
                        // order the placeables were appended.
                        StateMachineManager.RequestStateSlots(
                            _scriptStateStore,
                            _scriptIdHeads,
                            _stateLookup,
                            _client.Id,
                            totalDataNeeded, 
                            box, 
                            assetDataIndex,
                            scratch);

                        // the new placeables were just appended to the end of the asset
                        // data. We can now set the script index into each placeable
                        var b = _assetData.ActiveLength - totalDataNeeded;
                        // With 10 placeables before and 6 added, ActiveLength is 16 and b starts
                        // at 10, so scratch[0] goes to index 10 and scratch[5] to index 15.
                        for(var scrI = 0; scrI < totalDataNeeded; scrI++)
                        {
                            _assetData.UnsafeElementRef(b).ScriptIndex = scratch[scrI];
                            b++;
                        }
                    }
                }
            }

            // The count is narrowed to ushort, so one layout holds at most 65535 placeables.
            var layout = new PlaceableLayout(_localLayoutId, _localLayoutId, _assetId, kind, 
                _historyIds, (ushort)totalDataNeeded);

            _layouts.Add(ref layout);

            if (_isPresenting)
            {
                // only call this is in presentation mode
                var all = _assetData.FullAsArray();
                // Only the range from preAssetCount for totalDataNeeded entries is updated,
                // leaving the shader states of existing placeables as they were.
                ApplyHideVolumesJobHelpers.ApplyToAssetRange(_localShaderState, _hideVolumes, all, _time, preAssetCount, totalDataNeeded);
            }
        }
	}
}
