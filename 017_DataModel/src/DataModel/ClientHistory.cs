/*
 * Keeps one client's ordered list of history elements: committed elements first, then local
 * uncommitted ones starting at a tracked node. Push assigns action ids and appends elements.
 * Commit moves the uncommitted marker forward one element at a time and requires commits to arrive
 * in push order. Both record which zone coordinates each committed element touched, stamped with
 * the current action id. TrimHistoryLengthAndRemoveUnreachable uses those stamps and the history
 * length to make old zones inactive and to free elements outside the undo window. Only the
 * committed prefix is serialized.
 */
using System;
using System.Collections.Generic;
using Bounce;
using Bounce.Mathematics;
using static BrSerialize;
using Bounce.Singletons;
using Bounce.Unmanaged;
using UnityEngine;
using Unity.Mathematics;
using Unity.Jobs;

namespace DataModel
{
    public class ClientHistory : IDisposable
    {
        /// <summary>
        /// Head of the uncommitted tail, or null when no uncommitted element is pending. Push sets
        /// it at the first local element, Commit moves it forward and
        /// FlushMessagesForOldDestination rebuilds it.
        /// </summary>
        private SplittableLinkedList<HistoryElement>.Node _firstUncommittedNode;
        /// <summary>
        /// Size of the undo window in action ids; it also limits how far behind a zone's last touch
        /// may fall before the zone is made inactive.
        /// </summary>
        private readonly int _activeHistoryLength;

        public SplittableLinkedList<HistoryElement> Elements => _elements; 
        SplittableLinkedList<HistoryElement> _elements = new SplittableLinkedList<HistoryElement>();
        /// <summary>
        /// AssignActionId never lowers this value, while _actionId moves down on undo and up on
        /// redo; _committedActionId is the largest id among committed elements.
        /// </summary>
        private int _highestActionId;
        private int _actionId;
        private int _committedActionId;
        /// <summary>
        /// Maps a zone coordinate to the _actionId value at the time a committed element last
        /// touched it.
        /// </summary>
        private Dictionary<short3, int> _lastTimeTouched = new Dictionary<short3, int>();

        public ClientHistory(int activeHistoryLength)
        {
            _activeHistoryLength = activeHistoryLength;
        }

        /// <summary>
        /// An element is undoable when it belongs to the given host and its id lies within the
        /// window below the highest id; e.g. highest 20 and length 5 accept ids above 15. Undo,
        /// redo and copy elements carry -1 and never qualify.
        /// </summary>
        public bool CanUndoElement(HistoryElement elem, ClientGuid hostId)
        {
            if (elem == null)
            {
                return false;
            }
            
            BDebug.AssertHard(!elem.Disposed);
            var isInActiveHistory = elem.ActionId > (_highestActionId - _activeHistoryLength);
            return (elem.HostId == hostId && isInActiveHistory);
        }

        public void SerializeAndAppend(Writer writer)
        {
            writer.Write(_activeHistoryLength);
            writer.Write(_highestActionId);
            writer.Write(_actionId);
            writer.Write(_committedActionId);
            writer.WriteCollection(_lastTimeTouched);
           
            // These should all be committed. 
            var reservedSpaceForCount = writer.ReserveSpaceForUnmanaged<ushort>();
            // The count slot was reserved before the elements are written and is filled in
            // afterwards. The loop stops at the first uncommitted element, so only the committed
            // prefix is written.
            ushort count = 0;
            
            var node = _elements.First;

            BDebug.AssertHard(node != null || _elements.Count == 0);
            while (node != null && node.Value.IsCommitted)
            {
                ++count; 
                node.Value.SerializeAndAppend(writer);
                node = node.Next; 
            }
            reservedSpaceForCount.SetValue(count); 
        }

        /// <summary>
        /// Reads the fields in the order SerializeAndAppend wrote them; the rebuilt history has no
        /// uncommitted marker, which matches the committed-only data.
        /// </summary>
        public static void DeserializeAndAdvance(Board board, Reader reader, out ClientHistory history)
        {
            reader.Read(out int activeHistoryLength);
            history = new ClientHistory(activeHistoryLength); 
            reader.Read(out history._highestActionId);
            reader.Read(out history._actionId);
            reader.Read(out history._committedActionId);
            reader.ReadCollection(out history._lastTimeTouched);
         
            reader.Read(out ushort count);
            var elements = new SplittableLinkedList<HistoryElement>();
            for (var i = 0; i < count; ++i)
            {
                HistoryElement.DeserializeAndAdvance(board, elements, reader, out var elem); 
                elements.AddLast(elem);
            }
            history._elements = elements; 
        }
        
        /// <summary>
        /// Local elements carry ulong.MaxValue as their global history id. A committed element may
        /// be appended only while no uncommitted element is pending, which keeps the committed
        /// elements together at the front.
        /// </summary>
        public void Push(Board board, HistoryElement elem)
        {
            var isLocalHistoryElem = elem.Info.Ids.GlobalHistoryId == ulong.MaxValue;
            // Verify we are adding committed elements before any uncommitted 
            BDebug.AssertHard(isLocalHistoryElem || _firstUncommittedNode == null, "Can't add a committed node after an uncommitted one");
            AssignActionId(elem);
            // Elements that arrive already committed have their zones tracked now; local elements
            // are tracked later by Commit.
            if (elem.IsCommitted)
            {
                TrackZoneUsageForMigrationToInacative(board, elem);
            }

            var node = _elements.AddLast(elem);
            // Only the first pending local element becomes the marker; later ones follow it in
            // list order.
            if (isLocalHistoryElem && _firstUncommittedNode == null)
            {
                _firstUncommittedNode = node;
            }
        }

        /// <summary>
        /// Disposes each element that is not yet disposed; the assert requires that Push gave it an
        /// action id.
        /// </summary>
        public void Dispose()
        {
            var current = _elements.First;
            while (current != null)
            {
                var e = current.Value;
                if(!e.Disposed)
                {
                    BDebug.AssertHard((e.ActionId != 0), "ActionId had never been set on HistoryElement");
                    e.Dispose();
                }
                current = current.Next; 
            }
        }

        /// <summary>
        /// The incoming local history id must match the element at the marker. Otherwise nothing
        /// changes and OutOfOrderCommitA is returned.
        /// </summary>
        public BoardUpdateResult Commit(Board board, MessageInfo info)
        {
            var frontUncommittedElem = _firstUncommittedNode?.Value;
            if (frontUncommittedElem == null || frontUncommittedElem.Info.Ids.LocalHistoryId != info.Ids.LocalHistoryId)
            {
                Debug.Log("Out of order commit A");
                return BoardUpdateResult.OutOfOrderCommitA;
            }

            // Waits for the commit's jobs before the marker moves and zone usage is recorded.
            frontUncommittedElem.Commit(board, info).Complete();
            _firstUncommittedNode = _firstUncommittedNode.Next;
            // An already committed element after the marker breaks the ordering. The marker has
            // already moved, and zone tracking for this element is skipped.
            if (_firstUncommittedNode != null && _firstUncommittedNode.Value.IsCommitted)
            {
                Debug.Log("Out of order commit B");
                return BoardUpdateResult.OutOfOrderCommitB;
            }
            
            TrackZoneUsageForMigrationToInacative(board, frontUncommittedElem);
            
            return BoardUpdateResult.Success;
        }

        /// <summary>
        /// Action elements take the next id and raise the highest id. Undo and redo shift the
        /// current id down or up and get -1, as do copies. E.g. after actions 1 to 3 and one undo,
        /// _actionId is 2, so the next action gets 3 again while _highestActionId stays 3.
        /// </summary>
        private void AssignActionId(HistoryElement elem)
        {
            BDebug.AssertHard(elem.ActionId == 0, "ActionId was already set on HistoryElement");
            switch (elem)
            {
                case ActionHistoryElement _:
                    elem.ActionId = ++_actionId;
                    _highestActionId = math.max(_actionId, _highestActionId);
                    break;
                case UndoElem _: 
                    _actionId--;
                    elem.ActionId = -1; 
                    break;
                case RedoElem _: 
                    _actionId++;;
                    elem.ActionId = -1; 
                    break;
                case Copy _:
                    elem.ActionId = -1;
                    break; 
                default:
                    throw new Exception("Unknown element type in Push: " + elem); 
            }
        }

        /// <summary>
        /// Accepts only committed elements. Each affected zone is stamped with _actionId, the
        /// current position in history, not with the element's own id.
        /// </summary>
        private void TrackZoneUsageForMigrationToInacative(Board board, HistoryElement elem)
        {
            BDebug.AssertHard(elem.IsCommitted);
            _committedActionId = math.max(_committedActionId, elem.ActionId);
            board.SyncworthyGameEventsCounter += 1;
            elem.VisitAffectedZones(zone =>
            {
                _lastTimeTouched[zone.Coord] = _actionId;
            });
        }

        /// <summary>
        /// True when the id falls more than one step outside the window; e.g. _actionId 20 and
        /// length 5 make ids 1 to 13 unreachable. Elements with -1 never are.
        /// </summary>
        public bool UnreachableHistoryElement(HistoryElement elem)
        {
            var globalIdIsInRange = elem.ActionId > 0 && ((elem.ActionId <  (_actionId - (_activeHistoryLength + 1))));
            return globalIdIsInRange;
        }
        
        /// <summary>
        /// First makes inactive every zone last touched before the committed id minus the window;
        /// e.g. committed id 30 and length 10 inactivate zones last touched at 19 or below. Then it
        /// walks back from the newest element to the first unreachable one, keeps the list
        /// SplitAfter returns, and disposes whatever remains in the original list.
        /// </summary>
        public void TrimHistoryLengthAndRemoveUnreachable(byte clientId, Board board) 
        {
            var lastTouchedEnumerator = _lastTimeTouched.GetEnumerator();
            try
            {
                // board.MakeInactive runs while the dictionary is being enumerated, so it must not
                // modify _lastTimeTouched, or MoveNext throws.
                while (lastTouchedEnumerator.MoveNext())
                {
                    if (lastTouchedEnumerator.Current.Value < _committedActionId - _activeHistoryLength)
                    {
                        board.MakeInactive(lastTouchedEnumerator.Current.Key, clientId);
                    }
                }
            }
            finally
            {
                lastTouchedEnumerator.Dispose();
            }
            
            var elements = _elements;
            var elemNode = _elements.Last; 
            while (elemNode != null)
            {
                if (UnreachableHistoryElement(elemNode.Value))
                {
                    _elements = _elements.SplitAfter(elemNode);
                    var toFree = elements.First;
                    while (toFree != null)
                    {
                        toFree.Value.Dispose(); 
                        toFree = toFree.Next;
                    }

                    return; 
                }

                elemNode = elemNode.Previous; 
            }
        }

        /// <summary>
        /// Removes pending uncommitted elements addressed to a host other than newDestination. The
        /// uncommitted tail is split off, kept elements are appended back in order, and dropped
        /// ones are disposed after their zones are collected. Each collected zone has the local
        /// client's presentation invalidated. The result is the number of distinct zones, not
        /// dropped elements; e.g. three dropped elements in one zone return 1.
        /// </summary>
        public int FlushMessagesForOldDestination(Board board, ClientGuid newDestination)
        {
            if (_firstUncommittedNode == null)
            {
                return 0; 
            }

            int count = 0;
            var zonesToInvalidate = new HashSet<Zone>();
            var newElements = _elements.SplitFrom(_firstUncommittedNode);
            // The last element left in the list after the split, or null when nothing remains
            // before the uncommitted tail.
            var tailNode = _elements.Last;

            var current = newElements.First;
            while (current != null)
            {
                var e = current.Value;
                if (e.HostId != newDestination)
                {
                    count++;
                    e.VisitAffectedZones(zone =>
                    {
                        zonesToInvalidate.Add(zone);
                    });
                    e.Dispose();
                }
                else
                {
                    _elements.AddLast(e);
                }

                current = current.Next;
            }

            
            // The first element added back after tailNode (or first in the list, when no committed
            // element is left) is the new uncommitted head, or null if none were kept.
            _firstUncommittedNode = tailNode != null ? tailNode.Next : _elements.First;
            if (zonesToInvalidate.Count > 0)
            {
                // Invalidation jobs are chained into one combined handle and completed together
                // before returning.
                var handles = default(JobHandle);
                foreach (var zone in zonesToInvalidate)
                {
                    handles = JobHandle.CombineDependencies(
                        zone.InvalidateOneClientsAssetsInPresentation(board.LocalClient), 
                        handles);
                }
                handles.Complete();
            }
            
            return zonesToInvalidate.Count;
        }
    }
}
