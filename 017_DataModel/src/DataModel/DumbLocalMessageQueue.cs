using System;
using System.Collections.Generic;
using Unity.Collections;
using static BrSerialize;
using Bounce.Unmanaged;
using UnityEngine;

namespace DataModel
{
    /// <summary>
    /// Originally the outgoing queue, bouncypack already has an internal one that does this anyway, this is both redundant and more expensive.
    /// However, handling of the message headers are tied to this type. As such this is likely to still be used by LocalBoard while it exists.
    /// </summary>
    public sealed class DumbLocalMessageQueue : IDisposable
    {
        private NativeList<byte> _data;
        public List<(MessageInfo META, object payload)> Ops { get; } = new List<(MessageInfo, object)>();

        public int Count => Ops.Count;
        
        /// <summary>
        /// Starts at uint.MaxValue until the first message is queued for a non-null client.
        /// </summary>
        public uint MostRecentlyEnqueuedLocalId = uint.MaxValue;

        public DumbLocalMessageQueue()
        {
            _data = new NativeList<byte>(1024 * 1, Allocator.Persistent);
        }

        public void Dispose()
        {
            _data.Dispose();
        }

        private bool TryGetMessageInfo(Board board, Client client, PayloadKind kind, out MessageInfo info)
        {
            // A null client gets no header, and the Push methods then drop the op without queueing
            // it.
            if (client.IsNull)
            {
                Debug.LogWarning("Null client trying to send message of kind " + kind);
                info = default;
                return false;
            }

            var localHistoryId = board.LocalHistoryIds.GetIdForClient(client);
            MostRecentlyEnqueuedLocalId = localHistoryId;
            
            info = new MessageInfo {
                Ids  = new HistoryIds(ulong.MaxValue, localHistoryId),
                Kind = kind,
                Client = client
            };
            return true;
        }
        
        public void Clear()
        {
            Ops.Clear();
        }

        public void Push<T>(Board board, Client client, PayloadKind kind, in T payload) where T : unmanaged
        {
            if (TryGetMessageInfo(board, client, kind, out var META))
                Ops.Add((META, payload));
        }

        public void Push(Board board, Client client, PayloadKind kind, VariableSizedOp payload)
        {
            if (TryGetMessageInfo(board, client, kind, out var META))
                Ops.Add((META, payload));
        }
        
        public void PushExternalOp<A>(Board board, Client client, OpHandlerBase<A> handler, A op)
        {
            if (TryGetMessageInfo(board, client, PayloadKind.ExternalOp, out var META))
                Ops.Add((META, Tuple.Create<OpHandlerBase, object>(handler, op)));
        }
        
        public void UnpackAndApplyAll(Board board, IHostLink<DumbLocalMessageQueue> hostLink)
        {
            // Ops is copied and cleared first because ops that apply Ok are added back to the same
            // list while it is being walked.
            var copy = Ops.ToArray();
            Ops.Clear();
            foreach (var (info, op) in copy)
            {
                // History ids are tracked before the apply so the board sees them even when the op
                // is then dropped.
                board.TrackHistoryIds(info);
                switch (OrderedMessageHelper.JankyApply(board, info, hostLink.HostClientGuid, op))
                {
                    case ApplyResult.RemoveOp:
                        // nothing left to do
                        break;
                    case ApplyResult.Ok:
                        // sometimes the server upgrades a Request<A> to a Success<B>, e.g. request to delete a prop becomes delete success
                        // and the op queue is also the outgoing queue so we expect to have to replace ops sometimes for this
                        Ops.Add((info, op));
                        break;
                    case ApplyResult.AreaNotLoaded:
                        // a temp op created during latest query results will be visible, need to be careful in case it's dependent in some way
                        // we can't reapply this op here, as its history id is already tracked, so it is dropped and the ops after it still apply
                        continue;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                
            }
        }

        public byte[] OpAsArray((MessageInfo info, object op) opPair)
        {
            var (info, op) = opPair;
            // The shared buffer is reused for each call, so the returned array must be taken
            // before the next call.
            _data.Clear();
            var writer = new Writer(_data);
            writer.Write(info);
            OrderedMessageHelper.JankyWrite(info, op, writer);
            return writer.GetInternalData().ToArray();
        }
    }
}
