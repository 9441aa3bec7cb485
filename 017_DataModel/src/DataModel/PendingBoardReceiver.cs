/*
 * Acts as an IOpReceiver with no board state, so inbound ops pushed to it only collect in its own
 * queue until a synchronised receiver can take them.
 */
namespace DataModel
{
    /// <summary>
    /// Simple utility to hold inbound messages received before a board has been syncronised.
    /// </summary>
    public class PendingBoardReceiver : IOpReceiver
    {
        public ulong MostRecentGlobalId => 0UL;
        public Client LocalClient => Client.Null;
        public InboundMessageQueue InboundOps { get; }
        public ExternalSyncManager ExternalSyncManager => null;

        public PendingBoardReceiver()
        {
            InboundOps = new  InboundMessageQueue();
        }
        
        public void Dispose()
        {
            InboundOps.Dispose();
        }

        public void ApplyQueuedInboundOpsTo(IOpReceiver receiver)
        {
            // Copies only ops after the receiver's MostRecentGlobalId, or every stored op if none
            // has that id; the receiver's queue must be empty or ApplyTo throws.
            InboundOps.ApplyTo(receiver);
        }

        public int FlushMessagesForOldDestination(ClientGuid newDestination)
        {
            return 0;
        }
    }
}
