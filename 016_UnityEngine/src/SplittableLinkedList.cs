/*
 * A doubly linked list whose nodes store an index relative to a list-wide offset, so NodeIndex and
 * Count are O(1) and a tail can move to a new list without renumbering. The position of a node is
 * its stored index plus _indexOffset. AddLast stores the previous last's index plus one, while
 * AddFirst stores the previous first's index minus one and raises the offset. SplitFrom and
 * SplitAfter hand a tail to a new list whose offset re-bases its head to 0. PopFrom copies a tail
 * into an array and unlinks it, and ToArray, Map and FindNode walk Next links from First.
 */
using System.Collections;
using System.Collections.Generic;
using Bounce;

[System.Diagnostics.DebuggerDisplay("Count = {Count}")]
[System.Diagnostics.DebuggerTypeProxy(typeof(SplittableLinkedList<>.SplittableLinkedListDebugView))]
public class SplittableLinkedList<T> : IEnumerable<T>
{
    /// <summary>
    /// A struct, so foreach directly on the list type is not how it is reached; GetEnumerator
    /// returns it as an interface.
    /// </summary>
    public struct SllEnumerator : IEnumerator<T>
    {
        private Node _currentNode;
        private bool _started;
        private  SplittableLinkedList<T> _list;

        public SllEnumerator(SplittableLinkedList<T> list)
        {
            _list = list;
            _currentNode = list.First;
            _started = false;
        }

        public bool MoveNext()
        {
            // The first MoveNext rereads First rather than using the value captured by the
            // constructor, so Reset and a fresh start see the same head.
            if (_started)
                _currentNode = _currentNode.Next;
            else
            {
                _currentNode = _list.First;
                _started = true;
            }

            return _currentNode != null;
        }

        public void Reset()
        {
            _currentNode = _list.First;
            _started = false;
        }

        public T Current => _currentNode.Value;

        object IEnumerator.Current => Current;

        public void Dispose()
        {
            _list = null;
            _currentNode = null;
        }

    }

    /// <summary>
    /// Added to a node's stored index to give its position; RemoveFirst lowers it so the new head
    /// reads 0.
    /// </summary>
    private int _indexOffset = 0;
    private sealed class SplittableLinkedListDebugView
    {
        private SplittableLinkedList<T> _list;

        public SplittableLinkedListDebugView(SplittableLinkedList<T> list)
        {
            _list = list;
        }
        public T[] Items => _list.ToArray();
    }
    public class Node
    {
        public Node Previous;
        public Node Next;
        /// <summary>
        /// May be negative once AddFirst has run; only meaningful together with the owning list's
        /// offset.
        /// </summary>
        internal readonly int _offsetIndex;
        public T Value;
        internal Node(int index, T value, Node previous, Node next)
        {
            _offsetIndex = index;
            Value = value;
            Previous = previous;
            Next = next;
        }

        /// <summary>
        /// Starts at Previous, so this node itself is not tested, and returns null when no match is
        /// found. Calls Equals on each stored value, so a null value on the way throws.
        /// </summary>
        public Node ScanBackwardsForNodeContaining(T val)
        {
            var listRtn = Previous;
            while (listRtn != null)
            {
                if (listRtn.Value.Equals(val))
                    break;
                listRtn = listRtn.Previous;
            }

            return listRtn;
        }
    }
    public Node First { get; private set; }
    public Node Last { get; private set; }

    public int Count
    {
        get
        {
            if (Last == null) return 0;
            // After AddLast a, b, c and AddFirst z, the stored indices are -1..2 and the offset is
            // 1, so Last is at 2 + 1 and Count is 4.
            return NodeIndex(Last) + 1;
        }
    }

    public SplittableLinkedList()
    {

    }

    public void Clear()
    {
        First = null;
        Last = null;
        _indexOffset = 0;
    }

    public Node AddLast(T value)
    {
        var l = Last;
        if (l == null)
        {
            // The list is empty here, so the offset left over from earlier removals is discarded.
            _indexOffset = 0;
            Last = new Node(0, value, Last, null);
        }
        else
        {
            var newIndex = l._offsetIndex + 1;
            Last = new Node(newIndex, value, Last, null);
            l.Next = Last;
        }

        if (First == null)
        {
            First = Last;
        }

        return Last;
    }

    /// <summary>
    /// Requires a non-empty list; the offset is unchanged because the positions of earlier nodes
    /// stay the same.
    /// </summary>
    public T RemoveLast()
    {
        var toRemove = Last;
        var newLast = toRemove.Previous;
        if (newLast != null)
        {
            newLast.Next = null;        
        }

        Last = newLast;
        
        if (toRemove == First)
        {
            First = Last;
        }
            
        return toRemove.Value;
    }

    /// <summary>
    /// The offset rises for each node added in front of existing ones, so a list started by
    /// AddFirst has offset 0 with a node stored at 0.
    /// </summary>
    public Node AddFirst(T value)
    {
        var f = First;
        if (f == null)
        {
            _indexOffset = 0;
            First = new Node(0, value, null, First);
        }
        else
        {
            _indexOffset++;
            var newIndex = f._offsetIndex - 1;
            First = new Node(newIndex, value, null, First);
            f.Previous = First;
        }

        if (Last == null)
        {
            Last = First;
        }
        return First;
    }
    /// <summary>
    /// Requires a non-empty list.
    /// </summary>
    public T RemoveFirst()
    {
        var toRemove = First;
        var newFirst = toRemove.Next;
        if (newFirst != null)
        {
            newFirst.Previous = null;        
        }

        First = newFirst;
        // For a, b, c stored 0..2 with offset 0, removing a gives offset -1, so b at stored 1
        // reads as position 0.
        _indexOffset--;

        if (toRemove == Last)
        {
            Last = First;
        }
            
        return toRemove.Value;
    }

    public int NodeIndex(Node node)
    {
        return node._offsetIndex + _indexOffset;
    }

    /// <summary>
    /// For a node that is not last, splits off everything after it via SplitFrom.
    /// </summary>
    public SplittableLinkedList<T> SplitAfter(Node node)
    {
        if(node == null)
        {
            throw new System.Exception($"Invalid to split list on null");
        }
        if(node.Next == null)
        {
            //splitting on last element - 'clear' out this list
            var rtn = new SplittableLinkedList<T>
            {
                First = First, 
                Last = Last, 
                _indexOffset = _indexOffset
            };

            First = null;
            Last = null;
            _indexOffset = 0;
            return rtn;
        }

        return SplitFrom(node.Next);
    }

    private bool ContainsNode(Node node)
    {
        for (Node pos = First; pos != null; pos = pos.Next)
        {
            if (node == pos)
                return true;
        }

        return false;
    }
    
    /// <summary>
    /// The node is taken to be in this list. For a, b, c, d stored 0..3, SplitFrom(c) yields a list
    /// with offset -2, so c is 0 and d is 1, each with Count 2. This list keeps a and b.
    /// </summary>
    public SplittableLinkedList<T> SplitFrom(Node node)
    {
        if (node == null)
        {
            throw new System.Exception($"Invalid to split list on null");
        }
        
        var rtn = new SplittableLinkedList<T>
        {
            First = node, 
            Last = Last, 
            _indexOffset = 0 - node._offsetIndex
        };

        // When the split starts at the head, this list ends up empty; its offset is reset by the
        // next AddLast or AddFirst.
        if(First == node)
        {
            First = null;
            Last = null;
        }
        else
        {
            Last = node.Previous;
            Last.Next = null;
        }

        if (rtn.First != null)
        {
            // Cuts the back link so the new list's head has no Previous into this list.
            rtn.First.Previous = null;
        }
        return rtn;
    }

    /// <summary>
    /// Copies node through the end, then drops them by moving Last back and unlinking them from
    /// the new Last.
    /// </summary>
    public T[] PopFrom(Node node)
    {
        // With positions 0..3 and a node at position 1, the array holds 4 - 1 = 3 values.
        var startCount = Count - NodeIndex(node);

        var rtn = new T[startCount];
        var nodePos = node;
        var iPos = 0;
        while (nodePos != null)
        {
            rtn[iPos] = nodePos.Value;
            nodePos = nodePos.Next;
            iPos++;
        }
        // The walk count matches only if the node belongs to this list.
        BDebug.AssertHard(iPos == startCount);
        
        if (node == First)
            First = node.Previous;
        Last = node.Previous;
        if (Last != null)
            Last.Next = null;

        return rtn;
    }

    public Node FindNode(System.Func<T, bool> test)
    {
        var posNode = First;
        while (posNode != null)
        {
            if (test(posNode.Value))
                return posNode;
            posNode = posNode.Next;
        }

        return null;
    }

    /// <summary>
    /// Returns default when nothing matches, which cannot be told apart from a stored default
    /// value.
    /// </summary>
    public T Find(System.Func<T, bool> test)
    {
        var posNode = First;
        while (posNode != null)
        {
            if (test(posNode.Value))
                return posNode.Value;
            posNode = posNode.Next;
        }

        return default;
    }
    
    public V[] Map<V>(System.Func<T, V> func)
    {
        var rtn = new V[Count];
        MapInto(func, rtn);
        return rtn;
    }
    
    /// <summary>
    /// res needs room for startIndex plus Count entries, or the write past its end throws.
    /// </summary>
    public void MapInto<V>(System.Func<T, V> func, V[] res, int startIndex = 0)
    {
        var resIndex = startIndex;
        var posNode = First;
        while (posNode != null)
        {
            res[resIndex] = func(posNode.Value);
            posNode = posNode.Next;
            resIndex += 1;
        }
    }

    // this blows alloc - dont use IENumerable version in performance critical areas
    public IEnumerator<T> GetEnumerator()
    {
        return new SllEnumerator(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return new SllEnumerator(this);
    }

    public T[] ToArray()
    {
        var rtn = new T[Count];
        var pos = First;
        var p = 0;
        while (pos != null)
        {
            rtn[p] = pos.Value;
            pos = pos.Next;
            p++;
        }

        // Extra nodes would already have thrown on the array write; this catches a walk that ends
        // early.
        if (p < Count)
        {
            throw new System.Exception("Number of elements didnt match Count");
        }
        return rtn;
    }
}
