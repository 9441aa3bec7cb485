using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace DataModel.ClientZoneJobs
{
    /// <summary>
    /// Job that puts other clients' deleted pieces back, into the undone-deleted buffers, when the
    /// delete is undone. RedoOtherClientDelete takes them off the end again, one layout per
    /// other-client layout, so they are appended here in the same order.
    /// </summary>
    [BurstCompile]
    public struct UndoOtherClientDelete : IJob
    {
        private NativeGreedyList<Placeable> OtherClientsTransforms;
        private NativeList<PlaceableLayout> OtherClientsLayouts;

        private NativeGreedyList<Placeable> UndoneDeletedTransforms;
        private NativeList<PlaceableLayout> UndoneDeletedLayouts;

        private HistoryIds HistoryIds;

        public static UndoOtherClientDelete Create(
            NativeGreedyList<Placeable> otherClientsTransforms,
            NativeList<PlaceableLayout> otherClientsLayouts,

            NativeGreedyList<Placeable> undoneDeletedTransforms,
            NativeList<PlaceableLayout> undoneDeletedLayouts,
            HistoryIds historyIds)
        {
            return new UndoOtherClientDelete()
            {
                OtherClientsTransforms = otherClientsTransforms,
                OtherClientsLayouts = otherClientsLayouts,

                UndoneDeletedTransforms = undoneDeletedTransforms,
                UndoneDeletedLayouts = undoneDeletedLayouts,
                HistoryIds = historyIds
            };
        }

        public void Execute()
        {
            // Mirrors RedoOtherClientDelete: nothing comes back when the other clients' transform
            // list has no active entries.
            if (OtherClientsTransforms.ActiveLength > 0)
            {
                for (int i = 0; i < OtherClientsLayouts.Length; i++)
                {
                    var layout = OtherClientsLayouts[i];
                    // The restored layout belongs to the undo, like the acting client's layouts.
                    layout.HistoryIds = HistoryIds;
                    UndoneDeletedLayouts.Add(layout);
                }
                UndoneDeletedTransforms.AddRange(OtherClientsTransforms.ActiveAsArray());

                FollowOnScanner.AssertValid(UndoneDeletedLayouts);
            }
        }
    }
}
