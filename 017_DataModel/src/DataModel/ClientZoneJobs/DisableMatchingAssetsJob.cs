/*
 * Marks assets as disabled instead of removing them, using the same layout and asset predicates as
 * the delete job and walking layouts and their packed assets with one cursor. Nothing moves and no
 * counts change, so layouts and asset indices stay valid.
 */
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace DataModel.ClientZoneJobs
{
    [BurstCompile]
    public struct DisableMatchingAssetsJob<L, A> : IJob 
        where L : IDeleteLayoutPredicate where A: IDeleteAssetPredicate
    {
        private NativeGreedyList<Placeable> _assetData;
        private NativeList<PlaceableLayout> _layouts;
        private uint _disabledId;
        private L _layoutPredicate;
        private A _assetPredicate;

        public static DisableMatchingAssetsJob<L, A> Create(NativeGreedyList<Placeable> assetData,
            NativeList<PlaceableLayout> layouts,
            uint disabledId,
            L layoutPredicate,
            A assetPredicate)
        {
            return new DisableMatchingAssetsJob<L, A>()
            {
                _assetData = assetData,
                _layouts = layouts,
                _disabledId = disabledId,
                _layoutPredicate = layoutPredicate,
                _assetPredicate = assetPredicate
            };
        }

        public void Execute()
        {
            var numLayouts = _layouts.Length;

            int assetIndex = 0;
            for (int i = 0; i < numLayouts; ++i)
            {
                var layout = _layouts[i];
                if (_layoutPredicate.LayoutSuitableToDeleteFrom(ref layout))
                {
                    for (ushort j = 0; j < layout.AssetCount; ++j)
                    {
                        ref var asset = ref _assetData.UnsafeElementRef(assetIndex);

                        // Already disabled assets are skipped before the asset predicate runs, so
                        // an earlier action's id is never overwritten.
                        if (!asset.DisabledBy.IsSet && _assetPredicate.ShouldDelete(ref asset))
                        {
                            asset.DisabledBy = ActionId.Create(_disabledId);
                        }

                        assetIndex++;
                    }
                }
                else
                {
                    // Unsuitable layouts are passed over by their asset count, which keeps the
                    // cursor on the next layout's first asset.
                    assetIndex += layout.AssetCount;
                }
            }
        }
    }
}
