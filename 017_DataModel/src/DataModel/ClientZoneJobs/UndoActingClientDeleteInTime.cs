/*
 * Puts previously removed assets back into the packed asset list. The list's full contents go into
 * a scratch list, and the list is rebuilt layout by layout: each active layout's own assets are
 * copied back. When a layout's id equals the next saved layout, that zero-count layout receives
 * the saved count, the given history ids and the saved assets. Saved entries must appear in the
 * same order as the active layouts and every one must be found, or an exception is thrown. The old
 * tail past the last layout is appended at the end.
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
    public struct UndoActingClientDeleteInTime : IJob
    {
        private NativeGreedyList<Placeable> _actingClientsTransforms;
        private NativeList<PlaceableLayout> _actingClientsAssetToLayoutMapping;
        private NativeGreedyList<Placeable> _transforms;
        private NativeList<PlaceableLayout> _activeLayouts;
        private HistoryIds _historyIds;

        /// <summary>
        /// Scratch copy of the full asset list; it is read from index 0, so it must be empty on
        /// entry.
        /// </summary>
        private NativeList<Placeable> _oldTransformsTmp;

        public static UndoActingClientDeleteInTime Create(NativeGreedyList<Placeable> actingClientsTransforms, NativeList<PlaceableLayout> actingClientsAssetToLayoutMapping, NativeGreedyList<Placeable> transforms, NativeList<PlaceableLayout> activeLayouts, HistoryIds historyIds, NativeList<Placeable> oldTransformsTmp)
        {
            return new UndoActingClientDeleteInTime()
            {
                _actingClientsTransforms = actingClientsTransforms,
                _actingClientsAssetToLayoutMapping = actingClientsAssetToLayoutMapping,
                _transforms = transforms,
                _activeLayouts = activeLayouts,
                _historyIds = historyIds,
                _oldTransformsTmp = oldTransformsTmp
            };
        }

        public void Execute()
        {
            var actingClientsTransforms = _actingClientsTransforms.ActiveAsArray();
            if (actingClientsTransforms.Length > 0)
            {
                var numActiveLayouts = _activeLayouts.Length;
                var numActingClientLayouts = _actingClientsAssetToLayoutMapping.Length;
                // The full length plus every saved count is the most the rebuilt list can hold, so
                // capacity is raised once before copying.
                var transformsSize = _transforms.FullLength;
                for (int i = 0; i < numActingClientLayouts; ++i)
                {
                    var acLayout = _actingClientsAssetToLayoutMapping[i];
                    transformsSize +=  acLayout.AssetCount;
                }
                
                _oldTransformsTmp.AddRange(_transforms.FullAsArray());
                _transforms.Clear();
                if (_transforms.Capacity < transformsSize)
                {
                    _transforms.Capacity = transformsSize;
                }

                // ic reads the saved assets, ia reads the scratch copy, transformCount counts
                // assets owned by layouts, and pil is the next saved layout to match.
                int ic = 0;
                int ia = 0;
                int transformCount = 0;

                int pil = 0;
                
                
                for (int aili = 0; aili < numActiveLayouts; ++aili)
                {
                    var activeLayout = _activeLayouts[aili];
                    var numTransforms = activeLayout.AssetCount;
                    _transforms.AddRange(_oldTransformsTmp, ia, numTransforms);
                    transformCount += numTransforms;
                    ia += numTransforms;

                    if (pil > numActingClientLayouts)
                    {
                        throw new Exception("Read past the end of the restore list");
                    }

                    if ((pil < numActingClientLayouts) && (activeLayout.CzaLocalUniqueId == _actingClientsAssetToLayoutMapping[pil].CzaLocalUniqueId))
                    {
                        // A matched layout that still holds assets no longer lines up with the
                        // saved mapping, so the job stops rather than mix the two.
                        if (activeLayout.AssetCount != 0)
                        {
                            throw new Exception("If we are restoring then we must have deleted everything previously");
                        }

                        var actingClientLayout = _actingClientsAssetToLayoutMapping[pil];
                        activeLayout.HistoryIds = _historyIds;
                        activeLayout.AssetCount = actingClientLayout.AssetCount;
                        
                        var oldLength = _transforms.ActiveLength;
                        _transforms.AddRange(actingClientsTransforms, ic, actingClientLayout.AssetCount);
                        transformCount += actingClientLayout.AssetCount;
                        ic += actingClientLayout.AssetCount;
                        ++pil;
                    }
                    
                    _activeLayouts[aili] = activeLayout;
                }

                // Example: layouts A(2), X(0), C(1) with saved X(1). A copies two old assets, X
                // takes the saved asset and count 1, and C copies the third old asset, giving
                // ActiveLength 4 and pil 1.
                if (pil != _actingClientsAssetToLayoutMapping.Length)
                {
                    throw new Exception("Did not undo all the deletes required");
                }
                
                _transforms.AddRange(_oldTransformsTmp, ia, (_oldTransformsTmp.Length - ia));
                // ActiveLength counts only layout-owned assets, leaving the appended old tail
                // outside the active range.
                _transforms.ActiveLength = transformCount;

                FollowOnScanner.AssertValid(_activeLayouts);
            }
        }
    }
}
