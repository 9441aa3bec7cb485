using System;
using System.Collections.Generic;

namespace Bounce.ManagedCollections
{
    public static class ManagedCollectionExtensions
    {
        /// <summary>
        /// A new list of the items that match, in order.
        /// </summary>
        public static List<T> FilterList<T>(this IReadOnlyList<T> list, Predicate<T> match)
        {
            var result = new List<T>();
            for (int count = list.Count, i = 0; i < count; i++)
            {
                if (match(list[i]))
                    result.Add(list[i]);
            }
            return result;
        }

        /// <summary>
        /// True when every one of the items is in the collection (always true for no items).
        /// </summary>
        public static bool ContainsAll<T>(this IEnumerable<T> collection, IEnumerable<T> items)
        {
            var set = new HashSet<T>(collection);
            foreach (var item in items)
            {
                if (!set.Contains(item))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The entries as (Key, Value) pairs, in the dictionary's enumeration order.
        /// </summary>
        public static (K Key, V Value)[] ToArray<K, V>(this Dictionary<K, V> dict)
        {
            var result = new (K Key, V Value)[dict.Count];
            var i = 0;
            foreach (var pair in dict)
                result[i++] = (pair.Key, pair.Value);
            return result;
        }

        /// <summary>
        /// The least number of single-character inserts, deletes and substitutions that turn a into
        /// b ("kitten" to "sitting" is 3).
        /// </summary>
        public static int LevenshteinDistance(string a, string b)
        {
            var previous = new int[b.Length + 1];
            var current = new int[b.Length + 1];
            for (var j = 0; j <= b.Length; j++)
                previous[j] = j;

            for (var i = 1; i <= a.Length; i++)
            {
                current[0] = i;
                for (var j = 1; j <= b.Length; j++)
                {
                    var substitution = previous[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1);
                    current[j] = Math.Min(Math.Min(previous[j] + 1, current[j - 1] + 1), substitution);
                }
                (previous, current) = (current, previous);
            }
            return previous[b.Length];
        }

        /// <summary>
        /// How many slots of the array hold an object.
        /// </summary>
        public static int CountNonNull<T>(this T[] arr) where T : class
        {
            var count = 0;
            for (var i = 0; i < arr.Length; i++)
            {
                if (arr[i] != null)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Removes every element equal to item, filling each hole with the last element, so the
        /// order is not kept. Returns how many were removed.
        /// </summary>
        public static int RemoveAllSwapBack<T>(this List<T> list, T item)
        {
            var comparer = EqualityComparer<T>.Default;
            var removed = 0;
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (comparer.Equals(list[i], item))
                {
                    var last = list.Count - 1;
                    list[i] = list[last];
                    list.RemoveAt(last);
                    removed++;
                }
            }
            return removed;
        }

        /// <summary>
        /// Removes the last element and returns it; the list must not be empty.
        /// </summary>
        public static T PopLast<T>(this List<T> list)
        {
            var last = list.Count - 1;
            var item = list[last];
            list.RemoveAt(last);
            return item;
        }

        /// <summary>
        /// As PopLast, but false (and item default) for an empty list.
        /// </summary>
        public static bool TryPopLastElement<T>(this List<T> list, out T item)
        {
            if (list.Count == 0)
            {
                item = default;
                return false;
            }
            item = list.PopLast();
            return true;
        }
    }
}
