/*
 * Hands out increasing global history ids. The first call returns 1, and after ResetTo(n) the next
 * id is n + 2.
 */
namespace DataModel
{
    public class GlobalHistoryIds
    {
        public const ulong UNSET_GLOBAL_ID = ulong.MaxValue;

        private ulong _globalId = 0;

        public ulong GetGlobalId()
        {
            return ++_globalId;
        }

        public void ResetTo(ulong newBaseId)
        {
            _globalId = (newBaseId + 1);
        }
    }
}
