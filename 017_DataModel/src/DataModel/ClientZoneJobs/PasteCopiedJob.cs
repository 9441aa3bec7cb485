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
	/// <summary>
	/// Appends the copied placeables that land in this zone, moved from the copy's origin to the
	/// paste origin and turned by the paste angle. Each copied layout with assets in the zone
	/// becomes one new layout; the first leads and the rest follow it, so the paste is undone as
	/// one batch.
	/// </summary>
	[BurstCompile]
	public struct PasteCopiedJob : IJob
	{
        HistoryIds _historyIds;
        short3 _zoneCoord;

        NativeGreedyList<Placeable> _assetData;
        NativeList<PlaceableLayout> _layouts;
        NativeIdGeneratorInt64 _layoutIdGenerator;
        Bounds _zoneBounds;

        [ReadOnly] NativeArray<Copied.Layout> _srcLayouts;
        [ReadOnly] NativeArray<PlaceableCopyDataV2> _srcAssets;

        NativeList<PrivateState> _scriptStateStore;
        NativeSharedIntArray _scriptIdHeads;
        NativeHashMap<UniqueScriptId, int> _stateLookup;
        [ReadOnly] NativeHashMap<NGuid, BlobView<PlaceableData>> _placeables;
        [ReadOnly] NativeHashMap<NGuid, PlaceableLoadState> _placeableInfoMap;

        [NativeDisableContainerSafetyRestriction]
        NativeArray<ShaderState> _localShaderState;
        NativeSharedInt _shaderStateHead;
        NativeFixedStack<int>.ParallelPopper _shaderStateHoles;
        NativeArray<HideVolume> _hideVolumes;
        float _time;

        float3 _pasteOrigin;
        float3 _copiedOrigin;
        byte _angle;

        Client _client;
        bool _isPresenting;
        NativeFixedStack<short3>.ParallelPusher _zonePusher;
        NativeList<int> _shaderStateIdsTmp;

        #region Factory Method

        public static PasteCopiedJob Create(
            HistoryIds ids,
            short3 zoneCoord,
            NativeGreedyList<Placeable> assetData,
            NativeList<PlaceableLayout> layouts,
            NativeIdGeneratorInt64 layoutIdGenerator,
            Bounds zoneBounds,

            NativeArray<Copied.Layout> srcLayouts,
            NativeArray<PlaceableCopyDataV2> srcAssets,

            // script data
            NativeList<PrivateState> scriptStateStore,
            NativeSharedIntArray scriptIdHeads,
            NativeHashMap<UniqueScriptId, int> stateLookup,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeables,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,

            NativeArray<ShaderState> localShaderState,
            NativeSharedInt shaderStateHead,
            NativeFixedStack<int>.ParallelPopper shaderStateHoles,
            NativeArray<HideVolume> hideVolumes,
            float time,

            float3 pasteOrigin,
            float3 copiedOrigin,
            byte angle,

            Client client,
            bool isPresenting,
            NativeFixedStack<short3>.ParallelPusher zonePusher,
            NativeList<int> shaderStateIdsTmp
            )
		{
            return new PasteCopiedJob
            {
                _historyIds = ids,
                _zoneCoord = zoneCoord,
                _assetData = assetData,
                _layouts = layouts,
                _layoutIdGenerator = layoutIdGenerator,
                _zoneBounds = zoneBounds,

                _srcLayouts = srcLayouts,
                _srcAssets = srcAssets,

                _scriptStateStore = scriptStateStore,
                _scriptIdHeads = scriptIdHeads,
                _stateLookup = stateLookup,
                _placeables = placeables,
                _placeableInfoMap = placeableInfoMap,

                _localShaderState = localShaderState,
                _shaderStateHead = shaderStateHead,
                _shaderStateHoles = shaderStateHoles,
                _hideVolumes = hideVolumes,
                _time = time,

                _pasteOrigin = pasteOrigin,
                _copiedOrigin = copiedOrigin,
                _angle = angle,

                _client = client,
                _isPresenting = isPresenting,
                _zonePusher = zonePusher,
                _shaderStateIdsTmp = shaderStateIdsTmp
            };
		}

        #endregion // Factory Method

        public void Execute()
        {
            var preAssetCount = _assetData.ActiveLength;
            var rotation = AssetMath.DecodeAngleToQuaternion(_angle);
            var scratch = new NativeList<int>(10, Allocator.Temp);
            var leadingLayoutId = PlaceableLayout.UNSET_LAYOUT_ID;

            // Copied assets are stored back to back in layout order, so each layout owns the next
            // AssetCount entries.
            var srcIndex = 0;
            for (var li = 0; li < _srcLayouts.Length; li++)
            {
                var srcLayout = _srcLayouts[li];
                var endIndex = srcIndex + srcLayout.AssetCount;

                // An asset missing from the database is pasted as a unit box standing on its
                // origin, as the copy measured it.
                PlaceableKind kind = default;
                var shapeBound = new Bounds(new Vector3(0f, 0.5f, 0f), Vector3.one);
                var hasPlaceable = _placeables.TryGetValue(srcLayout.AssetId, out var box);
                if (hasPlaceable)
                {
                    kind = box.Value.Kind;
                    shapeBound = box.Value.ColliderBoundsBound;
                }

                var layoutStart = _assetData.ActiveLength;
                for (; srcIndex < endIndex; srcIndex++)
                {
                    ref readonly var src = ref _srcAssets.ElementReadOnlyRef(srcIndex);
                    var rot = (byte)((src.Rotation + _angle) % AssetMath.STEPS_IN_360_DEGREES);
                    float3 origin;
                    var bounds = new Bounds();
                    if (kind == PlaceableKind.Tile)
                    {
                        // A tile's origin is its min corner, which does not stay the min corner
                        // when turned, so its centre is moved and the corner found again from the
                        // turned size.
                        var size = (float3)shapeBound.size;
                        var centre = src.Origin + AssetMath.RotateTileSize(size, src.Rotation) * 0.5f;
                        var rotatedSize = AssetMath.RotateTileSize(size, rot);
                        origin = AssetMath.SnapToTileGrid(ToPastePos(rotation, centre) - rotatedSize * 0.5f);
                        bounds.SetMinMax(origin, origin + rotatedSize);
                    }
                    else
                    {
                        origin = AssetMath.SnapPosToNearestHundredth(ToPastePos(rotation, src.Origin));
                        bounds = AssetMath.RotatePropBounds(in shapeBound, origin, rot);
                    }

                    // Every zone the paste touches runs this job, and each keeps only the assets
                    // whose origin lies inside it.
                    if (!AssetMath.PointInZoneBounds(_zoneBounds, origin))
                    {
                        continue;
                    }

                    // -1 marks no script state and 0 no shader state; both are set below.
                    _assetData.Add(new Placeable(origin, bounds, rot, -1, 0));
                }

                var count = _assetData.ActiveLength - layoutStart;
                if (count == 0)
                {
                    continue;
                }

                if (hasPlaceable && box.Value.HasScript)
                {
                    scratch.Clear();
                    PlaceableManager.TryGetAssetDataIndexForPlaceable(_placeableInfoMap, srcLayout.AssetId, out var assetDataIndex);
                    StateMachineManager.RequestStateSlots(
                        _scriptStateStore,
                        _scriptIdHeads,
                        _stateLookup,
                        _client.Id,
                        count,
                        box,
                        assetDataIndex,
                        scratch);
                    for (var i = 0; i < count; i++)
                    {
                        _assetData.UnsafeElementRef(layoutStart + i).ScriptIndex = scratch[i];
                    }
                }

                // The 64-bit generated id is truncated to uint to match CzaLocalUniqueId.
                var layoutId = (uint)_layoutIdGenerator.GenId();
                if (leadingLayoutId == PlaceableLayout.UNSET_LAYOUT_ID)
                {
                    leadingLayoutId = layoutId;
                }
                var layout = new PlaceableLayout(layoutId, leadingLayoutId, srcLayout.AssetId, kind, _historyIds, (ushort)count);
                _layouts.Add(ref layout);
            }

            var totalPasted = _assetData.ActiveLength - preAssetCount;
            if (totalPasted == 0)
            {
                return;
            }

            // Only zones that received assets are kept by the board's paste.
            _zonePusher.Push(_zoneCoord);

            if (_isPresenting)
            {
                // As in AddAssetsJob, shader states are only created when presenting at once.
                _shaderStateIdsTmp.Resize(totalPasted, NativeArrayOptions.UninitializedMemory);
                var cmd = new ShaderState.StateGen(_time);
                ShaderStateManager.AcquireShaderStateIds(_localShaderState, _shaderStateHead, _shaderStateHoles, _shaderStateIdsTmp.AsArray(), cmd);
                for (var i = 0; i < totalPasted; i++)
                {
                    _assetData.UnsafeElementRef(preAssetCount + i).ShaderStateId = _shaderStateIdsTmp[i];
                }

                var all = _assetData.FullAsArray();
                ApplyHideVolumesJobHelpers.ApplyToAssetRange(_localShaderState, _hideVolumes, all, _time, preAssetCount, totalPasted);
            }
        }

        /// <summary>
        /// Turns a copy-relative position about the copy's origin and puts that origin on the
        /// paste origin.
        /// </summary>
        float3 ToPastePos(quaternion rotation, float3 copiedPos)
        {
            return _pasteOrigin + math.mul(rotation, copiedPos - _copiedOrigin);
        }
	}
}
