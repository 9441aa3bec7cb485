using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;

namespace Bounce.ManagedCollections
{
    /// <summary>
    /// A growable list over a plain array that hands out its backing buffer. Only the first Length
    /// entries of the buffer are in use; the rest is spare capacity.
    /// </summary>
    public class BList<T> : IReadOnlyList<T>
    {
        private T[] _items;
        private int _length;

        public BList(int capacity)
        {
            _items = capacity > 0 ? new T[capacity] : Array.Empty<T>();
        }

        public BList(T[] elems)
        {
            _items = (T[])elems.Clone();
            _length = elems.Length;
        }

        public BList(BList<T> elems)
        {
            _items = new T[elems._length];
            Array.Copy(elems._items, _items, elems._length);
            _length = elems._length;
        }

        public int Length => _length;

        public bool IsEmpty => _length == 0;

        /// <summary>
        /// As with List, a capacity below Length throws.
        /// </summary>
        public int Capacity
        {
            get => _items.Length;
            set
            {
                if (value < _length)
                    throw new ArgumentOutOfRangeException(nameof(value));
                if (value == _items.Length)
                    return;
                var newItems = new T[value];
                Array.Copy(_items, newItems, _length);
                _items = newItems;
            }
        }

        /// <summary>
        /// Checked against the buffer only, not against Length: an index past the live items reads
        /// the spare slots.
        /// </summary>
        public ref T this[int index] => ref _items[index];

        /// <summary>
        /// The live items are buffer[0..length); the buffer is shared, not copied.
        /// </summary>
        public T[] GetBufferUnsafe(out int length)
        {
            length = _length;
            return _items;
        }

        private void EnsureCapacity(int needed)
        {
            if (needed > _items.Length)
                Capacity = Math.Max(needed, Math.Max(4, _items.Length * 2));
        }

        public void Add(T item)
        {
            EnsureCapacity(_length + 1);
            _items[_length++] = item;
        }

        public void Add(T item, out int index)
        {
            index = _length;
            Add(item);
        }

        public void AddRange(T[] items)
        {
            EnsureCapacity(_length + items.Length);
            Array.Copy(items, 0, _items, _length, items.Length);
            _length += items.Length;
        }

        /// <summary>
        /// Appends the first count items.
        /// </summary>
        public void AddRange(T[] items, int count)
        {
            EnsureCapacity(_length + count);
            Array.Copy(items, 0, _items, _length, count);
            _length += count;
        }

        public void AddRange(List<T> items)
        {
            EnsureCapacity(_length + items.Count);
            items.CopyTo(_items, _length);
            _length += items.Count;
        }

        public void AddRange(BList<T> items)
        {
            EnsureCapacity(_length + items._length);
            Array.Copy(items._items, 0, _items, _length, items._length);
            _length += items._length;
        }

        /// <summary>
        /// Growing fills the new slots with default; shrinking clears the dropped ones so they hold
        /// no references.
        /// </summary>
        public void Resize(int length)
        {
            EnsureCapacity(length);
            if (length < _length)
                Array.Clear(_items, length, _length - length);
            _length = length;
        }

        public void Clear()
        {
            Array.Clear(_items, 0, _length);
            _length = 0;
        }

        public int IndexOf(T item)
        {
            return Array.IndexOf(_items, item, 0, _length);
        }

        public bool Contains(T item)
        {
            return IndexOf(item) != -1;
        }

        /// <summary>
        /// Moves the last item into the removed slot, so the order is not kept.
        /// </summary>
        public void RemoveAtSwapBack(int index)
        {
            var last = _length - 1;
            _items[index] = _items[last];
            _items[last] = default;
            _length = last;
        }

        /// <summary>
        /// Moves the later items down one slot, so the order is kept.
        /// </summary>
        public void RemoveAtShifting(int index)
        {
            var last = _length - 1;
            Array.Copy(_items, index + 1, _items, index, last - index);
            _items[last] = default;
            _length = last;
        }

        public int FindIndex(Predicate<T> match)
        {
            return Array.FindIndex(_items, 0, _length, match);
        }

        /// <summary>
        /// A read-only view of this list; it sees later changes to the list.
        /// </summary>
        public BList.ReadOnlyView<T> TakeReadonlyView()
        {
            return new BList.ReadOnlyView<T>(this);
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < _length; ++i)
                yield return _items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        int IReadOnlyCollection<T>.Count => _length;

        T IReadOnlyList<T>.this[int index] => _items[index];
    }

    public static class BList
    {
        public static void AddRange<T>(this BList<T> list, NativeArray<T> items) where T : struct
        {
            for (int i = 0; i < items.Length; ++i)
                list.Add(items[i]);
        }

        /// <summary>
        /// Reads a BList without letting the holder change it.
        /// </summary>
        public readonly struct ReadOnlyView<T>
        {
            private readonly BList<T> _list;

            public ReadOnlyView(BList<T> list)
            {
                _list = list;
            }

            public int Length => _list.Length;

            public T this[int index] => _list[index];
        }
    }
}
