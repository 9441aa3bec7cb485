/*
 * Disables one layout by id, together with the run of layouts right after it whose FollowsId names
 * that id. It stops at the first layout that does not follow it and returns after the first match;
 * if no layout has the id, nothing changes.
 */
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace DataModel.ClientZoneJobs
{
    internal struct DisableLayoutJob : IJob
    {
        private NativeList<PlaceableLayout> _layouts;
        private uint _layoutId;
        private uint _disableId;

        public static DisableLayoutJob Create(NativeList<PlaceableLayout> layouts, uint layoutId, uint disableId)
        {
            return new DisableLayoutJob
            {
                _layouts = layouts,
                _layoutId = layoutId,
                _disableId = disableId,
            };
        }

        public void Execute()
        {
            int numLayouts = _layouts.Length;
            for (int i = 0; i < numLayouts; ++i)
            {
                if (_layouts[i].CzaLocalUniqueId == _layoutId)
                {
                    // ElementRef writes into the list's own storage; setting DisabledBy on a copy
                    // taken from the indexer would be lost.
                    _layouts.ElementRef(i).DisabledBy = ActionId.Create(_disableId);

                    // Because the structure is head-tail, we know the duplicate layouts will be at the end
                    i++;
                    for (; i < numLayouts && _layouts[i].FollowsId == _layoutId; ++i)
                    {
                        _layouts.ElementRef(i).DisabledBy = ActionId.Create(_disableId);
                    }

                    return;
                }
            }
        }
    }
}
