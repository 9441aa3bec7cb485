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

        /// <summary>
        /// A new list with f applied to each item and its index, in order.
        /// </summary>
        public static List<R> MapList<T, R>(this IReadOnlyList<T> list, Func<T, int, R> f)
        {
            var count = list.Count;
            var result = new List<R>(count);
            for (var i = 0; i < count; i++)
                result.Add(f(list[i], i));
            return result;
        }

        /// <summary>
        /// Calls f on each item, in order.
        /// </summary>
        public static void Map<T>(this IReadOnlyList<T> list, Action<T> f)
        {
            for (int count = list.Count, i = 0; i < count; i++)
                f(list[i]);
        }

        /// <summary>
        /// Position of the first item equal to value, or -1.
        /// </summary>
        public static int IndexOf<T>(this IReadOnlyList<T> list, T value)
        {
            var comparer = EqualityComparer<T>.Default;
            for (int count = list.Count, i = 0; i < count; i++)
            {
                if (comparer.Equals(list[i], value))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// A dictionary of the (key, value) pairs f makes from each item and its index; a repeated
        /// key throws.
        /// </summary>
        public static Dictionary<K, V> MapDict<T, K, V>(this IReadOnlyList<T> list, Func<T, int, (K, V)> f)
        {
            var count = list.Count;
            var result = new Dictionary<K, V>(count);
            for (var i = 0; i < count; i++)
            {
                var (key, value) = f(list[i], i);
                result.Add(key, value);
            }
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

        /// <summary>
        /// True when every item of the set is in the list (an empty set always is).
        /// </summary>
        public static bool ContainsAll<T>(this IReadOnlyList<T> list, HashList<T> items)
        {
            for (int count = items.Count, i = 0; i < count; i++)
            {
                if (list.IndexOf(items[i]) < 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The first item with the lowest score not above maxDistance, or null when none is.
        /// </summary>
        public static T FindBestMatch<T>(this IReadOnlyList<T> list, Func<T, int> score, int maxDistance = int.MaxValue) where T : class
        {
            var bestScore = int.MaxValue;
            T best = null;
            for (int count = list.Count, i = 0; i < count; i++)
            {
                var s = score(list[i]);
                if (s >= bestScore || s > maxDistance)
                    continue;
                bestScore = s;
                best = list[i];
            }
            return best;
        }
    }
}
