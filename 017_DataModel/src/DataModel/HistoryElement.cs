/*
 * Defines the base of every history entry and two entries that point at others: an undo that
 * points at an action, and a redo that points at an undo. Each entry is written as its Info, its
 * ActionId, then a kind-specific payload, and DeserializeAndAdvance reads that header and picks
 * the subclass by Info.Kind. Commit swaps in the committed MessageInfo and then runs the
 * subclass's CommitAction. On the wire, undo and redo entries store their target only as a
 * GlobalHistoryId and find it again by searching the history list. Every entry must be disposed
 * exactly once, which the asserts in Dispose and the finalizer check.
 */
using Bounce;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;

namespace DataModel
{
    public abstract class HistoryElement
    {
        /// <summary>
        /// Replaced as a whole by Commit; IsCommitted and the ids that subclasses read come from
        /// whatever Info holds at that moment.
        /// </summary>
        public                     MessageInfo Info;
        public                     bool        Disposed;
        public                     int         ActionId;
        /// <summary>
        /// Set only by the constructors; entries rebuilt by deserialization pass default here.
        /// </summary>
        public readonly            ClientGuid  HostId;
        
        public bool IsCommitted => Info.IsCommitted;

        protected HistoryElement(MessageInfo info, ClientGuid forHost)
        {
            Info      = info;
            HostId = forHost;
        }

        /// <summary>
        /// Runs only when the entry is garbage collected; the hard assert then reports a missed
        /// Dispose.
        /// </summary>
        ~HistoryElement()
        {
            BDebug.AssertHard(Disposed, $"HistoryElement GC'd without being disposed. This results in PlaceableLayout leak.");
        }

        /// <summary>
        /// Disposed is set only after the subclass's Dispose returns, so the flag stays false if
        /// that throws. The client passed is the one in Info at disposal time, which is the
        /// committed one after Commit.
        /// </summary>
        public void Dispose()
        {
            BDebug.AssertHard(!Disposed, "Double dispose of HistoryElement: {0}", this);
            Dispose(Info.Client);
            Disposed = true;
        }

        /// <summary>
        /// Preconditions: this entry is not yet committed, and the incoming info is committed and
        /// carries a client. Info is assigned before CommitAction runs, so IsCommitted already
        /// reads true inside it.
        /// </summary>
        public JobHandle Commit(Board board, MessageInfo info)
        {
            BDebug.AssertHard(!Info.IsCommitted, "Commit: failed assert !Info.IsCommitted");
            BDebug.AssertHard(info.IsCommitted, "Commit: failed assert info.IsCommitted");
            BDebug.AssertHard(!info.Client.IsNull, "Commit: failed assert !info.Client.IsNull");
            Info = info;

            return CommitAction(board, info.Client, info.Ids);
        }
        
        /// <summary>
        /// The header order Info, ActionId, payload must match the two reads at the top of
        /// DeserializeAndAdvance. Serializing a disposed entry trips the assert.
        /// </summary>
        public void SerializeAndAppend(BrSerialize.Writer writer)
        {
            BDebug.AssertHard(!Disposed, "Trying to serialize a disposed history element");
            writer.Write(Info);
            writer.Write(ActionId);
            OnSerialize(writer);
        }

        public abstract void VisitAffectedZones(System.Action<Zone> register);
        protected abstract void Dispose(Client client);
        
        public abstract JobHandle CommitAction(Board board, Client client, HistoryIds ids);

        protected abstract void OnSerialize(BrSerialize.Writer writer);

        /// <summary>
        /// Reads the header, then lets the subclass chosen by info.Kind read its payload from the
        /// same reader; an unknown kind throws. history is passed on so undo and redo entries can
        /// find their targets, which therefore must already be in it.
        /// </summary>
        public static void DeserializeAndAdvance(Board                         board,
                                                 SplittableLinkedList<HistoryElement> history,
                                                 BrSerialize.Reader            reader,
                                                 out HistoryElement            elem)
        {
            reader.Read(out MessageInfo info);
            reader.Read(out int actionId);
            
            switch (info.Kind)
            {
                case PayloadKind.AddAsset:
                    elem = AddAsset.DeserializeAndAdvance(info, board, history, reader);
                break;
                case PayloadKind.AddAssets:
                    elem = AddAssets.DeserializeAndAdvance(info, board, history, reader);
                break;
                case PayloadKind.DeleteAssetsInSelection:
                    elem = DeleteAssetsInSelection.DeserializeAndAdvance(info, board, history, reader);
                break;
                case PayloadKind.DeleteSingleAsset:
                    elem = DeleteSingleAsset.DeserializeAndAdvance(info, board, history, reader);
                break;
                case PayloadKind.Copy:
                    elem = Copy.DeserializeAndAdvance(info, board, history, reader);
                break;
                case PayloadKind.PasteCopied:
                    elem = PasteCopied.DeserializeAndAdvance(info, board, history, reader);
                break;
                case PayloadKind.Undo:
                    elem = UndoElem.DeserializeAndAdvance(info, board, history, reader);
                break;
                case PayloadKind.Redo:
                    elem = RedoElem.DeserializeAndAdvance(info, board, history, reader);
                break;
                default:
                    throw new System.Exception($"Unknown history element type: {info.Kind.ToString()}");
            }
            // ActionId is applied after construction because no subclass constructor takes it.
            elem.ActionId = actionId;
        }
    }
    
    /// <summary>
    /// Undo of one action entry; committing it runs the target's CommitUndo with this entry's
    /// client and ids.
    /// </summary>
    public class UndoElem : HistoryElement
    {
        public UndoOp Op;
        public ActionHistoryElement UndoneElement;

        /// <summary>
        /// Used when the target is known; a null target trips the hard assert, unlike the overload
        /// below.
        /// </summary>
        public UndoElem(in UndoOp op, in MessageInfo info, ClientGuid forHost, ActionHistoryElement undoneElement) : base(info, forHost)
        {
            Op            = op;
            BDebug.AssertHard(undoneElement != null, $"Trying to create UndoElem with null target");
            UndoneElement = undoneElement;
        }

        /// <summary>
        /// No null check here; deserialization uses this overload and passes null when the lookup
        /// finds no action.
        /// </summary>
        public UndoElem(MessageInfo info, ClientGuid forHost, UndoOp op, ActionHistoryElement undoneElement) : base(info, forHost)
        {
            Op = op;
            UndoneElement = undoneElement;
        }

        protected override void OnSerialize(BrSerialize.Writer writer)
        {
            writer.Write(Op);
            // ulong.MaxValue is written in place of an id when there is no live target.
            if (UndoneElement == null || UndoneElement.Disposed)
            {
                writer.Write(ulong.MaxValue);
            }
            else
            {
                writer.Write(UndoneElement.Info.Ids.GlobalHistoryId);
            }
        }

        public static UndoElem DeserializeAndAdvance(MessageInfo info, Board board, SplittableLinkedList<HistoryElement> history,BrSerialize.Reader reader)
        {
            reader.Read(out UndoOp op);
            reader.Read(out ulong globalHistoryId);
            
            // Looks the target up by GlobalHistoryId in history. A match that is not an
            // ActionHistoryElement is only logged, and the target then ends up null.
            HistoryElement historyElement = history.Find(x => x.Info.Ids.GlobalHistoryId == globalHistoryId);
            ActionHistoryElement action = historyElement as ActionHistoryElement;

            if (historyElement != null && action == null)
            {
                Debug.Log("UndoElem: Picked the wrong history element");
            }

            return new UndoElem(info, default, op, action);
        }

        public override void VisitAffectedZones(System.Action<Zone> register)
        {
            // Forwards to the target, so the undo reports exactly the zones of the action it
            // reverses.
            UndoneElement.VisitAffectedZones(register);
        }
        
        public override JobHandle CommitAction(Board board, Client client, HistoryIds ids)
        {
            return UndoneElement.CommitUndo(board, client, ids);
        }

        protected override void Dispose(Client client)
        {
            // we don't need to dispose the inner history element!
        }
    }

    /// <summary>
    /// Redo of an undo: it points at the UndoElem, and committing it reaches through that undo to
    /// the original action's CommitRedo.
    /// </summary>
    public class RedoElem : HistoryElement
    {
        public RedoOp Op;
        public UndoElem RedoneElement;

        public RedoElem(in RedoOp op, in MessageInfo info, ClientGuid forHost, UndoElem redoneElement) : base(info, forHost)
        {
            Op            = op;
            BDebug.AssertHard(redoneElement != null, $"Trying to create RedoElem with null target");
            RedoneElement = redoneElement;
        }

        public RedoElem(MessageInfo info, ClientGuid forHost, RedoOp op, UndoElem redoneElement) : base(info, forHost)
        {
            Op = op;
            RedoneElement = redoneElement;
        }

        protected override void OnSerialize(BrSerialize.Writer writer)
        {
            writer.Write(Op);
            if (RedoneElement == null || RedoneElement.Disposed)
            {
                writer.Write(ulong.MaxValue);
            }
            else
            {
                writer.Write(RedoneElement.Info.Ids.GlobalHistoryId);
            }
        }

        public static RedoElem DeserializeAndAdvance(MessageInfo info, Board board, SplittableLinkedList<HistoryElement> history, BrSerialize.Reader reader)
        {
            reader.Read(out RedoOp op);
            reader.Read(out ulong globalHistoryId);
            
            // The cast yields null both when no entry matches and when the match is not an
            // UndoElem; unlike UndoElem, nothing is logged.
            UndoElem undoElem = history.Find(x => x.Info.Ids.GlobalHistoryId == globalHistoryId) as UndoElem;
            
            return new RedoElem(info, default, op, undoElem);
        }
        
        public override void VisitAffectedZones(System.Action<Zone> register)
        {
            // Goes through the undo entry down to the zones of the original action.
            RedoneElement.VisitAffectedZones(register);
        }
        
        public override JobHandle CommitAction(Board board, Client client, HistoryIds ids)
        {
            return RedoneElement.UndoneElement.CommitRedo(board, client, ids);
        }

        protected override void Dispose(Client client)
        {
            // we don't need to dispose the inner history element!
        }
    }
}
