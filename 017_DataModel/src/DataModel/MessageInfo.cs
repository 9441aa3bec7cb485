/*
 * Describes a message by its history ids, sending client and payload kind. It counts as committed
 * once its global history id is set, and IsFrom compares the sender.
 */
namespace DataModel
{
    public struct MessageInfo
    {
        public HistoryIds Ids;
        public Client Client;
        public PayloadKind Kind;

        public bool IsCommitted
        {
            get => Ids.IsCommitted;
        }

        public bool IsFrom(Client client) => Client == client;

        public override string ToString()
        {
            return
                "MessageInfo{ " +
                $"Ids={Ids}, " +
                $"Client={Client.ToString()}, " +
                $"Kind={Kind.ToString()} }}";
        }
    }
}
