using System;
using Bounce;
using Bounce.BlobAssets;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Spaghet.Runtime;
using Spaghet.VM;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace DataModel.ClientZoneJobs
{
    /// <summary>
    /// Job that unpacks zone-file placeables into layouts and placeables, giving state slots to
    /// scripted pieces whose saved data lacks them.
    /// </summary>
    [BurstCompile]
    public struct UnpackSerializedPlaceablesJob : IJob
    {
        // <param name="srcPlaceables">Stream of bytes from a zone file: This will also receive the updated values of any newly assigned asset data indices.</param>
        // <param name="srcLayouts">Stream of bytes from a zone file: Layout information for each <b>asset</b>.</param>
        // <param name="dstAssetData">Target for the unpacked bytes.</param>
        // <param name="dstLayouts">Target for the unpacked bytes.</param>
        // <param name="tmpBounds">Temporary data that can increase performance. Content is destroyed.</param>
        // <param name="placeables">cached assetdata for fast lookup - we recompute actual bounds on the fly.</param>
        // <param name="zoneCoord">zone coordinate</param>
        // <param name="zoneOrigin">zone origin</param>
        public static UnpackSerializedPlaceablesJob Create(
            NativeList<SerializedPlaceable> srcPlaceables,
            NativeList<SerializedPlaceableLayout> srcLayouts,
            NativeGreedyList<Placeable> dstAssetData,
            NativeList<PlaceableLayout> dstLayouts,
            NativeList<Bounds> tmpBounds,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeables,
            short3 zoneCoord,
            float3 zoneOrigin,
            NativeList<PrivateState> scriptStateStore,
            NativeSharedIntArray scriptIdHeads,
            NativeHashMap<UniqueScriptId, int> stateLookup,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap)
        {
            // Layout ids are numbered from 1 by this job, so the destinations must start empty or
            // the ids would collide with earlier entries.
            BDebug.AssertHard(dstLayouts.Length == 0, "CollateLayouts: dstLayouts already contained data");
            BDebug.AssertHard(dstAssetData.FullLength == 0, "CollateLayouts: dstAssetData already contained data");

            return new UnpackSerializedPlaceablesJob()
            {
                _srcPlaceables = srcPlaceables,
                _srcLayouts = srcLayouts,
                _dstPlaceables = dstAssetData,
                _dstLayouts = dstLayouts,
                _tmpBounds = tmpBounds,
                _placeables = placeables,
                _zoneCoord = zoneCoord,
                _zoneOrigin = zoneOrigin,
                _scriptStateStore = scriptStateStore,
                _scriptIdHeads = scriptIdHeads,
                _stateLookup = stateLookup,
                _placeableInfoMap = placeableInfoMap
            };
        }

        private NativeList<SerializedPlaceable> _srcPlaceables;
        [ReadOnly] private NativeList<SerializedPlaceableLayout> _srcLayouts;

        private NativeGreedyList<Placeable> _dstPlaceables;
        private NativeList<PlaceableLayout> _dstLayouts;
        
        /// <summary>
        /// Temporary data so we don't have to reallocate over and over.
        /// </summary>
        private NativeList<Bounds> _tmpBounds;
        [ReadOnly] private NativeHashMap<NGuid, BlobView<PlaceableData>> _placeables;

        private short3 _zoneCoord;
        private float3 _zoneOrigin;

        private NativeList<PrivateState> _scriptStateStore;
        private NativeSharedIntArray _scriptIdHeads;
        private NativeHashMap<UniqueScriptId, int> _stateLookup;
        [ReadOnly] private NativeHashMap<NGuid, PlaceableLoadState> _placeableInfoMap;

        public void Execute()
        {
            uint resultCount = 0;
            int nl = _srcLayouts.Length;

            // One bounds entry per source layout, indexed by layout. Every entry is written in the
            // first pass before the second pass reads it.
            _tmpBounds.Resize(nl, NativeArrayOptions.UninitializedMemory);

            NativeList<int> stateIndicesTmp = new NativeList<int>(10, Allocator.Temp);
            // Running flat offset into the source placeables. Each layout owns AssetCount
            // consecutive entries starting here.
            int offsetInPlaceables = 0;

            for (int l = 0; l < nl; l++)
            {
                ref SerializedPlaceableLayout layout = ref _srcLayouts.ElementReadOnlyRef(l);

                // Does this prefab exist?
                PlaceableKind kind = (PlaceableKind)0; // Default to prop - invalid Placeables will convert to Props.

                // Stays default when the placeable id is unknown, and the kind then stays at 0.
                Bounds boundsForEachPlaceablePlusRandomization = default;

                if (_placeables.TryGetValue(layout.PlaceableId.Value, out var placeable))
                {
                    kind = placeable.Value.Kind;
                    boundsForEachPlaceablePlusRandomization = placeable.Value.ColliderBoundsBound;

                    // Should we have a state or not?
                    if (placeable.Value.HasScript != layout.HasStateMachineScriptState)
                    {
                        // Exclusive end of this layout's range of source placeables. With offset 5
                        // and AssetCount 3 it is 8, covering entries 5, 6 and 7.
                        int endFlat = offsetInPlaceables + layout.AssetCount;
                        if (placeable.Value.HasScript)
                        {
                            // There are definitely some unavoidable errors in pack-unpack.
                            // Because Spaghets were added after V1, this data might not have any
                            // associated states. So we'll discard it then.
                            PlaceableManager.TryGetAssetDataIndexForPlaceable(_placeableInfoMap, layout.PlaceableId.Value, out var placeableAssetInfoIndex);

                            stateIndicesTmp.Clear();
                            // One slot is requested per asset in the layout, and slot j goes to
                            // the layout's j-th placeable.
                            StateMachineManager.RequestStateSlots(_scriptStateStore, _scriptIdHeads, _stateLookup, 0, layout.AssetCount, placeable, placeableAssetInfoIndex, stateIndicesTmp);
                            for (int i = offsetInPlaceables, j = 0; i < endFlat; i++, j++)
                            {
                                _srcPlaceables.ElementRef(i).ScriptIndex = stateIndicesTmp[j];
                            }
                        }
                        else
                        {
                            for (int i = offsetInPlaceables; i < endFlat; i++)
                            {
                                // -1 marks the placeable as having no script state, for pieces
                                // whose asset has no script while the saved data carried one.
                                _srcPlaceables.ElementRef(i).ScriptIndex = -1;
                            }
                        }
                    }
                    
                }
                _tmpBounds[l] = boundsForEachPlaceablePlusRandomization;
                
                // Compute new Layouts for these placeables.
                uint id = ++resultCount;
                // Ids count up from 1, so the third layout gets id 3.
                _dstLayouts.Add(new PlaceableLayout(id, id, layout.PlaceableId.Value, kind, default, layout.AssetCount));
                
                // Advanced for unknown placeables as well, so later layouts still line up with
                // their own source entries.
                offsetInPlaceables += layout.AssetCount;
            }

            // We need to construct a flat list that is large enough to hold all these Transforms.
            if (_dstPlaceables.Capacity < _srcPlaceables.Length)
            {
                _dstPlaceables.Capacity = _srcPlaceables.Length;
            }

            // The destination is sized to match the source one-to-one, so each transformIndex
            // addresses the same piece in both lists.
            _dstPlaceables.ActiveLength = _srcPlaceables.Length;

            int transformIndex = 0;
            // Second pass, kept apart from the first so that bounds are known before conversion.
            // transformIndex walks the flat lists in layout order.
            for (int l = 0; l < nl; l++)
            {
                ref var layout = ref _dstLayouts.ElementReadOnlyRef(l);

                // Unpack those assets. We must run this in lockstep with computing the bounds, so we can correctly build the set from the source data.
                if (layout.AssetCount > 0)
                {
                    Bounds bounds = _tmpBounds[l];
                    switch (layout.Kind)
                    {
                        case PlaceableKind.Prop:
                            for (int i = 0; i < layout.AssetCount; i++)
                            {
                                // Props get the bounds by ref, so the conversion can change them
                                // and the change carries over to the next prop in the same layout.
                                _srcPlaceables[transformIndex].ToProp(_zoneOrigin, ref bounds, ref _dstPlaceables.UnsafeElementRef(transformIndex));
                                transformIndex++;
                            }
                            
                            break;
                        case PlaceableKind.Tile:
                            float3 size = bounds.size;
                            for (int i = 0; i < layout.AssetCount; i++)
                            {
                                _srcPlaceables.ElementReadOnlyRef(transformIndex).ToTile(_zoneOrigin, size, ref _dstPlaceables.UnsafeElementRef(transformIndex));
                                transformIndex++;
                            }
                            break;
                        case PlaceableKind.Symmetric:
                            for (int i = 0; i < layout.AssetCount; i++)
                            {
                                _srcPlaceables.ElementReadOnlyRef(transformIndex).ToUnknown(_zoneOrigin, ref _dstPlaceables.UnsafeElementRef(transformIndex));
                                transformIndex++;
                            }
                            break;
                        default:
                            // Only Prop, Tile and Symmetric kinds can be unpacked.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }

        public readonly struct LayoutIndexAndBounds
        {
            public readonly int LayoutIndex;
            public readonly Bounds Bounds;

            public LayoutIndexAndBounds(int layoutIndex, Bounds bounds)
            {
                LayoutIndex = layoutIndex;
                Bounds = bounds;
            }

            public void Deconstruct(out int layoutIndex, out Bounds bounds)
            {
                layoutIndex = LayoutIndex;
                bounds = Bounds;
            }
        }
    }
}
