using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace DataModel.ClientZoneJobs
{
    /// <summary>
    /// ActingClientDeleteMatchingAssetsJob for pieces of clients other than the acting one:
    /// matching pieces are removed in place and each layout keeps its place with the count that is
    /// left. The removed pieces go to the deleted list under a fresh layout id of their own (a
    /// layout that follows nothing), because they come back into another client's undone-deleted
    /// list (UndoOtherClientDelete) rather than into this layout.
    /// </summary>
    [BurstCompile]
    public struct DeleteOthersMatchingAssetsJob<L, A> : IJob
        where L : IDeleteLayoutPredicate where A : IDeleteAssetPredicate
    {
        private NativeGreedyList<Placeable> _assetData;
        private NativeList<PlaceableLayout> _layouts;
        private NativeGreedyList<Placeable> _deleted;
        private NativeList<PlaceableLayout> _deletedLayouts;
        private NativeIdGeneratorInt64 _layoutIdGenerator;

        private L _layoutPredicate;
        private A _assetPredicate;

        public static DeleteOthersMatchingAssetsJob<L, A> Create(NativeGreedyList<Placeable> assetData,
            NativeList<PlaceableLayout> layouts,
            NativeGreedyList<Placeable> deleted,
            NativeList<PlaceableLayout> deletedLayouts,
            NativeIdGeneratorInt64 layoutIdGenerator,
            L layoutPredicate,
            A assetPredicate)
        {
            return new DeleteOthersMatchingAssetsJob<L, A>()
            {
                _assetData = assetData,
                _layouts = layouts,
                _deleted = deleted,
                _deletedLayouts = deletedLayouts,
                _layoutIdGenerator = layoutIdGenerator,
                _layoutPredicate = layoutPredicate,
                _assetPredicate = assetPredicate
            };
        }

        public void Execute()
        {
            // Kept pieces compact toward writePtr, which never passes readPtr.
            int readPtr = 0;
            int writePtr = 0;

            for (int i = 0; i < _layouts.Length; ++i)
            {
                var layout = _layouts[i];

                if (_layoutPredicate.LayoutSuitableToDeleteFrom(ref layout))
                {
                    int deletedThisLayout = 0;
                    for (ushort j = 0; j < layout.AssetCount; ++j)
                    {
                        ref var asset = ref _assetData.UnsafeElementRef(readPtr);

                        if (_assetPredicate.ShouldDelete(ref asset))
                        {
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

                    if (deletedThisLayout > 0)
                    {
                        _assetData.ActiveLength -= deletedThisLayout;
                        layout.AssetCount -= (ushort)deletedThisLayout;
                        _layouts[i] = layout;

                        var uniqueId = (uint)_layoutIdGenerator.GenId();
                        _deletedLayouts.Add(new PlaceableLayout(uniqueId, uniqueId, layout.AssetId, layout.Kind, layout.HistoryIds, (ushort)deletedThisLayout));
                    }
                }
                else
                {
                    for (int j = 0; j < layout.AssetCount; ++j)
                    {
                        _assetData[writePtr] = _assetData[readPtr];
                        readPtr++;
                        writePtr++;
                    }
                }
            }

            AssetHelperTasks.CopyRemaining(_assetData, readPtr, writePtr);

            FollowOnScanner.AssertValid(_layouts);
        }
    }
}
