/*
 * Reads an element from an array, BList or List through a separate index that maps each key to a
 * position in that collection. Six overloads cover those three collection kinds, each paired with
 * either a managed Dictionary index or a NativeParallelHashMap index. All of them look up the
 * key's position and then read the collection at that position. The caller must keep the index and
 * the collection in step, because a stored position is used as is.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Bounce.ManagedCollections
{
    public static class LookupExtensions
    {
        /// <summary>
        /// A key found in the index yields true and the element at its stored position. For
        /// example, an index of {"a"→2} over [x,y,z] gives z. A stored position past the end throws
        /// from the array indexer rather than returning false.
        /// </summary>
        public static bool TryLookupValue<K, V>(this V[] arr, K key, Dictionary<K, int> index, out V value)
        {
            if (index.TryGetValue(key, out var lookupIndex))
            {
                value = arr[lookupIndex];
                return true;
            }

            // On a miss the out value is default(V), so callers must test the returned bool rather
            // than the value.
            value = default(V);
            return false;
        }
        /// <summary>
        /// The key constraints are those the NativeParallelHashMap type requires of its keys.
        /// </summary>
        public static bool TryLookupValue<K, V>(this V[] arr, K key, NativeParallelHashMap<K, int> index, out V value) where K : struct, IEquatable<K>
        {
            if (index.TryGetValue(key, out var lookupIndex))
            {
                value = arr[lookupIndex];
                return true;
            }

            value = default;
            return false;
        }
        public static bool TryLookupValue<K, V>(this BList<V> arr, K key, Dictionary<K, int> index, out V value)
        {
            if (index.TryGetValue(key, out var lookupIndex))
            {
                value = arr[lookupIndex];
                return true;
            }

            value = default(V);
            return false;
        }
        public static bool TryLookupValue<K, V>(this BList<V> arr, K key, NativeParallelHashMap<K, int> index, out V value) where K : struct, IEquatable<K>
        {
            if (index.TryGetValue(key, out var lookupIndex))
            {
                value = arr[lookupIndex];
                return true;
            }

            value = default;
            return false;
        }

        public static bool TryLookupValue<K, V>(this List<V> arr, K key, Dictionary<K, int> index, out V value)
        {
            if (index.TryGetValue(key, out var lookupIndex))
            {
                value = arr[lookupIndex];
                return true;
            }

            value = default(V);
            return false;
        }

        public static bool TryLookupValue<K, V>(this List<V> arr, K key, NativeParallelHashMap<K, int> index, out V value) where K : struct, IEquatable<K>
        {
            if (index.TryGetValue(key, out var lookupIndex))
            {
                value = arr[lookupIndex];
                return true;
            }

            value = default;
            return false;
        }
    }
}
