using System;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace DataModel.ClientZoneJobs
{
    /// <summary>
    /// Redo for an intersect delete. It moves matched runs back into the saved buffer and compacts
    /// both the pieces and the layouts. Matched layouts are kept with a count of zero.
    /// </summary>
    [BurstCompile]
    public struct RedoActingClientDeleteIntersected : IJob
    {
        private NativeGreedyList<Placeable> DeletedTransforms;
        private NativeList<PlaceableLayout> DeletedLayouts;
        private NativeGreedyList<Placeable> Transforms;
        private NativeList<PlaceableLayout> ActiveLayouts;

        public static RedoActingClientDeleteIntersected Create(NativeGreedyList<Placeable> deletedTransforms, NativeList<PlaceableLayout> deletedLayouts, NativeGreedyList<Placeable> transforms, NativeList<PlaceableLayout> activeLayouts)
        {
            return new RedoActingClientDeleteIntersected()
            {
                DeletedTransforms = deletedTransforms,
                DeletedLayouts = deletedLayouts,
                Transforms = transforms,
                ActiveLayouts = activeLayouts
            };
        }

        public void Execute()
        {
            var actingClientsTransforms = DeletedTransforms.ActiveAsArray();
            if (actingClientsTransforms.Length > 0)
            {
                // We know the ACATLM contains only the layouts that got deleted, because we hand-created it when deleting served layouts

                var deleteLayouts = DeletedLayouts;
                // With no saved layouts, nothing is re-deleted and even the saved pieces are left
                // as they are.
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
                // Finds where the first target sits and sums earlier counts so the piece cursor
                // starts at its run.
                for (int i = 0; i < ActiveLayouts.Length; ++i)
                {
                    uint uniqueId = ActiveLayouts[i].CzaLocalUniqueId;
                    if (deleteLayouts[0].CzaLocalUniqueId == uniqueId)
                    {
                        firstLayout = i;
                        break;
                    }

                    sourceTransformIndex += ActiveLayouts[i].AssetCount;
                }

                // Throws if the head target is missing from the active layouts.
                if (firstLayout < 0)
                {
                    throw new Exception("Did not find the layout to re-delete");
                }

                int destinationTransformIndex = sourceTransformIndex;
                // Source and destination may overlap, so the safe copy is used instead of a raw
                // block copy.
                var copyTransforms = Transforms.FullAsArray();

                int deleteTargetIndex = 0;
                int restoreTransformIndex = 0;
                int sourceLayout = firstLayout;
                int destinationLayout = firstLayout;

                while (sourceLayout < ActiveLayouts.Length)
                {
                    var candidateLayout = ActiveLayouts[sourceLayout];
                    if (candidateLayout.CzaLocalUniqueId == deleteLayouts[deleteTargetIndex].CzaLocalUniqueId)
                    {
                        var restoreLayout = deleteLayouts[deleteTargetIndex];
                    
                        // We can't use memcpy here b/c these might be overlapping arrays
                        NativeArray<Placeable>.Copy(copyTransforms, sourceTransformIndex, actingClientsTransforms, restoreTransformIndex, candidateLayout.AssetCount);
                        // The saved count is set to the live count so that the next undo restores
                        // exactly this run.
                        restoreLayout.AssetCount = candidateLayout.AssetCount;
                        deleteLayouts[deleteTargetIndex] = restoreLayout;

                        restoreTransformIndex += candidateLayout.AssetCount;
                        sourceTransformIndex += candidateLayout.AssetCount;

                        // The matched layout keeps its place with zero pieces as the undo marker.
                        candidateLayout.AssetCount = 0;
                        ActiveLayouts[destinationLayout] = candidateLayout;
                        destinationLayout++;
                        sourceLayout++;

                        ++deleteTargetIndex;
                        if (deleteTargetIndex == numDeleteLayouts)
                        {
                            break;
                        }
                    }
                    else
                    {
                        // Pieces and layouts both slide toward the destination cursors. The
                        // destination stays at or behind the source, so forward copying is fine.
                        for (int i = 0; i < candidateLayout.AssetCount; ++i)
                        {
                            Transforms[destinationTransformIndex] = Transforms[sourceTransformIndex];
                            sourceTransformIndex++;
                            destinationTransformIndex++;
                        }

                        ActiveLayouts[destinationLayout] = ActiveLayouts[sourceLayout];
                        ++destinationLayout;
                        ++sourceLayout;
                    }
                }

                // Once every target is handled, the rest are shifted by the gap. In this loop only
                // the piece offset changes, since layout indices stay equal.
                for (; sourceLayout < ActiveLayouts.Length; ++sourceLayout)
                {
                    for (int i = 0; i < ActiveLayouts[sourceLayout].AssetCount; ++i)
                    {
                        Transforms[destinationTransformIndex] = Transforms[sourceTransformIndex];
                        sourceTransformIndex++;
                        destinationTransformIndex++;
                    }

                    ActiveLayouts[destinationLayout] = ActiveLayouts[sourceLayout];
                    ++destinationLayout;
                }
                
                // The layout list shrinks by the gap between the two layout cursors.
                ActiveLayouts.DropN(sourceLayout - destinationLayout); //the number of layouts we did not copy.
                // The active length shrinks to the compacted count before the tail beyond it is
                // moved down.
                Transforms.ActiveLength = destinationTransformIndex;
                AssetHelperTasks.CopyRemaining(Transforms, sourceTransformIndex, destinationTransformIndex);

                FollowOnScanner.AssertValid(ActiveLayouts);
            }
        }
    }
}
