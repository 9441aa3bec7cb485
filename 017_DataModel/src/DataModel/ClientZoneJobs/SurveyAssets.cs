/*
 * Walks the layouts in order, keeping a running asset index, since each layout owns the next
 * AssetCount entries of _assets. Enabled assets are gathered into a per-id Summary in a temporary
 * hash map. A list keeps the order in which ids first appear. A second pass then appends one
 * AssetSurveyEntry per id that has at least one enabled asset. Results, dynamic roots and missing
 * ids are only appended to the caller's lists, never cleared, and the temporary collections are
 * disposed at the end.
 */
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;

namespace DataModel.ClientZoneJobs
{
    /// <summary>
    /// Summarises one asset set for the presentation: one entry per placeable id with the number
    /// of enabled pieces, the bounds around them and the range of layouts that hold them (other
    /// ids inside that range are skipped by the readers). Layouts of ids in dynamicPlaceableIds
    /// become dynamic roots instead; ids the placeable info map does not hold as registered (loaded)
    /// yet are left out and, unless allowMissingLayoutCullingGroups is false, listed as missing once.
    /// secondaryIndex tags which list of the set the entries describe.
    /// </summary>
    [BurstCompile]
    public struct SurveyAssets : IJob
    {
        private uint _dataSetIndex;
        [ReadOnly] private NativeArray<Placeable> _assets;
        [ReadOnly] private NativeArray<PlaceableLayout> _layouts;
        /// <summary>
        /// Only appended to here; the caller owns and clears it.
        /// </summary>
        private NativeList<AssetSurveyEntry> _results;
        private NativeList<DynamicPlaceableRoot> _dynamicPlaceables;
        [ReadOnly] private NativeList<NGuid> _dynamicPlaceableIds;
        [ReadOnly] private NativeHashMap<NGuid, PlaceableLoadState> _placeableInfoMap;
        private NativeList<NGuid> _missingPlaceables;
        private byte _secondaryIndex;
        private bool _allowMissing;

        public static SurveyAssets Create(uint dataSetIndex, NativeArray<Placeable> assets, NativeArray<PlaceableLayout> layouts,
            NativeList<AssetSurveyEntry> results, NativeList<DynamicPlaceableRoot> dynamicPlaceables, NativeList<NGuid> dynamicPlaceableIds,
            NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap, NativeList<NGuid> missingPlaceables, byte secondaryIndex = 0, bool allowMissingLayoutCullingGroups = true)
        {
            return new SurveyAssets
            {
                _dataSetIndex = dataSetIndex,
                _assets = assets,
                _layouts = layouts,
                _results = results,
                _dynamicPlaceables = dynamicPlaceables,
                _dynamicPlaceableIds = dynamicPlaceableIds,
                _placeableInfoMap = placeableInfoMap,
                _missingPlaceables = missingPlaceables,
                _secondaryIndex = secondaryIndex,
                _allowMissing = allowMissingLayoutCullingGroups
            };
        }

        /// <summary>
        /// Count of enabled assets, the bounds around them, and the first and last layout index
        /// where the id appears.
        /// </summary>
        private struct Summary
        {
            public int Count;
            public Bounds Bounds;
            public int FirstLayoutIndex;
            public int LastLayoutIndex;
        }

        public unsafe void Execute()
        {
            var order = new NativeList<NGuid>(8, Allocator.Temp);
            var summaries = new NativeHashMap<NGuid, Summary>(8, Allocator.Temp);

            // assetIndex is advanced before any layout is skipped, so skipped layouts still use up
            // their assets. For example, with a disabled layout of 3 and then one of 2, the second
            // covers assets 3 and 4.
            var assetIndex = 0;
            for (var li = 0; li < _layouts.Length; ++li)
            {
                var layout = _layouts[li];
                var start = assetIndex;
                assetIndex += layout.AssetCount;
                if (layout.IsDisabled || layout.AssetCount == 0)
                {
                    continue;
                }

                var id = layout.AssetId;
                if (Contains(_dynamicPlaceableIds, id))
                {
                    // The root points at the layout's first asset inside _assets' memory, so it is
                    // usable only while _assets is.
                    _dynamicPlaceables.Add(new DynamicPlaceableRoot((Placeable*)_assets.GetUnsafeReadOnlyPtr() + start, layout.AssetCount));
                    continue;
                }

                if (!PlaceableManager.PlaceableIsRegistered(_placeableInfoMap, id))
                {
                    // The id is checked against everything already in _missingPlaceables,
                    // including entries from earlier runs, so each missing id is listed once.
                    if (_allowMissing && !Contains(_missingPlaceables, id))
                    {
                        _missingPlaceables.Add(id);
                    }
                    continue;
                }

                // When the id is new, summary is default with Count 0.
                var found = summaries.TryGetValue(id, out var summary);
                for (var ai = start; ai < assetIndex; ++ai)
                {
                    var asset = _assets[ai];
                    if (asset.DisabledBy.IsSet)
                    {
                        continue;
                    }
                    if (summary.Count > 0)
                    {
                        summary.Bounds.Encapsulate(asset.SelectionBounds);
                    }
                    else
                    {
                        // The first enabled asset sets the bounds outright, so the default zero
                        // bounds at the origin are never included.
                        summary.Bounds = asset.SelectionBounds;
                    }
                    summary.Count++;
                }

                // A layout whose assets are all disabled still records its range and order; such
                // ids are dropped at the Count check below.
                if (!found)
                {
                    summary.FirstLayoutIndex = li;
                    order.Add(id);
                }
                // The range spans every layout between the first and last appearance, so an id
                // found in layouts 0 and 5 gets (0, 5).
                summary.LastLayoutIndex = li;
                summaries[id] = summary;
            }

            // Results follow the order of first appearance rather than the hash map's order.
            for (var i = 0; i < order.Length; i++)
            {
                var id = order[i];
                var summary = summaries[id];
                if (summary.Count == 0)
                {
                    continue;
                }
                _results.Add(new AssetSurveyEntry(id, summary.Count, summary.Bounds, _dataSetIndex, _secondaryIndex,
                    new LayoutSubsection(summary.FirstLayoutIndex, summary.LastLayoutIndex)));
            }

            order.Dispose();
            summaries.Dispose();
        }

        /// <summary>
        /// A linear scan over the list.
        /// </summary>
        private static bool Contains(NativeList<NGuid> ids, NGuid id)
        {
            for (var i = 0; i < ids.Length; i++)
            {
                if (ids[i] == id)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
