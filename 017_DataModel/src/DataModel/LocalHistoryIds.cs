/*
 * Issues per-client local history ids by packing an incremented per-client counter above a 4-bit
 * client id.
 */
namespace DataModel
{
    public class LocalHistoryIds
    {
        public const uint UNSET_LOCAL_ID = uint.MaxValue;

        private readonly uint[] _ids = new uint[16];

        public LocalHistoryIds()
        {
            for (int i = 0; i < 16; ++i) {
                _ids[i] = 1;
            }
        }

        public uint GetIdForClient(Client client)
        {
            var id = client.Id;
            // Counters start at 1, so client 3's first id is (2 << 4) + 3 = 35. Client.Id must be
            // below 16.
            return ((++_ids[id]) << 4) + id;
        }
    }
}
