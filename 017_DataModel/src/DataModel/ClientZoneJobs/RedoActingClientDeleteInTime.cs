using System;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace DataModel.ClientZoneJobs
{
    /// <summary>
    /// Takes pieces out again after an undo. Each matching layout's run moves back into the saved
    /// buffer, and the remaining runs are compacted over the gap. Layout entries are kept with a
    /// count of zero.
    /// </summary>
    [BurstCompile]
    public struct RedoActingClientDeleteInTime : IJob
    {
        private NativeGreedyList<Placeable> ActingClientsTransforms;
        private NativeList<PlaceableLayout> ActingClientsAssetToLayoutMapping;
        private NativeGreedyList<Placeable> Transforms;
        private NativeList<PlaceableLayout> ActiveLayouts;

        public static RedoActingClientDeleteInTime Create(NativeGreedyList<Placeable> actingClientsTransforms, NativeList<PlaceableLayout> actingClientsAssetToLayoutMapping, NativeGreedyList<Placeable> transforms, NativeList<PlaceableLayout> activeLayouts)
        {
            return new RedoActingClientDeleteInTime()
            {
                ActingClientsTransforms = actingClientsTransforms,
                ActingClientsAssetToLayoutMapping = actingClientsAssetToLayoutMapping,
                Transforms = transforms,
                ActiveLayouts = activeLayouts
            };
        }

        public void Execute()
        {
            var actingClientsTransforms = ActingClientsTransforms.ActiveAsArray();
            // An empty saved buffer or an empty saved layout list means there is nothing to
            // re-delete.
            if (actingClientsTransforms.Length > 0)
            {
                // We know the ACATLM contains only the layouts that got deleted, because we hand-created it when deleting served layouts

                var deleteLayouts = ActingClientsAssetToLayoutMapping;
                int numDeleteLayouts = deleteLayouts.Length;
                if (numDeleteLayouts == 0)
                {
                    // nothing to do!
                    return;
                }

                // We walk the gathered transforms and the deleted layouts, discarding the layouts and copying the transforms
                // When the active layout matches the current delete target layout, we copy the transforms from the deleted layout into the current layout.
                // We also zero out the delete target, so that other jobs ignore it.

                int sourceTransformIndex = 0;

                // We know the deleted layouts are a proper ordered subset of the active layouts (in particular the first entry)
                int firstLayout = -1;
                // Sums counts up to the first target so the piece cursor starts at that layout's
                // run. Layouts before it are left in place.
                for (int i = 0; i < ActiveLayouts.Length; ++i)
                {
                    var uniqueId = ActiveLayouts[i].CzaLocalUniqueId;
                    if (deleteLayouts[0].CzaLocalUniqueId == uniqueId)
                    {
                        firstLayout = i;
                        break;
                    }

                    sourceTransformIndex += ActiveLayouts[i].AssetCount;
                }

                // Throws if the head of the saved list is absent from the active layouts.
                if (firstLayout < 0)
                {
                    throw new Exception("Did not find the layout to re-delete");
                }

                int destinationTransformIndex = sourceTransformIndex;
                // Copy source and destination can alias the same storage, so the managed-style
                // copy is used.
                var copyTransforms = Transforms.FullAsArray();

                int deleteTargetIndex = 0;
                int restoreTransformIndex = 0;
                
                for (int layout = firstLayout; layout < ActiveLayouts.Length; ++layout)
                {
                    var candidateLayout = ActiveLayouts[layout];
                    if (candidateLayout.CzaLocalUniqueId == deleteLayouts[deleteTargetIndex].CzaLocalUniqueId)
                    {
                        var restoreLayout = deleteLayouts[deleteTargetIndex];
                    
                        // We can't use memcpy here b/c these might be overlapping arrays
                        NativeArray<Placeable>.Copy(copyTransforms, sourceTransformIndex, actingClientsTransforms, restoreTransformIndex, candidateLayout.AssetCount);
                        // The saved count is refreshed from the live count so that a later undo
                        // restores exactly this many pieces.
                        restoreLayout.AssetCount = candidateLayout.AssetCount;
                        deleteLayouts[deleteTargetIndex] = restoreLayout;

                        restoreTransformIndex += candidateLayout.AssetCount;
                        sourceTransformIndex += candidateLayout.AssetCount;

                        // The layout stays in the list with zero pieces, which keeps it as the
                        // marker the next undo matches against.
                        candidateLayout.AssetCount = 0;
                        ActiveLayouts[layout] = candidateLayout;
                        
                        ++deleteTargetIndex;
                        if (deleteTargetIndex == numDeleteLayouts)
                        {
                            break;
                        }
                    }
                    else
                    {    
                        // Non-target runs slide left by the number of pieces already removed.
                        // Destination never passes source, so copying forward does not overwrite
                        // unread data.
                        for (int i = 0; i < candidateLayout.AssetCount; ++i)
                        {
                            Transforms[destinationTransformIndex] = Transforms[sourceTransformIndex];
                            sourceTransformIndex++;
                            destinationTransformIndex++;
                        }
                    }
                }
                
                // The active length shrinks by the removed count. The tail past it is then moved
                // down behind it.
                Transforms.ActiveLength -= sourceTransformIndex - destinationTransformIndex;
                AssetHelperTasks.CopyRemaining(Transforms, sourceTransformIndex, destinationTransformIndex);
                
                FollowOnScanner.AssertValid(ActiveLayouts);
            }
        }
    }
}
