/*
 * Extends List<T> with stack operations on its end, so the top is the last element, and indexing
 * and enumeration run from bottom to top.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

[DebuggerTypeProxy(typeof(StackList<>.StackListView))]
[DebuggerDisplay("Count = {Count}")]
public class StackList<T> :List<T>
{
    public StackList() { }
    public StackList(int capacity):base(capacity){ }
    public StackList(T[] data) : base(data) { }
    public void Push(T item)
    {
        Add(item);
    }
    /// <summary>
    /// Throws ArgumentOutOfRangeException on an empty stack; TryPeek and TryPop are the checked
    /// forms.
    /// </summary>
    public T Peek()
    {
        return this[Count-1];
    }
    public bool TryPeek(out T elem)
    {
        if (Count > 0)
        {
            elem = this[Count - 1];
            return true;
        }
        elem = default;
        return false;
    }

    public bool TryPop(out T elem)
    {
        if (Count > 0)
        {
            elem = Pop();
            return true;
        }
        elem = default;
        return false;
    }

    /// <summary>
    /// Removing from the end of a List costs no shifting of elements.
    /// </summary>
    public T Pop()
    {
        var rtn = this[Count - 1];
        RemoveAt(Count-1);
        return rtn;
    }
    
    /// <summary>
    /// Removes the top n items: with Count 5, DropN(2) removes indices 3 and 4. An n of 0 removes
    /// nothing, and an n larger than Count throws.
    /// </summary>
    public void DropN(int n)
    {
        RemoveRange(Count - n, n);
    }
    
    internal class StackListView
    {
        private StackList<T> _list;

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public T[] Items
        {
            // Builds a fresh array copy on every read.
            get
            {
                var items = new T[_list.Count];
                _list.CopyTo(items, 0);

                return items;
            }
        }

        public StackListView(StackList<T> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            _list = list;
        }
    }
}
