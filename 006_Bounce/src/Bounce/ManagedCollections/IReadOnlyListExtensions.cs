using System;
using System.Collections.Generic;

namespace Bounce.ManagedCollections
{
    /// <summary>
    /// Loop-based helpers for arrays and lists (anything read by index), without LINQ's
    /// enumerators.
    /// </summary>
    public static class IReadOnlyListExtensions
    {
        /// <summary>
        /// A new array with f applied to each item, in order.
        /// </summary>
        public static R[] MapArray<T, R>(this IReadOnlyList<T> list, Func<T, R> f)
        {
            var count = list.Count;
            var result = new R[count];
            for (var i = 0; i < count; i++)
                result[i] = f(list[i]);
            return result;
        }

        public static int FindCount<T>(this IReadOnlyList<T> list, Predicate<T> match)
        {
            var found = 0;
            for (int count = list.Count, i = 0; i < count; i++)
            {
                if (match(list[i]))
                    found++;
            }
            return found;
        }

        public static bool Exists<T>(this IReadOnlyList<T> list, Predicate<T> match)
        {
            for (int count = list.Count, i = 0; i < count; i++)
            {
                if (match(list[i]))
                    return true;
            }
            return false;
        }
    }
}
