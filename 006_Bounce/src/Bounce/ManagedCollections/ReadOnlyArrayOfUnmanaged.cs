/*
 * Holds an immutable array of unmanaged values, and converts Unity-serializable map and set
 * containers to and from Dictionary and HashSet. ReadOnlyArrayOfUnmanaged copies its input, so no
 * outside array shares its storage. Its nested Builder fills an array in place and hands it over
 * without a copy. The map and set types keep their contents as plain arrays that Unity serializes,
 * and build a new hash collection on each conversion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Bounce.ManagedCollections
{
    public class ReadOnlyArrayOfUnmanaged<T> : IBrSerializable, IReadOnlyList<T> where T : unmanaged, IEquatable<T>
    {
        private readonly T[] _arr;
        /// <summary>
        /// Index into the contained array.
        /// </summary>
        public T this[int index] => _arr[index];
        public int                Length => _arr.Length;

        /// <summary>
        /// Copies arr so that later writes to the caller's array do not show through; the span
        /// constructor does the same.
        /// </summary>
        public ReadOnlyArrayOfUnmanaged(T[] arr)
        {
            _arr = new T[arr.Length];
            arr.CopyTo(_arr, 0);
        }
        public ReadOnlyArrayOfUnmanaged(ReadOnlySpan<T> arr)
        {
            _arr = new T[arr.Length];
            arr.CopyTo(_arr);
        }
        
        public ReadOnlyArrayOfUnmanaged()
        {
            _arr = new T[0];
        }

        public ReadOnlyArrayOfUnmanaged(T singleElem)
        {
            _arr = new[] { singleElem };
        }
        
        /// <summary>
        /// Takes ownership of arr without copying. The Builder argument only tells this overload
        /// apart from the public array constructor, and Deserialize passes null because nothing
        /// else holds the freshly read array.
        /// </summary>
        private ReadOnlyArrayOfUnmanaged(Builder a, T[] arr)
        {
            _arr = arr;
        }

        public void Serialize(BrSerialize.Writer writer)
        {
            writer.WriteCollection<T>(_arr);
        }

        public static void Deserialize(BrSerialize.Reader reader, out ReadOnlyArrayOfUnmanaged<T> res)
        {
            reader.ReadCollection(out T[] deserialized);
            res = new ReadOnlyArrayOfUnmanaged<T>(null, deserialized);
        }

        public bool Contains(T elem) => !(IndexOf(elem) == -1);

        public int IndexOf(T value)
        {
            var tCount = Length;
            for (int i = 0; i < tCount; ++i)
            {
                if (_arr[i].Equals(value))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The span views the internal array without a copy, whereas ToArray returns a fresh array
        /// that the caller may change.
        /// </summary>
        public ReadOnlySpan<T> AsSpan() => _arr.AsSpan();

        public T[] ToArray()
        {
            var len = Length;
            var asArr = new T[len];
            Array.Copy(_arr, asArr, len);
            return asArr;
        }

        #region Collection Implementations
        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_arr).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        int IReadOnlyCollection<T>.Count => _arr.Length;
        #endregion


        /// <summary>
        /// Fills a fixed-length array by index or by bulk copy, then Complete transfers it to a new
        /// ReadOnlyArrayOfUnmanaged. Elements never written keep default(T).
        /// </summary>
        public sealed class Builder
        {
            private T[] _wip;
            public Builder(int len)
            {
                _wip = new T[len];
            }

            public T this[int index]
            {
                get => _wip[index];
                set
                {
                    _wip[index] = value;
                }
            }

            public void CopyFrom(T[] src, int count) => CopyFrom(src, 0, 0, count);
            public void CopyFrom(T[] src, int srcStart, int dstStart, int count)
            {
                // With a source of length 4, srcStart 2 and count 3, this check fails because 2 +
                // 3 exceeds 4.
                BDebug.AssertHard(src.Length >= srcStart + count, "copy extends beyond the extent of the source collection");
                BDebug.AssertHard(_wip.Length >= dstStart + count, "copy would write beyond the extent of the ReadOnlyArrayOfUnmanaged");
                Array.Copy(src, srcStart, _wip, dstStart, count);
            }
            public void CopyFrom(ReadOnlyArrayOfUnmanaged<T> src, int count) => CopyFrom(src, 0, 0, count);
            public void CopyFrom(ReadOnlyArrayOfUnmanaged<T> src, int srcStart, int dstStart, int count)
            {
                BDebug.AssertHard(src.Length >= srcStart + count, "copy extends beyond the extent of the source collection");
                BDebug.AssertHard(_wip.Length >= dstStart + count, "copy would write beyond the extent of the ReadOnlyArrayOfUnmanaged");
                Array.Copy(src._arr, srcStart, _wip, dstStart, count);
            }
            public ReadOnlyArrayOfUnmanaged<T> Complete()
            {
                var wip = _wip;
                // Clearing the field drops the builder's reference, so the completed instance
                // stays immutable. Any later indexer or CopyFrom call on this builder then hits a
                // null array.
                _wip = null;
                return new ReadOnlyArrayOfUnmanaged<T>(this, wip);
            }
        }
    }

    [Serializable]
    public class SerializableReadonlyMap<T, K, V> where T : SerializableReadonlyMap<T, K, V>, new()
    {
        /// <summary>
        /// Each key sits at the same position in _keys as its value does in _values.
        /// </summary>
        [UnityEngine.HideInInspector]
        [UnityEngine.SerializeField]
        K[] _keys;
        [UnityEngine.HideInInspector]
        [UnityEngine.SerializeField]
        V[] _values;

        public IReadOnlyList<K> Keys => _keys;
        public IReadOnlyList<V> Values => _values;

        public Dictionary<K, V> ToDictionary() => this;
        /// <summary>
        /// The dictionary passes through the implicit operator, which builds a new T, so the cast
        /// to T succeeds; a null dictionary yields null.
        /// </summary>
        public static T FromDictionary(Dictionary<K, V> dict) => (T)(SerializableReadonlyMap<T, K, V>)dict;
        public static implicit operator Dictionary<K, V>(SerializableReadonlyMap<T, K, V> map)
        {
            // A null map, or a missing keys or values array, gives an empty dictionary.
            if (map?._keys == null || map._values == null)
            {
                return new Dictionary<K, V>();
            }

            var keys = map._keys;
            var values = map._values;
            var count = keys.Length;

            Dictionary<K, V> dict = new Dictionary<K, V>(count);
            for (int i = 0; i < count; ++i)
            {
                var k = keys[i];
                var v = values[i];
                // Pairs are added by position, and Dictionary.Add throws on a duplicate key.
                dict.Add(k, v);
            }

            return dict;
        }
        public static implicit operator SerializableReadonlyMap<T, K, V>(Dictionary<K,V> map)
        {
            if (map == null)
            {
                return null;
            }

            var count = map.Keys.Count;
            var keys = new K[count];
            var values = new V[count];
            // Dictionary enumerates Keys and Values in matching order, so these two copies keep
            // each key paired with its value at the same index.
            map.Keys.CopyTo(keys, 0);
            map.Values.CopyTo(values, 0);
            var obj = new T();
            obj._keys = keys;
            obj._values = values;
            return obj;
        }
    }


    [Serializable]
    public class SerializableReadonlySet<T, K> where T : SerializableReadonlySet<T, K>, new()
    {
        [UnityEngine.HideInInspector]
        [UnityEngine.SerializeField]
        K[] values;

        public IReadOnlyList<K> Values => values;

        public HashSet<K> ToHashSet() => this;
        public static T FromHashSet(HashSet<K> set) => (T)(SerializableReadonlySet<T, K>)set;
        public static implicit operator HashSet<K>(SerializableReadonlySet<T, K> Set)
        {
            // A null set or a missing array gives an empty HashSet. Duplicates in the stored array
            // collapse into one entry.
            if (Set?.values == null)
            {
                return new HashSet<K>();
            }

            return new HashSet<K>(Set.values);
        }
        public static implicit operator SerializableReadonlySet<T, K>(HashSet<K> set)
        {
            if (set == null)
            {
                return null;
            }
            var valueArr = set.ToArray();
            T neo = new T();
            neo.values = valueArr;
            return neo;
        }
    }

    [Serializable]
    public class SerializableReadonlyStringMap : SerializableReadonlyMap<SerializableReadonlyStringMap, string, string>
    {
        /// <summary>
        /// Declared here so that a Dictionary&lt;string, string&gt; converts straight to this
        /// derived type and not only to the generic base.
        /// </summary>
        public static implicit operator SerializableReadonlyStringMap(Dictionary<string, string> map) => FromDictionary(map);
    }
}
