/*
 * Stack-style helpers that treat the end of a List as its top. Pop removes and returns the last
 * item, and DropN discards the last n.
 */
using System.Collections.Generic;

namespace Spaghet
{
    using System.Collections.Generic;
    using Bounce.ManagedCollections;

    using static Bounce.ManagedCollections.IReadOnlyListExtensions;

    class LocalUtils
    {
        /// <summary>
        /// An empty list throws here, because index Count-1 becomes -1.
        /// </summary>
        public static T Pop<T>(List<T> list)
        {
            var res = list[list.Count-1];
            list.RemoveAt(list.Count-1);
            return res;
        }
        
        public static void DropN<T>(List<T> list, int n)
        {
            list.RemoveRange(list.Count-n, n);
        }
    }
}
