using System;
using System.Runtime.InteropServices;
using static BrSerialize;
using Bounce;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace DataModel
{
    /// <summary>
    /// Originally this was the queue of packets we'd received pre-deserialization, was held as part of ALocalBoard,
    /// unused, and then made obsolete. Then it came back and was used by ALocalBoard directly with completely different semantics.
    /// It is definitely a waste of time to do a deserialize-then-reserialize copy when we might block-1-frame and then
    /// deserialize in place later, or never deserialize at all.
    ///
    /// The messages are raw and unprocessed with various results observed:
    /// -Success messages from host for commit of ops originating on the local client
    /// -Requests from other clients
    /// -Host failure for other clients
    /// -New messages from the host that must be processed immediately, i.e. forced around the ordering queue via bypass
    ///
    /// In order to keep matters simple for this implementation, the SOLE intent is to store up bytes and keep applying
    /// them later. Other clients' messages are the best example: Some can be applied immediately, others depend upon
    /// more ops in the ordering queue being flushed first. And committed messages from the host may be applicable
    /// depending if the matching client message has been seen yet. However, there's no way to 'skip' the header of a
    /// message, even if the expected index is known. The size of an op requires either knowledge of it's type or, for
    /// variably size ops, deserializing the message to measure the size. So the sole intent is to store messages as is
    /// for delayed processing.
    /// </summary>
    public sealed class InboundMessageQueue : IDisposable
    {
        private NativeList<byte> _data;
        private int _opCount;

        public int Count => _opCount;

        public InboundMessageQueue()
        {
            _data = new NativeList<byte>(Allocator.Persistent);
        }

        public void Dispose()
        {
            // _disposed is never set in the code shown, so this assert never fires.
            BDebug.AssertHard(!_disposed, "OrderedMessageQueue has already been disposed");
            _data.Dispose();
        }

        private void Clear()
        {
            _data.Clear();
            _opCount = 0;
        }

        /// <summary>
        /// The input array is owned by the network layer, but we only hold the in flight state for a microsecond,
        /// and since this is just byte copying (with no host/client specific semantics) we just add an accessor on the type being packed (Board), so
        /// this is effectively an alias for this.enqueue when the source host is this.
        /// </summary>
        public static ulong Push(IOpReceiver board, int opCount, byte[] opData) =>
            board.InboundOps.PushImpl(board, opCount, opData);

        
        private unsafe ulong PushImpl(IOpReceiver board, int opCount, byte[] opData)
        {
            // An empty batch adds no data and returns 0 without looking at opData.
            if (opCount == 0) return 0;

            if (opData == null || opData.Length < sizeof(MessageInfo))
                throw new ArgumentException("Op data is too short to contain a message header", nameof(opData));
            
            // opCount is trusted as given; it has to match the number of messages really packed in
            // opData, or replay reads past the end or leaves ops behind.
            _data.AddRange(opData);
            _opCount += opCount;

            fixed (byte* unsafePtr = opData)
            {
                // Only the first message's global id is returned, as the id of the whole batch.
                var info = OrderedMessageHelper.UnpackInfo(unsafePtr);
                return info.Ids.GlobalHistoryId;
            }
        }

        private readonly Reader _reader = new Reader();

        private bool _disposed;

        /// <summary>
        /// The server packs multiple game ops into a single message, this converts the payload into authoritative state
        /// immediately. All ops are applied, without enforcing the GlobalId order, as the sender has ensured the order
        /// themselves by setting an increasing global Id on each op.
        /// </summary>
        public BoardUpdateResult UnpackAndApplyAllRemovingApplied(ExternalSyncManager externalSyncManager, Board board)
        {
            // this function is called for the host's own ordering queue:
            // -other clients or host can have the assets interacted with
            // -all ops are expected to have authority and are applied
            // -messages may or may not be part of a transaction

            var status = BoardUpdateResult.Success;
            var opCount = _opCount;
            // Replay always starts from offset zero, which holds because applied prefixes are
            // removed from the buffer before returning.
            _reader.Reset(_data, 0);
            
            for (; opCount > 0; opCount--)
            {
                var readStart = _reader.BytesRead;
                _reader.Read(out MessageInfo info);
                
                BDebug.AssertHard(info.IsCommitted,
                    "Found uncommitted message in set that should only have committed ones");
                
                // The client's own ops were already applied when sent, so the host's confirmation
                // only commits them and skips the payload.
                if (info.Client == board.LocalClient)
                {
                    // committed op from earlier local sends, server confirms authority, so just mark them as so
                    board.TrackHistoryIds(info);
                    status = board.Commit(info);

                    // if we exit early here the op queue is discarded
                    // if we return success the op queue is discarded
                    if (status != BoardUpdateResult.Success)
                        break;
                    
                    OrderedMessageHelper.AdvancePastPayload(info, _reader);
                }
                else
                {
                    // happens when new clients send messages after an earlier ordered committed message (remote clients)
                    var result = OrderedMessageHelper.UnpackPayloadAdvanceAndApply(externalSyncManager, board, info, _reader);
                    // this happens for ops relating to areas loaded after the queue is received, i.e. this op is newer than the query result
                    if (result == ApplyResult.AreaNotLoaded)
                    {
                        // remove the already applied ops, leaving the tails to be processed the next host update
                        // the original read offset keeps the current message in the queue.
                        _data.RemoveRangeWithBeginEnd(0, readStart);
                        // opCount still counts the current op, because the loop has not yet
                        // decremented for it.
                        _opCount = opCount;

                        return BoardUpdateResult.Success;
                    }
                    // Ids are tracked only after a successful apply, so a held-back op is not
                    // marked as seen.
                    board.TrackHistoryIds(info);
                }
            }

            Clear();

            return status;
        }

        /// <summary>
        /// Gets the offset in the stored data that starts after the given globalId if any.
        /// </summary>
        private NTuple<int, int> ScanForGlobalIdOffset(ulong globalId, int valueIfMissing = -1)
        {
            // Returns the byte offset just past the matching op and how many ops come up to and
            // including it; on no match it returns valueIfMissing and zero.
            int opsSkipped = 0;

            _reader.Reset(_data, 0);

            while (_reader.BytesRemaining != 0)
            {
                _reader.Read(out MessageInfo info);
                OrderedMessageHelper.AdvancePastPayload(info, _reader);
                opsSkipped++;
                
                if (info.Ids.GlobalHistoryId == globalId)
                    return NTuple.New(_reader.BytesRead, opsSkipped);
            }
            
            opsSkipped = 0;
            return NTuple.New(valueIfMissing, opsSkipped);
        }

        /// <summary>
        /// Copies the ops that come after the receiver's most recent global id into the receiver's inbound queue.
        /// The receiver's inbound queue must be empty.
        /// </summary>
        public unsafe void ApplyTo(IOpReceiver receiver)
        {
            var inbound            = receiver.InboundOps;
            var dstBuffer = inbound._data;
            
            if( dstBuffer.Length > 0)
                throw new Exception("Boards inbound queue already has ops even though we are meant to be loading the initial set");

            var (readHead, opsSkipped) = ScanForGlobalIdOffset(receiver.MostRecentGlobalId, 0);
            // With no match the head is zero, so the whole buffer and all ops are copied.
            var remainder        = _data.Length - readHead;
            var strippedOpCount = _opCount - opsSkipped;

            if( remainder > 0 )
            {
                var srcBuffer = NativeListUnsafeUtility.GetUnsafePtr(_data);
                var source = (byte*)srcBuffer + readHead;
                
                dstBuffer.AddRange(source, remainder);
                // Assigned rather than added to, which relies on the destination being empty as
                // checked above.
                inbound._opCount = strippedOpCount;
            }
        }
    }
}
