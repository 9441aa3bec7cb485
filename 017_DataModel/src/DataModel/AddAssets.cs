/*
 * Implements history elements for placing assets (single add, multi add and paste) on one shared
 * base. Each element holds per-zone AddedAssets records, and committing, undoing and redoing walk
 * those records and call into each zone. Serialization writes only each zone's coordinate after
 * the op, so records read back carry the board's zone at that coordinate with default placeable
 * and layout lists. Undo and redo branch on whether the ids are committed. Committed paths work on
 * the zone's committed data and mark the area modified. Uncommitted paths disable or re-enable the
 * locally added layout and unregister or register it under the local history id.
 */
using System;
using System.Collections.Generic;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using Unity.Assertions;
using UnityEngine;
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;
using static BrSerialize;
using Unity.Jobs;

namespace DataModel
{
    public abstract class AddingAssetsElement : ActionHistoryElement
    {
        /// <summary>
        /// One entry per zone the action touched; entries built by DeserializeAndAdvanceData hold
        /// only the zone, with their placeable and layout lists left default.
        /// </summary>
        public AddedAssets[] UncommittedData;

        public AddingAssetsElement(MessageInfo info, ClientGuid forHost, AddedAssets[] uncommittedData) : base(info, forHost)
        {
            UncommittedData = uncommittedData;
        }

        /// <summary>
        /// Layout is an int count followed by one zone coordinate per entry, e.g. two zones write
        /// the count 2 and then two coordinates; DeserializeAndAdvanceData reads the same layout
        /// back.
        /// </summary>
        protected static void SerializeAndAppendData(Writer writer, AddedAssets[] uncommittedData)
        {
            writer.Write(uncommittedData.Length);
            for (var i = 0; i < uncommittedData.Length; i++)
            {
                writer.Write(uncommittedData[i].Zone.Coord);
            }
        }

        /// <summary>
        /// Single-entry form with no count prefix; it pairs with DeserializeAndAdvanceSingleData,
        /// not with the array reader.
        /// </summary>
        protected static void SerializeAndAppendData(Writer writer, AddedAssets uncommittedData)
        {
            writer.Write(uncommittedData.Zone.Coord);
        }

        /// <summary>
        /// Reads what the array SerializeAndAppendData wrote and rebuilds each entry from the
        /// board's zone at that coordinate; only the zone survives the round trip.
        /// </summary>
        protected static void DeserializeAndAdvanceData(Board board, Reader reader, out AddedAssets[] addedAssets)
        {
            reader.Read(out int dataCount);
            var zonesAddedTo = new List<AddedAssets>();
            for (var i = 0; i < dataCount; i++)
            {
                reader.Read(out short3 coord); // zone coord

                zonesAddedTo.Add(new AddedAssets(
                    board.GetZone(coord),
                    default(NativeGreedyList<Placeable>),
                    default(NativeList<PlaceableLayout>)
                ));
            }

            addedAssets = zonesAddedTo.ToArray();
        }

        /// <summary>
        /// Single-entry counterpart that reads from a raw byte buffer; byteOffset is advanced past
        /// the coordinate so the caller can keep reading from the same buffer.
        /// </summary>
        protected static void DeserializeAndAdvanceSingleData(Board board, NativeArray<byte> data, ref int byteOffset, out AddedAssets addedAssets)
        {
            // Reads the zone coord to look up afterwards. 
            NativeHelpers.DeserializeUnmanagedAndAdvance(data, ref byteOffset, out short3 c);

            addedAssets = new AddedAssets(
                board.GetZone(c),
                default(NativeGreedyList<Placeable>),
                default(NativeList<PlaceableLayout>)
            );
        }

        /// <summary>
        /// Reports one zone per entry, so a zone that appears in two entries is reported twice.
        /// </summary>
        public override void VisitAffectedZones(Action<Zone> register)
        {
            var len = UncommittedData.Length;
            for (var i = 0; i < len; i++)
            {
                register(UncommittedData[i].Zone);
            }
        }

        /// <summary>
        /// Commits each zone's added assets with the board time, drops that zone's uncommitted
        /// registration, and marks the area changed or queues it when the zone isn't loaded. The
        /// sync counter rises once per commit rather than once per zone, and only when there is at
        /// least one zone. A default handle is returned, so there is no job to wait on.
        /// </summary>
        public override JobHandle CommitAction(Board board, Client client, HistoryIds ids)
        {
            for (int i = 0; i < UncommittedData.Length; i++)
            {
                var addedAssets = UncommittedData[i];
                var zone = addedAssets.Zone;
                zone.CommitAddingOfAssets(ids, client, addedAssets, board.Time);
                zone.UnregisterUncommitted(addedAssets);
                board.ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone, Board.ChangeKind.Placeable);
            }
            
            if (UncommittedData.Length > 0)
            {
                board.SyncworthyGameEventsCounter += 1;
            }

            return default;
        }

        public override JobHandle Undo(Board board, HistoryIds ids, Client client)
        {
            // Committed undo works on each zone's committed data and schedules no jobs, so it
            // returns a default handle.
            if (ids.IsCommitted)
            {
                for (var i = 0; i < UncommittedData.Length; i++)
                {
                    var addedAssets = UncommittedData[i];
                    var zone = addedAssets.Zone;
                    zone.UndoAddCommitted(ids, client);
                    board.ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone, Board.ChangeKind.Placeable);
                }
                
                return default;
            }

            var isLocalHistory = client == board.LocalClient;
            // Capacity is only a starting size taken from zone count times
            // CombinableZoneFlags.Count plus one. The TempJob list is disposed when the using
            // block ends, after CombineDependencies has consumed it.
            using (var jobHandles = new NativeList<JobHandle>(UncommittedData.Length * CombinableZoneFlags.Count + 1, Allocator.TempJob))
            {
                for (var i = 0; i < UncommittedData.Length; i++)
                {
                    var addedAssets = UncommittedData[i];
                    var assets = addedAssets.Zone;
                    // The uncommitted path takes the id from the first layout, so each entry needs
                    // at least one uncommitted layout; this id selects which locally added layout
                    // to disable.
                    var localUniqueId = addedAssets.UncommittedLayouts[0].CzaLocalUniqueId;
                    var jobHandle = default(JobHandle);
                    // Each disable starts from a fresh default dependency, so zones do not wait on
                    // each other; their handles are combined at the end.
                    jobHandle = assets.DisableLocallyAddedLayout(ids, board.LocalClient, localUniqueId, jobHandle);
                    jobHandles.Add(jobHandle);
                    // Uncommitted registrations are removed only when this history belongs to the
                    // local client.
                    if (isLocalHistory)
                    {
                        addedAssets.Zone.UnregisterUncommitted(Info.Ids.LocalHistoryId);
                    }
                }
                return JobHandle.CombineDependencies(jobHandles);
            }
        }

        public override JobHandle Redo(Board board, HistoryIds ids, Client client)
        {
            using (var jobHandles = new NativeList<JobHandle>(UncommittedData.Length, Allocator.TempJob))
            {
                if (ids.IsCommitted)
                {
                    // For the local client's history, the zone is told not to keep the assets as
                    // uncommitted (the third argument is false) and the local registration is
                    // removed. For other clients the flag is true and registrations stay.
                    var removeFromUncomitted = client == board.LocalClient;
                    for (var i = 0; i < UncommittedData.Length; i++)
                    {
                        var addedAssets = UncommittedData[i];
                        var assets = addedAssets.Zone;
                        var jobHandle = assets.RedoAddCommitted(ids, client, !removeFromUncomitted, board.Time);
                        jobHandles.Add(jobHandle);
                        board.ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(assets, Board.ChangeKind.Placeable);
                        if (removeFromUncomitted)
                        {
                            addedAssets.Zone.UnregisterUncommitted(Info.Ids.LocalHistoryId);
                        }
                    }
                }
                else
                {
                    // Uncommitted redo reverses the uncommitted Undo: it registers the entry under
                    // the local history id again, then drops the assets back in and enables them.
                    for (var i = 0; i < UncommittedData.Length; i++)
                    {
                        var addedAssets = UncommittedData[i];
                        var zone = addedAssets.Zone;
                        zone.RegisterUncommitted(Info.Ids.LocalHistoryId, addedAssets);
                        var jobHandle = zone.DropInUncommittedAndEnable(addedAssets, board.Time);
                        jobHandles.Add(jobHandle);
                    }
                }
                return JobHandle.CombineDependencies(jobHandles);
            }
        }

        /// <summary>
        /// Replays the plain Undo, where ids.IsCommitted selects the branch; note that Undo takes
        /// ids before client, unlike this method.
        /// </summary>
        public override JobHandle CommitUndo(Board board, Client client, HistoryIds ids)
        {
            return Undo(board, ids, client);
        }

        public override JobHandle CommitRedo(Board board, Client client, HistoryIds ids)
        {
            return Redo(board, ids, client);
        }

        /// <summary>
        /// Disposes each per-zone entry and skips null slots; the client argument is not used here.
        /// </summary>
        protected override void Dispose(Client client)
        {
            for (int i = 0; i < UncommittedData.Length; i++)
            {
                UncommittedData[i]?.Dispose();
            }
        }
    }

    /// <summary>
    /// Single-asset add that stores its op next to the shared per-zone records.
    /// </summary>
    public class AddAsset : AddingAssetsElement
    {
        public readonly AddAssetOp Op;

        public AddAsset(in MessageInfo info, ClientGuid forHost, in AddAssetOp op, AddedAssets[] uncommittedInfo) : base(info, forHost, uncommittedInfo)
        {
            Op = op;
        }

        /// <summary>
        /// Used by DeserializeAndAdvance; passes a default host id to the base.
        /// </summary>
        private AddAsset(MessageInfo info, AddAssetOp op, AddedAssets[] uncommittedInfo) : base(info, default, uncommittedInfo)
        {
           Op = op;
        }

        /// <summary>
        /// Writes the op first and then the zone list; DeserializeAndAdvance must read them in the
        /// same order.
        /// </summary>
        protected override void OnSerialize(Writer writer)
        {
            writer.Write(Op);
            SerializeAndAppendData(writer, UncommittedData);
        }

        public static AddAsset DeserializeAndAdvance(MessageInfo info, Board board, SplittableLinkedList<HistoryElement> history, Reader reader)
        {
            reader.Read(out AddAssetOp op);
            DeserializeAndAdvanceData(board, reader, out var ua);
            return new AddAsset(info, op, ua);
        }
    }
    
    public class AddAssets : AddingAssetsElement
    {
        public AddAssetsOp Op;

        public AddAssets(AddAssetsOp op, MessageInfo info, ClientGuid forHost, AddedAssets[] zonesAddedTo) : base(info, forHost, zonesAddedTo)
        {
            UncommittedData = zonesAddedTo; 
            Op = op; 
        }

        protected override void OnSerialize(Writer writer)
        {
            writer.Write(Op);
            SerializeAndAppendData(writer, UncommittedData);
        }

        /// <summary>
        /// Reads the op and then the zone list, and builds the element with a default host id, as
        /// AddAsset does.
        /// </summary>
        public static AddAssets DeserializeAndAdvance(MessageInfo info, Board board, SplittableLinkedList<HistoryElement> history, Reader reader)
        {
            reader.Read(out AddAssetsOp op);
            DeserializeAndAdvanceData(board, reader, out var ua);
            return new AddAssets(op, info, default, ua); 
        }
    }
    
    public class PasteCopied : AddingAssetsElement
    {
        public PasteCopiedOp Op;
        
        /// <summary>
        /// The base constructor already stores zonesAddedTo; the assignment below sets the same
        /// array again.
        /// </summary>
        public PasteCopied(in PasteCopiedOp op, in MessageInfo info, ClientGuid forHost, AddedAssets[] zonesAddedTo) : base(info, forHost, zonesAddedTo)
        {
            UncommittedData = zonesAddedTo; 
            Op = op; 
        }

        protected override void OnSerialize(Writer writer)
        {
            writer.Write(Op);
            SerializeAndAppendData(writer, UncommittedData);
        }

        /// <summary>
        /// Reads the paste op and then the zone list, mirroring OnSerialize; the history list
        /// argument is not used.
        /// </summary>
        public static PasteCopied DeserializeAndAdvance(MessageInfo info, Board board, SplittableLinkedList<HistoryElement> history, Reader reader)
        {
            reader.Read(out PasteCopiedOp op);
            DeserializeAndAdvanceData(board, reader, out var ua); 
            return new PasteCopied(op, info, default, ua); 
        }
    }
}
