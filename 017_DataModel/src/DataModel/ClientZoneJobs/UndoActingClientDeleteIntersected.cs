/*
 * Restores assets that were removed from layouts and kept in a separate list alongside a matching
 * layout list. The full asset list is copied to a scratch list and rebuilt in layout order. At
 * each zero-count layout whose id matches the next saved layout, the saved assets are inserted and
 * the layout is replaced by one built from the saved entry with the given history ids. These
 * zero-count layouts match the placeholders ActingClientDeleteMatchingAssetsJob adds after each
 * layout it removes assets from. Saved layouts must all be matched, in order, or the job throws.
 */
using System;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace DataModel.ClientZoneJobs
{
    [BurstCompile]
    public struct UndoActingClientDeleteIntersected : IJob
    {
        private NativeGreedyList<Placeable> _actingClientsAssetData;
        private NativeList<PlaceableLayout> _actingClientsAssetToLayoutMapping;
        private NativeGreedyList<Placeable> _assetData;
        private NativeList<PlaceableLayout> _layouts;
        private HistoryIds _historyIds;

        /// <summary>
        /// Scratch copy of the full asset list, read from index 0; it must be empty on entry.
        /// </summary>
        private NativeList<Placeable> _oldAssetDataTmp;

        public static UndoActingClientDeleteIntersected Create(NativeGreedyList<Placeable> actingClientsTransforms, NativeList<PlaceableLayout> actingClientsAssetToLayoutMapping, NativeGreedyList<Placeable> transforms, NativeList<PlaceableLayout> activeLayouts, HistoryIds historyIds, NativeList<Placeable> oldAssetDataTmp)
        {
            return new UndoActingClientDeleteIntersected()
            {
                _actingClientsAssetData = actingClientsTransforms,
                _actingClientsAssetToLayoutMapping = actingClientsAssetToLayoutMapping,
                _assetData = transforms,
                _layouts = activeLayouts,
                _historyIds = historyIds,
                _oldAssetDataTmp = oldAssetDataTmp
            };
        }

        public void Execute()
        {
            var actingClientsTransforms = _actingClientsAssetData.ActiveAsArray();
            if (actingClientsTransforms.Length > 0)
            {
                var numActiveLayouts = _layouts.Length;
                var numActingClientLayouts = _actingClientsAssetToLayoutMapping.Length;
                // Sizing is the old full length plus all saved counts; for example, 6 old entries
                // and saved counts 1 and 2 need a capacity of at least 9.
                var transformsSize = _assetData.FullLength;
                for (int i = 0; i < numActingClientLayouts; ++i)
                {
                    var acLayout = _actingClientsAssetToLayoutMapping[i];
                    transformsSize +=  acLayout.AssetCount;
                }
                
                _oldAssetDataTmp.AddRange(_assetData.FullAsArray());
                _assetData.Clear();
                if (_assetData.Capacity < transformsSize)
                {
                    _assetData.Capacity = transformsSize;
                }

                int ic = 0;
                int ia = 0;
                int transformCount = 0;

                int pil = 0;
                // Each iteration first copies the layout's own assets, so a matched placeholder's
                // restored assets land right after the assets its predecessor kept.
                for (int aili = 0; aili < numActiveLayouts; ++aili)
                {
                    var activeLayout = _layouts[aili];
                    var numTransforms = activeLayout.AssetCount;
                    _assetData.AddRange(_oldAssetDataTmp, ia, numTransforms);
                    transformCount += numTransforms;
                    ia += numTransforms;

                    if (pil > numActingClientLayouts)
                    {
                        throw new Exception("Read past the end of the restore list");
                    }

                    if ((pil < numActingClientLayouts) && (activeLayout.CzaLocalUniqueId == _actingClientsAssetToLayoutMapping[pil].CzaLocalUniqueId))
                    {
                        // A matched layout must be an empty placeholder; any assets already in it
                        // would sit alongside the restored ones and break the counts.
                        if (activeLayout.AssetCount != 0)
                        {
                            throw new Exception("UndoActingClientDeleteIntersected: Expected deleted layout to have AssetCount of 0");
                        }

                        var actingClientLayout = _actingClientsAssetToLayoutMapping[pil];
                        var newLayoutAssetCount = actingClientLayout.AssetCount;
                        var oldLength = _assetData.ActiveLength;
                        _assetData.AddRange(actingClientsTransforms, ic, newLayoutAssetCount);
                        transformCount += newLayoutAssetCount;
                        ic += newLayoutAssetCount;

                        // Since the layout knows its asset count, we have to reset back for when the act on version of the layout
                        // will be used. We cannot rely on at-rest values being determinable otherwise.
                        _actingClientsAssetToLayoutMapping[pil] = actingClientLayout;

                        // The layout is rebuilt from the saved entry rather than edited, so its
                        // id, FollowsId, AssetId and Kind come from the mapping and only the
                        // history ids are new.
                        var newLayout = new PlaceableLayout(actingClientLayout.CzaLocalUniqueId, actingClientLayout.FollowsId, actingClientLayout.AssetId, actingClientLayout.Kind, _historyIds, actingClientLayout.AssetCount);
                        _layouts[aili] = newLayout;
                        ++pil;
                    }
                }

                if (pil != _actingClientsAssetToLayoutMapping.Length)
                {
                    throw new Exception("Did not undo all the deletes required");
                }
                
                // The rest of the scratch copy, the entries past the last layout's assets, is
                // appended; ActiveLength is then cut back to the count owned by layouts.
                _assetData.AddRange(_oldAssetDataTmp, ia, (_oldAssetDataTmp.Length - ia));
                _assetData.ActiveLength = transformCount;

                FollowOnScanner.AssertValid(_layouts);
            }
        }
    }
}
