using System.Collections.Generic;

namespace Bounce.ManagedCollections
{
    /// <summary>
    /// A list that holds each item at most once: the list keeps the order items were added in, and a
    /// set beside it answers Contains without a scan. Both always hold the same items.
    /// </summary>
    public class HashList<T>
    {
        private readonly List<T> _list = new List<T>();
        private readonly HashSet<T> _set = new HashSet<T>();

        public int Count => _list.Count;

        public IReadOnlyList<T> List => _list;

        public T this[int index] => _list[index];

        /// <summary>
        /// An item already held is not added a second time; the result tells whether it was added.
        /// </summary>
        public bool Add(T item)
        {
            if (!_set.Add(item))
            {
                return false;
            }
            _list.Add(item);
            return true;
        }

        public bool Contains(T item) => _set.Contains(item);

        public bool Remove(T item)
        {
            if (!_set.Remove(item))
            {
                return false;
            }
            _list.Remove(item);
            return true;
        }

        /// <summary>
        /// Takes the most recently added item off the end.
        /// </summary>
        public T Pop()
        {
            int last = _list.Count - 1;
            T item = _list[last];
            _list.RemoveAt(last);
            _set.Remove(item);
            return item;
        }

        public void Clear()
        {
            _list.Clear();
            _set.Clear();
        }
    }
}
