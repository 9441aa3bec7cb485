/*
 * Burst job that trims the undone-deleted lists by as many layouts as the other clients' layout
 * list holds, together with each trimmed layout's transforms. The other clients' lists supply only
 * a count and an emptiness check. Nothing is read from their contents.
 */
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace DataModel.ClientZoneJobs
{
    [BurstCompile]
    public struct RedoOtherClientDelete : IJob
    {
        private NativeGreedyList<Placeable> OtherClientsTransforms;
        private NativeList<PlaceableLayout> OtherClientsLayouts;

        private NativeGreedyList<Placeable> UndoneDeletedTransforms;
        private NativeList<PlaceableLayout> UndoneDeletedLayouts;

        public static RedoOtherClientDelete Create(
            NativeGreedyList<Placeable> otherClientsTransforms,
            NativeList<PlaceableLayout> otherClientsLayouts,
            
            NativeGreedyList<Placeable> undoneDeletedTransforms,
            NativeList<PlaceableLayout> undoneDeletedLayouts)
        {
            return new RedoOtherClientDelete()
            {
                OtherClientsTransforms = otherClientsTransforms,
                OtherClientsLayouts = otherClientsLayouts,
                
                UndoneDeletedTransforms = undoneDeletedTransforms,
                UndoneDeletedLayouts = undoneDeletedLayouts
            };
        }
        
        public void Execute()
        {
            // With no active other-client transforms, nothing is trimmed, whatever the layout
            // count.
            if (OtherClientsTransforms.ActiveLength > 0)
            {
                for (int i = 0; i < OtherClientsLayouts.Length; i++)
                {
                    // Each popped layout's AssetCount says how many transforms go with it: a
                    // layout of 3 assets drops 3. This keeps the two lists paired.
                    PlaceableLayout layout = UndoneDeletedLayouts.Pop();
                    UndoneDeletedTransforms.DropN(layout.AssetCount);
                }
                
                FollowOnScanner.AssertValid(UndoneDeletedLayouts);
            }
        }
    }
}
