/*
 * Records a deletion of placed assets inside a selection as one undoable history entry, keeping
 * for each zone the subset of assets it removed. Zones are kept in two lists, intersected and
 * enclosed. Every method walks both lists in the same order, but undo and redo use different zone
 * calls for each list. CommitAction rebuilds both lists from the board.
 * _registerTransitoryOnCommitOfPrimaryAction carries the decision made in an uncommitted Undo or
 * Redo over to that later commit. Undo and Redo gather the job handles their zone calls schedule
 * and return them combined, for the caller to wait on.
 */
using System;
using System.Collections.Generic;
using Bounce.Mathematics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;

namespace DataModel
{
    /// <summary>
    /// History entry for one selection delete; the base class supplies Info, whose ids and commit
    /// state the methods below read.
    /// </summary>
    public class DeleteAssetsInSelection : ActionHistoryElement
    {
        /// <summary>
        /// Op.Selection supplies the bounds used at commit and the PointInTime used to enable or
        /// disable assets on uncommitted undo and redo.
        /// </summary>
        public DeleteAssetsInSelectionOp                      Op;
        /// <summary>
        /// Zones of the intersected group, each paired with the assets removed there; Assets may be
        /// null, which serialization records with a false flag. Undo uses UndoDeleteMatching and
        /// redo RedoDeleteMatching for these zones.
        /// </summary>
        public List<(Zone Zone, DeletedSubsetOfAssets Assets)> IntersectedZones;
        /// <summary>
        /// Zones of the enclosed group, with the same pairing and null rule as IntersectedZones,
        /// but undo and redo go through UndoDeleteInTime and RedoDeleteInTime.
        /// </summary>
        public List<(Zone Zone, DeletedSubsetOfAssets Assets)> EnclosedZones;

        private ActionHistoryElement[] _referenced;

        // we might not know whether or not this action was committed by the time it is created. Instead, the server telling us will manifest itself in the scheduling of CommitAction(), after which commit status will be known.
        // In the case in which this action is not known as committed at creation, it will register as transitory disabled assets in each zone.
        // If it's not known as committed at creation but is at committ time, then we need to undo the action of registering transitory stuff, since the history loop won't do that on committ
        // If we're already committed at creation, we won't need to register (or undo) the action of registering transitory stuff
        private bool _registerTransitoryOnCommitOfPrimaryAction;

        /// <summary>
        /// Stores both lists by reference without copying; CommitAction later clears and refills
        /// these same list objects.
        /// </summary>
        public DeleteAssetsInSelection(in DeleteAssetsInSelectionOp op, in MessageInfo info, ClientGuid forHost,
                                       List<(Zone, DeletedSubsetOfAssets)>       intersectedZones,
                                       List<(Zone, DeletedSubsetOfAssets)>       enclosedZones) : base(info, forHost)
        {
            Op             = op;
            IntersectedZones = intersectedZones;
            EnclosedZones    = enclosedZones;
        }

        /// <summary>
        /// Layout is Op, the intersected count, then per zone its coord, a bool telling whether
        /// Assets exists and, only if so, the subset; the enclosed list follows in the same shape.
        /// Example: one intersected zone with null Assets and no enclosed zones writes Op, 1,
        /// coord, false, 0. DeserializeAndAdvance reads in exactly this order, so both must change
        /// together.
        /// </summary>
        protected override void OnSerialize(BrSerialize.Writer writer)
        {
            writer.Write(Op);
            writer.Write(IntersectedZones.Count);
            for (int i = 0; i < IntersectedZones.Count; i++)
            {
                writer.Write(IntersectedZones[i].Zone.Coord);
                bool created = IntersectedZones[i].Assets != null;
                writer.Write(created);
                if (created)
                {
                    IntersectedZones[i].Assets.SerializeAndAppend(writer);
                }
            }

            writer.Write(EnclosedZones.Count);
            for (int i = 0; i < EnclosedZones.Count; i++)
            {
                writer.Write(EnclosedZones[i].Zone.Coord);
                bool created = EnclosedZones[i].Assets != null;
                writer.Write(created);
                if (created)
                {
                    EnclosedZones[i].Assets.SerializeAndAppend(writer);
                }
            }
        }

        /// <summary>
        /// Reads back the layout written by OnSerialize. Zones are resolved from their coords
        /// through board.GetZone, and a false flag leaves that zone's subset null. HostId is left
        /// at default and history is not consulted.
        /// </summary>
        public static DeleteAssetsInSelection DeserializeAndAdvance(MessageInfo info, Board board, SplittableLinkedList<HistoryElement> history,
                                                                   BrSerialize.Reader reader)
        {
            reader.Read(out DeleteAssetsInSelectionOp op);
            
            reader.Read(out int intersectedCount);
            List<(Zone Zone, DeletedSubsetOfAssets Assets)> intersectedZones = new List<(Zone Zone, DeletedSubsetOfAssets Assets)>(intersectedCount);
            for (int i = 0; i < intersectedCount; i++)
            {
                reader.Read(out short3 coord);
                DeletedSubsetOfAssets deleted = null;
                reader.Read(out bool created);
                if (created)
                {
                    DeletedSubsetOfAssets.DeserializeAndAdvance(reader, out deleted);
                }

                intersectedZones.Add((board.GetZone(coord), deleted));
            }
            
            reader.Read(out int enclosedCount);
            List<(Zone Zone, DeletedSubsetOfAssets Assets)> enclosedZones = new List<(Zone Zone, DeletedSubsetOfAssets Assets)>(enclosedCount);
            for (int i = 0; i < enclosedCount; i++)
            {
                reader.Read(out short3 coord);
                DeletedSubsetOfAssets deleted = null;
                reader.Read(out bool created);
                if (created)
                {
                    DeletedSubsetOfAssets.DeserializeAndAdvance(reader, out deleted);
                }

                enclosedZones.Add((board.GetZone(coord), deleted));
            }
            
            return new DeleteAssetsInSelection(op, info, default, intersectedZones, enclosedZones);
        }

        public override void VisitAffectedZones(Action<Zone> register)
        {
            for (int i = 0; i < IntersectedZones.Count; i++)
            {
                register(IntersectedZones[i].Zone);
            }

            for (int i = 0; i < EnclosedZones.Count; i++)
            {
                register(EnclosedZones[i].Zone);
            }
        }

        /// <summary>
        /// Two paths. With committed ids the recorded deletions are reversed zone by zone. With
        /// uncommitted ids only transitory disabled state is touched, or, if this entry itself has
        /// been committed since creation, its subsets are registered again.
        /// </summary>
        public override JobHandle Undo(Board board, HistoryIds ids, Client client)
        {
            JobHandle jobHandle;

            if (ids.IsCommitted)
            {
                // Only an undo for the local client resets disabled flags and removes the
                // transitory registrations under both the undo ids and this entry's own ids; undos
                // for other clients just restore assets.
                bool wantsSchedulingAndUnregistration = client == board.LocalClient;

                int                      zoneCount   = EnclosedZones.Count + IntersectedZones.Count;
                // Capacity matches the one handle per zone that the two loops add.
                NativeList<JobHandle> jobHandles = new NativeList<JobHandle>(zoneCount, Allocator.TempJob);

                // The reset jobs finish before any zone restore starts, because their combined
                // handle is the dependency of every UndoDeleteMatching and UndoDeleteInTime call;
                // for other clients it stays default, meaning no dependency.
                JobHandle depends = default;
                if (wantsSchedulingAndUnregistration)
                {
                    depends = ResetAllDisabledInDeleted();
                }

                for (int i = 0; i < IntersectedZones.Count; i++)
                {
                    (Zone zone, DeletedSubsetOfAssets deletedBefore) = IntersectedZones[i];
                    var handle = zone.UndoDeleteMatching(ids, client, deletedBefore, board.Time, depends);
                    jobHandles.Add(in handle);
                    board.ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone, Board.ChangeKind.Placeable);

                    if (wantsSchedulingAndUnregistration)
                    {
                        zone.UnregisterUncommitted(ids.LocalHistoryId);
                        zone.UnregisterUncommitted(Info.Ids.LocalHistoryId);
                    }
                }

                for (int i = 0; i < EnclosedZones.Count; i++)
                {
                    (Zone zone, DeletedSubsetOfAssets deletedBefore) = EnclosedZones[i];
                    var handle = zone.UndoDeleteInTime(ids, client, deletedBefore, board.Time, depends);
                    jobHandles.Add(in handle);
                    board.ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone, Board.ChangeKind.Placeable);

                    if (wantsSchedulingAndUnregistration)
                    {
                        zone.UnregisterUncommitted(ids.LocalHistoryId);
                        zone.UnregisterUncommitted(Info.Ids.LocalHistoryId);
                    }
                }

                // The combined handle covers every restore, and through their dependency the reset
                // jobs as well.
                jobHandle = JobHandle.CombineDependencies(jobHandles.AsArray());
                jobHandles.Dispose();
            }
            else
            {
                // IsCommitted reads this entry's own Info, which Commit may have replaced after
                // creation, not the ids being undone.
                bool captured = IsCommitted;

                if (captured)
                {
                    _registerTransitoryOnCommitOfPrimaryAction = false;
                    // we were told we were committed after the initial creation. Undo the pending transitory state
                    return RegisterTransitory(ids);
                }

                // Leaves a note for the later CommitAction that it must register the transitory
                // subsets itself.
                _registerTransitoryOnCommitOfPrimaryAction = true;
                
                // 16 is only the starting capacity; EnableInTimeById appends as many handles as it
                // schedules.
                NativeList<JobHandle> jobHandles = new NativeList<JobHandle>(16, Allocator.TempJob);

                // this happens because the history will remove transitory state after calling undo - we're not totally transitory here so we need
                // to re-enable all transitory state
                for (int i = 0; i < IntersectedZones.Count; i++)
                {
                    IntersectedZones[i].Zone.EnableInTimeById(ids, client, Op.Selection.PointInTime, Info.Ids.LocalHistoryId, jobHandles);
                }

                for (int i = 0; i < EnclosedZones.Count; i++)
                {
                    EnclosedZones[i].Zone.EnableInTimeById(ids, client, Op.Selection.PointInTime, Info.Ids.LocalHistoryId, jobHandles);
                }

                jobHandle = JobHandle.CombineDependencies(jobHandles.AsArray());
                jobHandles.Dispose();
            }

            return jobHandle;
        }

        /// <summary>
        /// Mirror of Undo: committed ids reapply the stored deletions per zone, while uncommitted
        /// ids disable the selection's assets as transitory state under this entry's
        /// LocalHistoryId.
        /// </summary>
        public override JobHandle Redo(Board board, HistoryIds ids, Client client)
        {
            int handleCount = EnclosedZones.Count + IntersectedZones.Count;
            JobHandle handle;

            if (ids.IsCommitted)
            {
                // Uninitialized memory is acceptable because the two loops write every slot
                // exactly once, with index running across both lists; for example 2 intersected
                // and 3 enclosed zones fill slots 0-1, then 2-4.
                NativeArray<JobHandle> jobHandles = new NativeArray<JobHandle>(handleCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
                int                 index      = 0;

                for (int i = 0; i < IntersectedZones.Count; i++)
                {
                    (Zone zone, DeletedSubsetOfAssets deleted) = IntersectedZones[i];
                    jobHandles[index] = zone.RedoDeleteMatching(ids, client, deleted);
                    board.ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone, Board.ChangeKind.Placeable);
                    ++index;
                }

                for (int i = 0; i < EnclosedZones.Count; i++)
                {
                    (Zone zone, DeletedSubsetOfAssets deleted) = EnclosedZones[i];
                    jobHandles[index] = zone.RedoDeleteInTime(ids, client, deleted);
                    board.ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone, Board.ChangeKind.Placeable);
                    ++index;
                }

                handle = JobHandle.CombineDependencies(jobHandles);
                jobHandles.Dispose();
            }
            else
            {
                // Cleared on every uncommitted redo, so a CommitAction that follows registers
                // nothing.
                _registerTransitoryOnCommitOfPrimaryAction = false;

                if (IsCommitted)
                {
                    // This shouldn't happen since if we were committed we'd have sent a message to undo ourselves, but it just might
                    UnregisterTransitory(Info.Ids);
                    // Both this entry's own ids and the redo ids are unregistered, so
                    // registrations made under either are removed.
                    UnregisterTransitory(ids);
                }

                NativeList<JobHandle> jobHandles = new NativeList<JobHandle>(16, Allocator.TempJob);
                for (int i = 0; i < IntersectedZones.Count; i++)
                {
                    IntersectedZones[i].Zone.DisableById(ids, client, Op.Selection.PointInTime, Info.Ids.LocalHistoryId, jobHandles);
                }

                for (int i = 0; i < EnclosedZones.Count; i++)
                {
                    EnclosedZones[i].Zone.DisableById(ids, client, Op.Selection.PointInTime, Info.Ids.LocalHistoryId, jobHandles);
                }

                handle = JobHandle.CombineDependencies(jobHandles.AsArray());
                jobHandles.Dispose();
            }

            return handle;
        }

        /// <summary>
        /// Recomputes what the selection deletes on the authoritative board, replacing any subsets
        /// that were loaded or predicted. The old Assets are disposed before the lists are
        /// cleared.
        /// </summary>
        public override JobHandle CommitAction(Board board, Client client, HistoryIds ids)
        {
            Selection selection = Op.Selection;

            // Disposing has to come before Clear: once the lists are cleared the old subsets can
            // no longer be reached to release them.
            DisposeDeletedSubsets();
            IntersectedZones.Clear();
            EnclosedZones.Clear();
            
            // ZonesInBounds yields the zone coordinate range and how many zones fall in each
            // group. Their sum is passed to DeleteInSelectionImpl together with both emptied
            // lists.
            Board.ZonesInBounds(selection.Bounds, out var min, out var max, out int intersectedCount, out int enclosedCount);

            board.DeleteInSelectionImpl(client, ids, selection, min, max, intersectedCount + enclosedCount, IntersectedZones, EnclosedZones);
            // The whole min..max range is marked in one call rather than zone by zone.
            board.ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(min, max, Board.ChangeKind.Placeable);

            // The flag is set only if an uncommitted Undo ran earlier; otherwise the commit
            // schedules nothing here and returns default.
            if (_registerTransitoryOnCommitOfPrimaryAction)
            {
                return RegisterTransitory(ids);
            }

            return default;
        }

        /// <summary>
        /// Registers every zone's subset as uncommitted under ids.LocalHistoryId and schedules
        /// reset jobs for that subset's disabled assets, returning their combined handle.
        /// </summary>
        private JobHandle RegisterTransitory(HistoryIds ids)
        {
            int                 zoneCount   = EnclosedZones.Count + IntersectedZones.Count;

            const Allocator alloc = Allocator.TempJob;
            // Twice the zone count, because ResetAllDisabledAssets adds at most two handles per
            // subset.
            NativeList<JobHandle> jobHandles = new NativeList<JobHandle>(zoneCount * 2, alloc);

            for (int i = 0; i < IntersectedZones.Count; i++)
            {
                IntersectedZones[i].Zone.RegisterUncommitted(ids.LocalHistoryId, IntersectedZones[i].Assets);
                ResetAllDisabledAssets(IntersectedZones[i].Assets, jobHandles);
            }

            for (int i = 0; i < EnclosedZones.Count; i++)
            {
                EnclosedZones[i].Zone.RegisterUncommitted(ids.LocalHistoryId, EnclosedZones[i].Assets);
                ResetAllDisabledAssets(EnclosedZones[i].Assets, jobHandles);
            }

            JobHandle combined = JobHandle.CombineDependencies(jobHandles);
            jobHandles.Dispose();
            return combined;
        }
        
        /// <summary>
        /// Same reset jobs as RegisterTransitory but without registering anything; Undo uses the
        /// result as the dependency for restoring deleted assets.
        /// </summary>
        private JobHandle ResetAllDisabledInDeleted()
        {
            int                 zoneCount   = EnclosedZones.Count + IntersectedZones.Count;
            const Allocator alloc = Allocator.TempJob;
            NativeList<JobHandle> jobHandles = new NativeList<JobHandle>(zoneCount * 2, alloc);

            for (int i = 0; i < IntersectedZones.Count; i++)
            {
                ResetAllDisabledAssets(IntersectedZones[i].Assets, jobHandles);
            }

            for (int i = 0; i < EnclosedZones.Count; i++)
            {
                ResetAllDisabledAssets(EnclosedZones[i].Assets, jobHandles);
            }

            JobHandle combined = JobHandle.CombineDependencies(jobHandles);
            jobHandles.Dispose();
            return combined;
        }

        /// <summary>
        /// Schedules one reset job for each transform container that has been created, one for the
        /// acting client and one for other clients. A subset with neither container adds no handle.
        /// </summary>
        private static void ResetAllDisabledAssets(DeletedSubsetOfAssets deleted, NativeList<JobHandle> jobHandles)
        {
            if (deleted.ActingClientsTransforms.IsCreated)
            {
                var resetActingClients  = ClientZoneJobs.ResetAllDisabledAssetsJob.Create(deleted.ActingClientsTransforms);
                var resetActingClientsJH = resetActingClients.Schedule();
                jobHandles.Add(resetActingClientsJH);
            }

            if (deleted.OtherClientsTransforms.IsCreated)
            {                            
                var resetOtherClients  = ClientZoneJobs.ResetAllDisabledAssetsJob.Create(deleted.OtherClientsTransforms);
                var resetOtherClientsJH = resetOtherClients.Schedule();
                jobHandles.Add(resetOtherClientsJH);
            }
        }

        /// <summary>
        /// Removes this entry's transitory registration from every zone for the given ids.
        /// </summary>
        private void UnregisterTransitory(HistoryIds ids)
        {
            for (int i = 0; i < IntersectedZones.Count; i++)
            {
                IntersectedZones[i].Zone.UnregisterUncommitted(ids.LocalHistoryId);
            }

            for (int i = 0; i < EnclosedZones.Count; i++)
            {
                EnclosedZones[i].Zone.UnregisterUncommitted(ids.LocalHistoryId);
            }
        }

        /// <summary>
        /// Committed undo and redo reuse Undo and Redo unchanged; only the argument order differs.
        /// </summary>
        public override JobHandle CommitUndo(Board board, Client client, HistoryIds ids)
        {
            return Undo(board, ids, client);
        }

        public override JobHandle CommitRedo(Board board, Client client, HistoryIds ids)
        {
            return Redo(board, ids, client);
        }

        protected override void Dispose(Client client)
        {
            DisposeDeletedSubsets();
        }

        /// <summary>
        /// Releases every stored subset. Null Assets, as deserialization produces for a false flag,
        /// are skipped by the null-conditional calls.
        /// </summary>
        private void DisposeDeletedSubsets()
        {
            for (int i = 0; i < IntersectedZones.Count; i++)
            {
                IntersectedZones[i].Assets?.Dispose();
            }

            for (int i = 0; i < EnclosedZones.Count; i++)
            {
                EnclosedZones[i].Assets?.Dispose();
            }
        }
    }
}
