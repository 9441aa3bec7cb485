/*
 * Stores items in fixed-size array buckets for bulk passes: Scan visits items until a callback
 * returns false, and the ScanRemove overloads drop items in place, bucket by bucket. _buckets
 * holds every bucket, in creation order. _bucketsWithFreeSlots holds those with room, where Add
 * and AddRange place items without searching. Count is kept by the outer methods from what the
 * buckets report. Most bulk operations end with one DoOneSortStep. No method checks for
 * duplicates, so equal items can be stored more than once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnorderedScanSet<T>
{
    /// <summary>
    /// Running total, adjusted by each adding or removing method and never recomputed from the
    /// buckets.
    /// </summary>
    public int Count { get; private set; }
    private readonly int                      _bucketSize;
    private readonly List<Bucket>             _buckets;
    /// <summary>
    /// Buckets with room for more items. Add fills the one at Peek and pops it once full. Remove
    /// and the ScanRemove overloads put a bucket back when a removal opens a slot in a full one.
    /// </summary>
    private readonly StackList<Bucket>        _bucketsWithFreeSlots;
    /// <summary>
    /// Chooses the direction of DoOneSortStep. When true, the emptier bucket of a compared pair
    /// moves to the lower index; when false, the fuller one does.
    /// </summary>
    private          bool                     _sortPreferringMultipleAdditions;
    /// <summary>
    /// Index in _bucketsWithFreeSlots of the first bucket in the pair DoOneSortStep compares; it
    /// resets to 0 when the pair would run past the end.
    /// </summary>
    private          int                      _sortIndex;

    /// <summary>
    /// Fixed-capacity array whose live items always occupy indices 0 to Count-1 with no gaps. Every
    /// removal path shifts later items down and writes default into the slots left behind, so the
    /// array keeps no references to removed items.
    /// </summary>
    private class Bucket
    {
        public int Count;
        private int _size;
        private T[] _data;

        /// <summary>
        /// Zero means full; the outer class uses that to decide when to pop a bucket from the free
        /// list or push it back.
        /// </summary>
        public int SlotsFree => _size - Count;

        public Bucket(int size)
        {
            _data = new T[size];
            _size = size;
        }

        /// <summary>
        /// There is no capacity check, so callers must only add when SlotsFree is above 0;
        /// otherwise the array index throws.
        /// </summary>
        public void Add(T item)
        {
            _data[Count] = item;
            Count++;
        }

        /// <summary>
        /// Returns the first match only, so Remove drops one occurrence of an item stored more than
        /// once.
        /// </summary>
        private int IndexOf(T item)
        {
            for (int i = 0; i < Count; i++)
            {
                if (EqualityComparer<T>.Default.Equals(item, _data[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Keeps the order of the remaining items. Example: with Count 4 and a match at index 1,
        /// indices 2 and 3 move to 1 and 2, index 3 is cleared and Count becomes 3.
        /// </summary>
        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index >= 0)
            {
                CompactFrom(index + 1, index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps the array and its capacity for reuse and clears only the used slots.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < Count; i++)
            {
                _data[i] = default;
            }
            Count = 0;
        }

        /// <summary>
        /// Appends items[start] to items[start+count-1] after the current items. The caller must
        /// ensure count is at most SlotsFree and the range lies inside items.
        /// </summary>
        public void UncheckedFill(int start, int count, IReadOnlyList<T> items)
        {
            for (int i = 0; i < count; i++)
            {
                _data[Count] = items[start + i];
                Count++;
            }
        }

        /// <summary>
        /// A false return tells the outer Scan to stop before the remaining buckets.
        /// </summary>
        public bool Scan(Func<T, bool> func)
        {
            for (int i = 0; i < Count; i++)
            {
                if (!func(_data[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Moves items at scanPos to Count-1 down so they start at head, clears the slots left
        /// behind and sets Count to the new end. Example: Count 5, scanPos 3 and head 1 move
        /// indices 3 and 4 to 1 and 2, clear 3 and 4, and leave Count 3. Equal positions mean
        /// nothing was dropped, so it returns at once.
        /// </summary>
        private void CompactFrom(int scanPos, int head)
        {
            if (scanPos == head)
            {
                return;
            }

            for (int i = scanPos; i < Count; i++)
            {
                _data[head] = _data[i];
                head++;
            }

            for (int i = head; i < Count; i++)
            {
                _data[i] = default;
            }

            Count = head;
        }

        /// <summary>
        /// Single pass with read index i and write index tail: kept items are copied down to tail,
        /// and removed ones are skipped and counted. Example: in [a,b,c,d], removing b and c leaves
        /// a at 0, copies d to 1, clears 2 and 3, and gives Count 2 and numberRemoved 2.
        /// </summary>
        public bool ScanRemove(Func<T, ShouldRemove> func, out int numberRemoved)
        {
            numberRemoved = 0;
            int numberRemovedThisTime = 0;
            int tail = 0;
            for (int i = 0; i < Count; i++)
            {
                ShouldRemove s;
                try
                {
                    s = func(_data[i]);
                }
                catch
                {
                    // If func throws, the current item and everything after it are kept, items
                    // already skipped stay dropped, and the exception is rethrown.
                    CompactFrom(i, tail);
                    throw;
                }

                switch (s)
                {
                    case ShouldRemove.Break:
                        // Break keeps the current item and all later ones, compacted down to tail.
                        // It returns false so the outer loop skips the remaining buckets.
                        CompactFrom(i, tail);
                        numberRemoved = numberRemovedThisTime;
                        return false;
                    case ShouldRemove.True:
                        numberRemovedThisTime++;
                        continue;
                    case ShouldRemove.False:
                        // the compacting happens after this
                        break;
                    default:
                        continue;
                }

                _data[tail] = _data[i];
                tail++;
            }

            for (int i = tail; i < Count; i++)
            {
                _data[i] = default;
            }

            Count = tail;
            numberRemoved = numberRemovedThisTime;
            return true;
        }

        /// <summary>
        /// Same compaction with a bool predicate; since there is no Break, it always scans the
        /// whole bucket and returns true.
        /// </summary>
        public bool ScanRemove(Func<T, bool> func, out int numberRemoved)
        {
            numberRemoved = 0;
            int numberRemovedThisTime = 0;
            int tail = 0;
            for (int i = 0; i < Count; i++)
            {
                bool shouldRemove;
                try
                {
                    shouldRemove = func(_data[i]);
                }
                catch
                {
                    CompactFrom(i, tail);
                    throw;
                }

                if (shouldRemove)
                {
                    numberRemovedThisTime++;
                }
                else
                {
                    _data[tail] = _data[i];
                    tail++;
                }
            }

            for (int i = tail; i < Count; i++)
            {
                _data[i] = default;
            }

            Count = tail;
            numberRemoved = numberRemovedThisTime;
            return true;
        }

        /// <summary>
        /// Same as the ShouldRemove overload, with arg0 passed to func for every item.
        /// </summary>
        public bool ScanRemove<X>(Func<T, X, ShouldRemove> func, X arg0, out int numberRemoved)
        {
            numberRemoved = 0;
            int numberRemovedThisTime = 0;
            int tail = 0;
            for (int i = 0; i < Count; i++)
            {
                ShouldRemove s;
                try
                {
                    s = func(_data[i], arg0);
                }
                catch
                {
                    CompactFrom(i, tail);
                    throw;
                }

                switch (s)
                {
                    case ShouldRemove.Break:
                        CompactFrom(i, tail);
                        numberRemoved = numberRemovedThisTime;
                        return false;
                    case ShouldRemove.True:
                        numberRemovedThisTime++;
                        continue;
                    case ShouldRemove.False:
                        // the compacting happens after this
                        break;
                    default:
                        continue;
                }

                _data[tail] = _data[i];
                tail++;
            }

            for (int i = tail; i < Count; i++)
            {
                _data[i] = default;
            }

            Count = tail;
            numberRemoved = numberRemovedThisTime;
            return true;
        }

        /// <summary>
        /// Bool-predicate pass with arg0 forwarded to func; it always scans the whole bucket.
        /// </summary>
        public bool ScanRemove<X>(Func<T, X, bool> func, X arg0, out int numberRemoved)
        {
            numberRemoved = 0;
            int numberRemovedThisTime = 0;
            int tail = 0;
            for (int i = 0; i < Count; i++)
            {
                bool shouldRemove;
                try
                {
                    shouldRemove = func(_data[i], arg0);
                }
                catch
                {
                    CompactFrom(i, tail);
                    throw;
                }

                if (shouldRemove)
                {
                    numberRemovedThisTime++;
                }
                else
                {
                    _data[tail] = _data[i];
                    tail++;
                }
            }

            for (int i = tail; i < Count; i++)
            {
                _data[i] = default;
            }

            Count = tail;
            numberRemoved = numberRemovedThisTime;
            return true;
        }

        /// <summary>
        /// ShouldRemove pass with both arg0 and arg1 forwarded to func, including the Break
        /// handling.
        /// </summary>
        public bool ScanRemove<X, Y>(Func<T, X, Y, ShouldRemove> func, X arg0, Y arg1, out int numberRemoved)
        {
            numberRemoved = 0;
            int numberRemovedThisTime = 0;
            int tail = 0;
            for (int i = 0; i < Count; i++)
            {
                ShouldRemove s;
                try
                {
                    s = func(_data[i], arg0, arg1);
                }
                catch
                {
                    CompactFrom(i, tail);
                    throw;
                }

                switch (s)
                {
                    case ShouldRemove.Break:
                        CompactFrom(i, tail);
                        numberRemoved = numberRemovedThisTime;
                        return false;
                    case ShouldRemove.True:
                        numberRemovedThisTime++;
                        continue;
                    case ShouldRemove.False:
                        // the compacting happens after this
                        break;
                    default:
                        continue;
                }

                _data[tail] = _data[i];
                tail++;
            }

            for (int i = tail; i < Count; i++)
            {
                _data[i] = default;
            }

            Count = tail;
            numberRemoved = numberRemovedThisTime;
            return true;
        }

        /// <summary>
        /// Bool-predicate pass with arg0 and arg1 forwarded; it never stops early.
        /// </summary>
        public bool ScanRemove<X, Y>(Func<T, X, Y, bool> func, X arg0, Y arg1, out int numberRemoved)
        {
            numberRemoved = 0;
            int numberRemovedThisTime = 0;
            int tail = 0;
            for (int i = 0; i < Count; i++)
            {
                bool shouldRemove;
                try
                {
                    shouldRemove = func(_data[i], arg0, arg1);
                }
                catch
                {
                    CompactFrom(i, tail);
                    throw;
                }

                if (shouldRemove)
                {
                    numberRemovedThisTime++;
                }
                else
                {
                    _data[tail] = _data[i];
                    tail++;
                }
            }

            for (int i = tail; i < Count; i++)
            {
                _data[i] = default;
            }

            Count = tail;
            numberRemoved = numberRemovedThisTime;
            return true;
        }
    }

    public UnorderedScanSet(int initialSize, int bucketSize = 64, bool preferMultipleAdditions = false)
    {
        _sortPreferringMultipleAdditions = preferMultipleAdditions;
        _bucketSize = bucketSize;
        // Creates ceil(initialSize / bucketSize) buckets. Example: 100 and 64 give ceil(1.5625) =
        // 2, room for 128 items before a new bucket is allocated.
        int numberOfBuckets = (int)Mathf.Ceil((float)initialSize / bucketSize);

        _buckets              = new List<Bucket>(numberOfBuckets);
        _bucketsWithFreeSlots = new StackList<Bucket>(numberOfBuckets);

        for (int i = 0; i < numberOfBuckets; i++)
        {
            Bucket bucket = new Bucket(bucketSize);
            _buckets.Add(bucket);
            _bucketsWithFreeSlots.Push(bucket);
        }
    }

    /// <summary>
    /// Starts with two buckets, e.g. bucketSize 64 gives initialSize 128.
    /// </summary>
    public UnorderedScanSet(int bucketSize = 64) : this(2 * bucketSize, bucketSize, false) { }

    /// <summary>
    /// Two buckets of 64 items, with the chosen sort direction.
    /// </summary>
    public UnorderedScanSet(bool preferMultipleAdditions) : this(128, 64, preferMultipleAdditions) { }

    /// <summary>
    /// Does at most one compare-and-swap, on the free-list pair at _sortIndex and _sortIndex + 1.
    /// With fewer than two free buckets it only resets _sortIndex. Example: with
    /// preferMultipleAdditions false and counts 10 and 40, the 40-item bucket moves to the lower
    /// index.
    /// </summary>
    private void DoOneSortStep()
    {
        if (_sortIndex + 1 >= _bucketsWithFreeSlots.Count)
        {
            _sortIndex = 0;
            return;
        }

        var a = _bucketsWithFreeSlots[_sortIndex];
        var b = _bucketsWithFreeSlots[_sortIndex + 1];
        if (_sortPreferringMultipleAdditions)
        {
            if (a.Count > b.Count)
            {
                _bucketsWithFreeSlots[_sortIndex]     = b;
                _bucketsWithFreeSlots[_sortIndex + 1] = a;
            }
        }
        else
        {
            if (a.Count < b.Count)
            {
                _bucketsWithFreeSlots[_sortIndex]     = b;
                _bucketsWithFreeSlots[_sortIndex + 1] = a;
            }
        }
    }

    /// <summary>
    /// Visits buckets in _buckets order. If func returns false, the pass stops there and the sort
    /// step is skipped.
    /// </summary>
    public void Scan(Func<T, bool> func)
    {
        for (int i = 0; i < _buckets.Count; i++)
        {
            if (!_buckets[i].Scan(func))
            {
                return;
            }
        }

        DoOneSortStep();
    }

    /// <summary>
    /// Linear search across all buckets that removes only the first equal item found.
    /// </summary>
    public bool Remove(T item)
    {
        for (int i = 0; i < _buckets.Count; i++)
        {
            var b = _buckets[i];
            // Recorded before removing, because a bucket that was full is not on the free list and
            // must be put back once it has room.
            bool wasFull = b.SlotsFree == 0;
            if (b.Remove(item))
            {
                if (wasFull)
                {
                    _bucketsWithFreeSlots.Add(b);
                }

                Count--;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Empties every bucket but keeps them allocated, then rebuilds the free list so it holds all
    /// of them.
    /// </summary>
    public void Clear()
    {
        _bucketsWithFreeSlots.Clear();
        for (int i = _buckets.Count - 1; i >= 0; i--)
        {
            var b = _buckets[i];
            b.Clear();
            _bucketsWithFreeSlots.Push(b);
        }

        Count = 0;
    }

    /// <summary>
    /// Drops the buckets instead of emptying them, so the next Add or AddRange allocates fresh
    /// buckets of _bucketSize.
    /// </summary>
    public void ClearCompacting()
    {
        _bucketsWithFreeSlots.Clear();
        _buckets.Clear();
        Count = 0;
    }

    /// <summary>
    /// Fills the bucket at Peek and pops it when it becomes full. With no free bucket, it creates
    /// one, adds it to _buckets and pushes it. No sort step runs here.
    /// </summary>
    public void Add(T item)
    {
        if (_bucketsWithFreeSlots.Count > 0)
        {
            var bucket = _bucketsWithFreeSlots.Peek();
            bucket.Add(item);
            if (bucket.SlotsFree == 0)
            {
                _bucketsWithFreeSlots.Pop();
            }
        }
        else
        {
            var newBucket = new Bucket(_bucketSize);
            newBucket.Add(item);
            _buckets.Add(newBucket);
            _bucketsWithFreeSlots.Push(newBucket);
        }

        Count++;
    }

    /// <summary>
    /// Fills in chunks rather than one item at a time. Example: with bucketSize 64, an empty free
    /// list and 150 items, two new buckets of 64 are filled and not pushed, then one of 22 is
    /// filled and pushed.
    /// </summary>
    public void AddRange(IReadOnlyList<T> items)
    {
        int i = items.Count;
        int head = 0;
        while (head < i)
        {
            if (_bucketsWithFreeSlots.Count == 0)
            {
                var newBucket = new Bucket(_bucketSize);
                _buckets.Add(newBucket);

                int numberToAdd = i - head;
                if (numberToAdd < _bucketSize)
                {
                    newBucket.UncheckedFill(head, numberToAdd, items);
                    // Only a partly filled new bucket goes on the free list; a bucket filled to
                    // _bucketSize has no room.
                    _bucketsWithFreeSlots.Push(newBucket);
                    head += numberToAdd;
                }
                else
                {
                    newBucket.UncheckedFill(head, _bucketSize, items);
                    head += _bucketSize;
                }
            }
            else
            {
                var bucket = _bucketsWithFreeSlots.Pop();
                // Takes as many items as fit. Example: 10 free slots and 30 remaining items copy
                // 10, leaving the bucket full and off the list; the other 20 go to a new bucket.
                int numberToAdd = Mathf.Min(i - head, bucket.SlotsFree);
                bucket.UncheckedFill(head, numberToAdd, items);
                head += numberToAdd;
                if (bucket.SlotsFree > 0)
                {
                    _bucketsWithFreeSlots.Push(bucket);
                }
            }
        }

        // Added once after the loop, since every item in the list has been placed.
        Count += items.Count;
        DoOneSortStep();
    }

    /// <summary>
    /// Arguments that implement IReadOnlyList&lt;T&gt;, such as arrays or List&lt;T&gt;, bind to
    /// the chunked overload, because that parameter type is more specific.
    /// </summary>
    public void AddRange(IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            Add(item);
        }

        DoOneSortStep();
    }

    /// <summary>
    /// Runs the bucket-level pass on each bucket in order and sums the removals. A bucket is pushed
    /// only when it goes from full to having room, since a bucket with room was already on the free
    /// list. A false result (Break) ends the pass early, but the sort step still runs.
    /// </summary>
    public void ScanRemove(Func<T, ShouldRemove> func)
    {
        int removed = 0;
        try
        {
            for (int i = 0; i < _buckets.Count; i++)
            {
                var bucket = _buckets[i];
                int freeSlots = bucket.SlotsFree;
                bool result = bucket.ScanRemove(func, out int numberRemoved);
                removed += numberRemoved;
                if (freeSlots == 0 && bucket.SlotsFree > 0)
                {
                    _bucketsWithFreeSlots.Push(bucket);
                }

                if (!result)
                {
                    break;
                }
            }

            Count -= removed;
        }
        catch
        {
            // After a throw, the free list is rebuilt by checking SlotsFree on every bucket,
            // because a partly compacted bucket's new state was never recorded by the loop. The
            // exception is then rethrown and no sort step runs.
            Count -= removed;
            _bucketsWithFreeSlots.Clear();
            foreach (var bucket in _buckets)
            {
                if (bucket.SlotsFree > 0)
                {
                    _bucketsWithFreeSlots.Push(bucket);
                }
            }

            throw;
        }

        DoOneSortStep();
    }

    /// <summary>
    /// Same flow with a bool predicate, which never reports Break, so every bucket is visited
    /// unless func throws.
    /// </summary>
    public void ScanRemove(Func<T, bool> func)
    {
        int removed = 0;
        try
        {
            for (int i = 0; i < _buckets.Count; i++)
            {
                var bucket = _buckets[i];
                int freeSlots = bucket.SlotsFree;
                bool result = bucket.ScanRemove(func, out int numberRemoved);
                removed += numberRemoved;
                if (freeSlots == 0 && bucket.SlotsFree > 0)
                {
                    _bucketsWithFreeSlots.Push(bucket);
                }

                if (!result)
                {
                    break;
                }
            }

            Count -= removed;
        }
        catch
        {
            Count -= removed;
            _bucketsWithFreeSlots.Clear();
            foreach (var bucket in _buckets)
            {
                if (bucket.SlotsFree > 0)
                {
                    _bucketsWithFreeSlots.Push(bucket);
                }
            }

            throw;
        }

        DoOneSortStep();
    }

    /// <summary>
    /// Same flow as the ShouldRemove overload, with arg0 forwarded to each bucket.
    /// </summary>
    public void ScanRemove<X>(Func<T, X, ShouldRemove> func, X arg0)
    {
        int removed = 0;
        try
        {
            for (int i = 0; i < _buckets.Count; i++)
            {
                var bucket = _buckets[i];
                int freeSlots = bucket.SlotsFree;
                bool result = bucket.ScanRemove(func, arg0, out int numberRemoved);
                removed += numberRemoved;
                if (freeSlots == 0 && bucket.SlotsFree > 0)
                {
                    _bucketsWithFreeSlots.Push(bucket);
                }

                if (!result)
                {
                    break;
                }
            }

            Count -= removed;
        }
        catch
        {
            Count -= removed;
            _bucketsWithFreeSlots.Clear();
            foreach (var bucket in _buckets)
            {
                if (bucket.SlotsFree > 0)
                {
                    _bucketsWithFreeSlots.Push(bucket);
                }
            }

            throw;
        }

        DoOneSortStep();
    }

    /// <summary>
    /// Bool-predicate flow with arg0 forwarded; every bucket is visited unless func throws.
    /// </summary>
    public void ScanRemove<X>(Func<T, X, bool> func, X arg0)
    {
        int removed = 0;
        try
        {
            for (int i = 0; i < _buckets.Count; i++)
            {
                var bucket = _buckets[i];
                int freeSlots = bucket.SlotsFree;
                bool result = bucket.ScanRemove(func, arg0, out int numberRemoved);
                removed += numberRemoved;
                if (freeSlots == 0 && bucket.SlotsFree > 0)
                {
                    _bucketsWithFreeSlots.Push(bucket);
                }

                if (!result)
                {
                    break;
                }
            }

            Count -= removed;
        }
        catch
        {
            Count -= removed;
            _bucketsWithFreeSlots.Clear();
            foreach (var bucket in _buckets)
            {
                if (bucket.SlotsFree > 0)
                {
                    _bucketsWithFreeSlots.Push(bucket);
                }
            }

            throw;
        }

        DoOneSortStep();
    }

    /// <summary>
    /// ShouldRemove flow with arg0 and arg1 forwarded, including early exit on Break and the same
    /// recovery after a throw.
    /// </summary>
    public void ScanRemove<X, Y>(Func<T, X, Y, ShouldRemove> func, X arg0, Y arg1)
    {
        int removed = 0;
        try
        {
            for (int i = 0; i < _buckets.Count; i++)
            {
                var bucket = _buckets[i];
                int freeSlots = bucket.SlotsFree;
                bool result = bucket.ScanRemove(func, arg0, arg1, out int numberRemoved);
                removed += numberRemoved;
                if (freeSlots == 0 && bucket.SlotsFree > 0)
                {
                    _bucketsWithFreeSlots.Push(bucket);
                }

                if (!result)
                {
                    break;
                }
            }

            Count -= removed;
        }
        catch
        {
            Count -= removed;
            _bucketsWithFreeSlots.Clear();
            foreach (var bucket in _buckets)
            {
                if (bucket.SlotsFree > 0)
                {
                    _bucketsWithFreeSlots.Push(bucket);
                }
            }

            throw;
        }

        DoOneSortStep();
    }

    /// <summary>
    /// Bool-predicate flow with arg0 and arg1 forwarded; every bucket is visited unless func
    /// throws.
    /// </summary>
    public void ScanRemove<X, Y>(Func<T, X, Y, bool> func, X arg0, Y arg1)
    {
        int removed = 0;
        try
        {
            for (int i = 0; i < _buckets.Count; i++)
            {
                var bucket = _buckets[i];
                int freeSlots = bucket.SlotsFree;
                bool result = bucket.ScanRemove(func, arg0, arg1, out int numberRemoved);
                removed += numberRemoved;
                if (freeSlots == 0 && bucket.SlotsFree > 0)
                {
                    _bucketsWithFreeSlots.Push(bucket);
                }

                if (!result)
                {
                    break;
                }
            }

            Count -= removed;
        }
        catch
        {
            Count -= removed;
            _bucketsWithFreeSlots.Clear();
            foreach (var bucket in _buckets)
            {
                if (bucket.SlotsFree > 0)
                {
                    _bucketsWithFreeSlots.Push(bucket);
                }
            }

            throw;
        }

        DoOneSortStep();
    }
}
