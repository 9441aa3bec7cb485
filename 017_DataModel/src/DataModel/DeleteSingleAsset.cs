using System;
using Bounce.Mathematics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;

namespace DataModel
{
    /// <summary>
    /// History entry for deleting one piece from one zone. It follows the same committed and
    /// pending rules as the selection delete.
    /// </summary>
    public class DeleteSingleAsset : ActionHistoryElement
    {
        public DeleteSingleAssetOp                 Op;
        public (Zone Zone, DeletedSubsetOfAssets Assets) ZoneDeleted;

        private ActionHistoryElement[] _referenced;

        // we might not know whether or not this action was committed by the time it is created. Instead, the server telling us will manifest itself in the scheduling of CommitAction(), after which commit status will be known.
        // In the case in which this action is not known as committed at creation, it will register as transitory disabled assets in each zone.
        // If it's not known as committed at creation but is at committ time, then we need to undo the action of registering transitory stuff, since the history loop won't do that on committ
        // If we're already committed at creation, we won't need to register (or undo) the action of registering transitory stuff
        private bool _registerTransitoryOnCommitOfPrimaryAction;

        /// <summary>
        /// The tuple is stored as given. CommitAction later replaces its Assets with the subset the
        /// commit actually deleted.
        /// </summary>
        public DeleteSingleAsset(in DeleteSingleAssetOp op, in MessageInfo info, ClientGuid forHost, (Zone, DeletedSubsetOfAssets) zoneDeleted) : base(info, forHost)
        {
            Op = op;
            ZoneDeleted = zoneDeleted;
        }

        /// <summary>
        /// Layout: op, zone coord, a presence bool, then the optional assets. It must match
        /// DeserializeAndAdvance.
        /// </summary>
        protected override void OnSerialize(BrSerialize.Writer writer)
        {
            writer.Write(Op);
            writer.Write(ZoneDeleted.Zone.Coord);
            writer.Write(ZoneDeleted.Assets != null);
            if (ZoneDeleted.Assets != null)
            {
                ZoneDeleted.Assets.SerializeAndAppend(writer);
            }
        }

        public static DeleteSingleAsset DeserializeAndAdvance(MessageInfo info, Board board, SplittableLinkedList<HistoryElement> history,
                                                              BrSerialize.Reader reader)
        {
            reader.Read(out DeleteSingleAssetOp op);
            reader.Read(out short3 zoneCoord);
            Zone zone = board.GetZone(zoneCoord);
            reader.Read(out bool created);
            DeletedSubsetOfAssets deleted = null;
            if (created)
            {
                DeletedSubsetOfAssets.DeserializeAndAdvance(reader, out deleted);
            }
            (Zone, DeletedSubsetOfAssets) deletedTuple = (zone, deleted);
            // The host id is not serialized, so it is the default after a reload.
            return new DeleteSingleAsset(op, info, default, deletedTuple);
        }

        public override void VisitAffectedZones(Action<Zone> register)
        {
            register(ZoneDeleted.Zone);
        }

        public override JobHandle Undo(Board board, HistoryIds ids, Client client)
        {
            var (zone, deleted) = ZoneDeleted;
                        
            if (ids.IsCommitted)
            {                
                // Both the undo's ids and this action's ids are unregistered, because either may
                // have left a pending entry in the zone.
                zone.UnregisterUncommitted(ids.LocalHistoryId);                
                zone.UnregisterUncommitted(Info.Ids.LocalHistoryId);                
                board.ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone, Board.ChangeKind.Placeable);                
                return zone.UndoDeleteMatching(ids, client, deleted, board.Time, default);

            }
            else
            {
                bool captured = IsCommitted;

                // The server confirmed this action after creation, so the pending state is handled
                // here instead of in CommitAction.
                if (captured)
                {
                    _registerTransitoryOnCommitOfPrimaryAction = false;
                    // we were told we were committed after the initial creation. Undo the pending transitory state
                    return RegisterTransitory(ids);
                }

                // Tells CommitAction to register the pending state once the real deleted subset is
                // known.
                _registerTransitoryOnCommitOfPrimaryAction = true;
                NativeList<JobHandle> jobHandles = new NativeList<JobHandle>(16, Allocator.TempJob);
                
                // this happens because the history will remove transitory state after calling undo - we're not totally transitory here so we need
                // to re-enable all transitory state
                zone.EnableInTimeById(ids, client, Op.AssetAttrs.PointInTime, Info.Ids.LocalHistoryId, jobHandles);
                var jobHandle = JobHandle.CombineDependencies(jobHandles.AsArray());
                jobHandles.Dispose();
                return jobHandle;
            }
        }

        public override JobHandle Redo(Board board, HistoryIds ids, Client client)
        {
            JobHandle handle;

            if (ids.IsCommitted)
            {
                Zone zone = ZoneDeleted.Zone;                
                board.ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone, Board.ChangeKind.Placeable);
                // Uses the subset recorded by the commit. Before any commit this may be the value
                // that was loaded or passed in.
                handle = zone.RedoDeleteMatching(ids, client, ZoneDeleted.Assets);

            }
            else
            {
                // A pending redo disables the piece again, so a later commit must not register
                // pending state.
                _registerTransitoryOnCommitOfPrimaryAction = false;

                if (IsCommitted)
                {
                    // This shouldn't happen since if we were committed we'd have sent a message to undo ourselves, but it just might
                    UnregisterTransitory(Info.Ids);
                    UnregisterTransitory(ids);
                }

                // 8 is only a starting capacity, and DisableById may append more handles.
                NativeList<JobHandle> jobHandles = new NativeList<JobHandle>(8, Allocator.TempJob);
                ZoneDeleted.Zone.DisableById(ids, client, Op.AssetAttrs.PointInTime, Info.Ids.LocalHistoryId, jobHandles);
                handle = JobHandle.CombineDependencies(jobHandles.AsArray());
                jobHandles.Dispose();
            }

            return handle;
        }

        public override JobHandle CommitAction(Board board, Client client, HistoryIds ids)
        {
            Zone zone = ZoneDeleted.Zone;
            // The zone computes and returns a new deleted subset. The previous Assets value is
            // replaced without being disposed here.
            JobHandle handle = zone.DeleteSingleAsset(ids, client, Op.ZoneClient, Op.AssetAttrs, out var newDeleted);
            ZoneDeleted = (zone, newDeleted);
            
            board.ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone, Board.ChangeKind.Placeable);

            if (_registerTransitoryOnCommitOfPrimaryAction)
            {
                // The registration jobs and the delete job are combined into one handle, so a
                // caller that waits on the result waits for both.
                return JobHandle.CombineDependencies(RegisterTransitory(ids), handle);
            }

            return handle;
        }
        
        private JobHandle RegisterTransitory(HistoryIds ids)
        {
            (Zone zone, DeletedSubsetOfAssets deleted) = ZoneDeleted;
            zone.RegisterUncommitted(ids.LocalHistoryId, deleted);

            const Allocator alloc = Allocator.TempJob;
            NativeList<JobHandle> jobHandles = new NativeList<JobHandle>(10, alloc);
            // deleted is dereferenced here, so it must be non-null whenever the pending state is
            // registered.
            ResetAllDisabledAssets(deleted, jobHandles);
            JobHandle combined = JobHandle.CombineDependencies(jobHandles.AsArray());
            jobHandles.Dispose();
            return combined;
        }

        private static void ResetAllDisabledAssets(DeletedSubsetOfAssets deleted, NativeList<JobHandle> jobHandles)
        {
            // A reset job is scheduled only for transform sets that were allocated.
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

        private void UnregisterTransitory(HistoryIds ids)
        {
            ZoneDeleted.Zone.UnregisterUncommitted(ids.LocalHistoryId);
        }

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
            ZoneDeleted.Assets?.Dispose();
        }
    }
}
