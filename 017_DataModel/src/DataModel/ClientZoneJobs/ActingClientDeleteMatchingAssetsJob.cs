/*
 * Removes selected assets from the packed asset list and keeps them for later restoration. Assets
 * sit in layout order, and each layout owns AssetCount consecutive entries, so one read cursor and
 * one write cursor walk layouts and assets together. A layout predicate picks which layouts may
 * lose assets, and an asset predicate picks which of their assets go. Removed assets move to the
 * deleted list and the survivors are compacted down in place. Each layout that loses assets gets a
 * new id, used both for a deleted-layout entry holding the removed count and for a zero-count
 * placeholder placed right after the shrunk layout.
 */
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace DataModel.ClientZoneJobs
{
    /// <summary>
    /// Layout filter for area deletes: defers to AssetHelperTasks.LayoutSuitableToOperateOn,
    /// comparing global or local history ids as chosen at construction.
    /// </summary>
    public struct DeleteIntersectingLayoutPredicate : IDeleteLayoutPredicate
    {
        private readonly HistoryIds _pointInTime;
        private readonly bool _useGlobalHistoryId;

        public DeleteIntersectingLayoutPredicate(HistoryIds pointInTime, bool useGlobalHistoryId)
        {
            _pointInTime = pointInTime;
            _useGlobalHistoryId = useGlobalHistoryId;
        }

        public bool LayoutSuitableToDeleteFrom(ref PlaceableLayout layout)
        {
            // Point in time says that we should pretend to completely erase "the future". 
            // More specifically, we want to do a deletion where the region gets "filled" at the point in time
            return AssetHelperTasks.LayoutSuitableToOperateOn(_useGlobalHistoryId, layout.HistoryIds, _pointInTime);
        }
    }

    /// <summary>
    /// Asset filter for area deletes: an asset goes if its selection bounds overlap the selection's
    /// bounds at all, by Unity's Bounds.Intersects; the bounds are copied when the predicate is
    /// built.
    /// </summary>
    public struct DeleteIntersectingDeletePredicate : IDeleteAssetPredicate
    {
        private Bounds _selectionBounds;

        public DeleteIntersectingDeletePredicate(Selection selection)
        {
            _selectionBounds = selection.Bounds;
        }

        public bool ShouldDelete(ref Placeable asset)
        {
            return asset.SelectionBounds.Intersects(_selectionBounds);
        }
    }

    /// <summary>
    /// Layout filter for single deletes: only a layout whose stored history id equals the
    /// selection's point in time exactly (global or local, as chosen) qualifies, so older and newer
    /// layouts are skipped.
    /// </summary>
    public struct DeleteSingleLayoutPredicate : IDeleteLayoutPredicate
    {
        private readonly HistoryIds _pointInTime;
        private readonly bool _useGlobalIds;

        public DeleteSingleLayoutPredicate(Selection selection, bool useGlobalIds)
        {
            _pointInTime = selection.PointInTime;
            _useGlobalIds = useGlobalIds;
        }

        public bool LayoutSuitableToDeleteFrom(ref PlaceableLayout layout)
        {
            // For single operations, we don't create new active history ids
            // As such, we use the stored history id (which MUST equal the exact history id on which the operation acts,
            // because of the rules of death in regards to disabling
            if (_useGlobalIds)
            {
                return layout.HistoryIds.GlobalHistoryId == _pointInTime.GlobalHistoryId;
            }
            else
            {
                return layout.HistoryIds.LocalHistoryId == _pointInTime.LocalHistoryId;
            }
        }
    }

    /// <summary>
    /// Asset filter for single deletes: only assets whose selection bounds equal the selection's
    /// bounds under Unity's Bounds equality qualify, so a neighbour that merely overlaps stays.
    /// </summary>
    public struct DeleteSingleDeletePredicate : IDeleteAssetPredicate
    {
        private Bounds _selectionBounds;

        public DeleteSingleDeletePredicate(Selection selection)
        {
            _selectionBounds = selection.Bounds;
        }

        public bool ShouldDelete(ref Placeable asset)
        {
            return asset.SelectionBounds == _selectionBounds;
        }
    }

    [BurstCompile]
    public struct ActingClientDeleteMatchingAssetsJob<L, A> : IJob
        where L : IDeleteLayoutPredicate where A : IDeleteAssetPredicate
    {
        private NativeGreedyList<Placeable> _assetData;
        private NativeList<PlaceableLayout> _layouts;
        private NativeGreedyList<Placeable> _deleted;
        private NativeList<PlaceableLayout> _deletedLayouts;
        private NativeIdGeneratorInt64 _layoutIdGenerator;
        /// <summary>
        /// Scratch list: Execute appends the current layouts and reads them from index 0, so it
        /// must be empty on entry.
        /// </summary>
        private NativeList<PlaceableLayout> _oldLayoutsTmp;

        private L _layoutPredicate;
        private A _assetPredicate;

        public static ActingClientDeleteMatchingAssetsJob<L, A> Create(NativeGreedyList<Placeable> assetData,
            NativeList<PlaceableLayout> layouts,
            NativeGreedyList<Placeable> deleted,
            NativeList<PlaceableLayout> deletedLayouts,
            NativeIdGeneratorInt64 layoutIdGenerator,
            NativeList<PlaceableLayout> oldLayoutsTmp,
            L layoutPredicate,
            A assetPredicate)
        {
            return new ActingClientDeleteMatchingAssetsJob<L, A>()
            {
                _assetData = assetData,
                _layouts = layouts,
                _deleted = deleted,
                _deletedLayouts = deletedLayouts,
                _layoutIdGenerator = layoutIdGenerator,
                _layoutPredicate = layoutPredicate,
                _assetPredicate = assetPredicate,
                _oldLayoutsTmp = oldLayoutsTmp
            };
        }

        public void Execute()
        {
            int numberLayouts = _layouts.Length;

            // We know the total size of transforms is <= the active size, so we can do an in-place modification.
            int readPtr = 0;
            int writePtr = 0;
            _oldLayoutsTmp.AddRange(_layouts);
            _layouts.Clear();
            // The ten extra slots are only a starting reservation; each layout that loses assets
            // adds a placeholder, and Add grows the list if more room is needed.
            _layouts.Capacity = numberLayouts + 10;


            for (int i = 0; i < numberLayouts; ++i)
            {
                var layout = _oldLayoutsTmp[i];

                // Because the layouts array must be a proper structure (the in-the-moment generated segments are guaranteed to be a proper ordered subset)
                // we know only the head will be actionable.
                if (_layoutPredicate.LayoutSuitableToDeleteFrom(ref layout))
                {
                    int deletedThisLayout = 0;
                    for (ushort j = 0; j < layout.AssetCount; ++j)
                    {
                        // readPtr never falls behind writePtr, so writing a kept asset to writePtr
                        // never overwrites an asset not yet read.
                        ref var asset = ref _assetData.UnsafeElementRef(readPtr);

                        if (_assetPredicate.ShouldDelete(ref asset))
                        {
                            // The copy sent to the deleted list carries no disabling action.
                            asset.DisabledBy = default;
                            _deleted.Add(asset);
                            ++deletedThisLayout;
                        }
                        else
                        {
                            _assetData[writePtr] = asset;
                            writePtr++;
                        }

                        ++readPtr;
                    }

                    // Example: layouts A(3), B(2), C(1) with only B's first asset matching leave A
                    // at 0-2, B's kept asset at 3 and C at 4, and ActiveLength drops by one.
                    _assetData.ActiveLength -= deletedThisLayout;
                    layout.AssetCount -= (ushort) deletedThisLayout;

                    _layouts.Add(layout);

                    // Only layouts that lost assets get a new id; the deleted entry keeps the
                    // removed count, while the active placeholder with the same id starts at zero,
                    // which the undo jobs require.
                    if (deletedThisLayout > 0)
                    {
                        var uniqueId = (uint)_layoutIdGenerator.GenId();
                        _deletedLayouts.Add(new PlaceableLayout(uniqueId, layout.FollowsId, layout.AssetId, layout.Kind, layout.HistoryIds, (ushort) deletedThisLayout));
                        _layouts.Add(new PlaceableLayout(uniqueId, layout.FollowsId, layout.AssetId, layout.Kind, layout.HistoryIds, 0));
                    }
                }
                else
                {
                    // Unsuitable layouts keep all their assets, shifted down by the gap that
                    // earlier deletions opened.
                    _layouts.Add(layout);
                    for (int j = 0; j < layout.AssetCount; ++j)
                    {
                        _assetData[writePtr] = _assetData[readPtr];
                        readPtr++;
                        writePtr++;
                    }
                }
            }
            
            // Here readPtr minus writePtr equals the total number of assets removed, and entries
            // past the last layout start at readPtr.
            AssetHelperTasks.CopyRemaining(_assetData, readPtr, writePtr);
            
            FollowOnScanner.AssertValid(_layouts);
        }
    }
}
