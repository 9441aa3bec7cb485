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
    }
}
