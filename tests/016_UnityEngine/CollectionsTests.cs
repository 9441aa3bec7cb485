/*
 * Exercises four collection types through their public members: a dictionary that keeps keys and
 * values in parallel insertion-ordered lists, a list-backed stack, a doubly linked list that can
 * be cut in two, and a set whose scan order is not fixed. Each fact builds its own instance, so no
 * collection state is shared between facts. The shared xUnit collection only keeps these facts
 * from running in parallel with the other Unity tests. The expected arrays encode the order each
 * type keeps, such as insertion order for keys and bottom-to-top order when a stack is enumerated.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests016
{
    [Collection("016_UnityEngine")]
    public class DictionaryListTests
    {
        [Fact]
        public void KeepsInsertionOrderAndLooksUpByKey()
        {
            var d = new DictionaryList<string, int>();
            d.Add("b", 2);
            d.Add("a", 1);
            d.Add("c", 3);

            // Keys and Values follow insertion order, not key order: "b" was added before "a", so
            // it comes first.
            Assert.Equal(new[] { "b", "a", "c" }, d.Keys);
            Assert.Equal(new[] { 2, 1, 3 }, d.Values);
            Assert.Equal(1, d["a"]);
            Assert.True(d.TryGetValue("c", out int c));
            Assert.Equal(3, c);
            Assert.Equal(3, d.Count);
        }

        [Fact]
        public void IndexerReplacesInPlaceAndAppendsNewKeys()
        {
            var d = new DictionaryList<string, int>();
            d.Add("x", 1);
            d.Add("y", 2);
            // Assigning an existing key keeps its slot, while assigning a new key appends it, so
            // "z" lands third.
            d["x"] = 10;
            d["z"] = 3;

            Assert.Equal(new[] { "x", "y", "z" }, d.Keys);
            // List holds the values in the same order as Keys, with 10 in the slot "x" already
            // had.
            Assert.Equal(new[] { 10, 2, 3 }, d.List);
            Assert.Equal(10, d["x"]);
        }

        [Fact]
        public void DuplicateAddIsIgnored()
        {
            var d = new DictionaryList<int, string>();
            d.Add(1, "one");
            // A second Add with an existing key leaves the first value in place instead of
            // replacing it or throwing.
            d.Add(1, "uno");

            Assert.Equal(1, d.Count);
            Assert.Equal("one", d[1]);
        }

        [Fact]
        public void RemoveByKeyAndByValueKeepsListsAligned()
        {
            var d = new DictionaryList<int, string>();
            d.Add(1, "one");
            d.Add(2, "two");
            d.Add(3, "three");

            // The first and last calls pass keys, and the last key is absent so nothing happens;
            // the string argument in the middle call can only match a value, since keys are ints.
            d.Remove(2);
            d.Remove("three");
            d.Remove(42);

            // After both removals only key 1 and value "one" remain, at the same index in each
            // list.
            Assert.Equal(new[] { 1 }, d.Keys);
            Assert.Equal(new[] { "one" }, d.Values);
            Assert.False(d.ContainsKey(2));
            Assert.False(d.ContainsKey(3));
        }

        [Fact]
        public void ClearEmptiesBothListsAndLookup()
        {
            var d = new DictionaryList<int, int>();
            d.Add(1, 1);
            d.Add(2, 2);
            d.Clear();

            Assert.Equal(0, d.Count);
            Assert.False(d.ContainsKey(1));
            // Enumerating the cleared dictionary must yield nothing, not just report a zero Count.
            Assert.Empty(d);
        }
    }

    [Collection("016_UnityEngine")]
    public class StackListTests
    {
        [Fact]
        public void PushPopPeekWorkLastInFirstOut()
        {
            var s = new StackList<int>();
            s.Push(1);
            s.Push(2);
            s.Push(3);

            // Peek reads the top without removing it, so the following Pop returns the same 3.
            Assert.Equal(3, s.Peek());
            Assert.Equal(3, s.Pop());
            Assert.Equal(2, s.Pop());
            // Only the 1 pushed first is left.
            Assert.Single(s);
        }

        [Fact]
        public void TryPopAndTryPeekReportEmpty()
        {
            var s = new StackList<string>();
            // On an empty stack both Try methods return false instead of throwing.
            Assert.False(s.TryPeek(out _));
            Assert.False(s.TryPop(out _));

            s.Push("a");
            Assert.True(s.TryPeek(out var top));
            Assert.Equal("a", top);
            Assert.True(s.TryPop(out var popped));
            Assert.Equal("a", popped);
            Assert.Empty(s);
        }

        [Fact]
        public void DropNRemovesTheTopItems()
        {
            // The constructor takes the sequence bottom first, so 5 ends up on top.
            var s = new StackList<int>(new[] { 1, 2, 3, 4, 5 });
            // Dropping 2 removes 5 and 4, and enumeration then lists the rest bottom first as 1,
            // 2, 3.
            s.DropN(2);
            Assert.Equal(new[] { 1, 2, 3 }, s);
            s.DropN(0);
            Assert.Equal(3, s.Count);
            // Asking to drop 4 items when only 3 remain must raise an argument exception.
            Assert.ThrowsAny<System.ArgumentException>(() => s.DropN(4));
        }
    }

    [Collection("016_UnityEngine")]
    public class SplittableLinkedListTests
    {
        /// <summary>
        /// Appends each item in turn, so list order matches argument order.
        /// </summary>
        private static SplittableLinkedList<int> Make(params int[] items)
        {
            var l = new SplittableLinkedList<int>();
            foreach (var i in items)
                l.AddLast(i);
            return l;
        }

        [Fact]
        public void AddFirstAndAddLastKeepIndexes()
        {
            var l = Make(2, 3);
            // NodeIndex must report the node's current position: this node is index 0 when added
            // and becomes 1 once 0 is added ahead of it.
            var first = l.AddFirst(1);
            var zero = l.AddFirst(0);

            Assert.Equal(new[] { 0, 1, 2, 3 }, l.ToArray());
            Assert.Equal(4, l.Count);
            Assert.Equal(0, l.NodeIndex(zero));
            Assert.Equal(1, l.NodeIndex(first));
            // The tail node's index is Count minus one, here 3.
            Assert.Equal(3, l.NodeIndex(l.Last));
        }

        [Fact]
        public void RemoveFirstAndLastShrinkTheList()
        {
            var l = Make(1, 2, 3, 4);
            Assert.Equal(1, l.RemoveFirst());
            Assert.Equal(4, l.RemoveLast());

            Assert.Equal(new[] { 2, 3 }, l.ToArray());
            Assert.Equal(2, l.Count);
            // After RemoveFirst, the new head must report index 0 again.
            Assert.Equal(0, l.NodeIndex(l.First));
        }

        [Fact]
        public void SplitAfterMovesTheTailToANewList()
        {
            var l = Make(1, 2, 3, 4, 5);
            var node = l.FindNode(x => x == 2);
            // SplitAfter keeps the given node in this list and moves every node after it into the
            // returned list.
            var tail = l.SplitAfter(node);

            Assert.Equal(new[] { 1, 2 }, l.ToArray());
            Assert.Equal(new[] { 3, 4, 5 }, tail.ToArray());
            Assert.Equal(3, tail.Count);
            // The new list's head is index 0 and has no back link into the old list.
            Assert.Equal(0, tail.NodeIndex(tail.First));
            Assert.Null(tail.First.Previous);
        }

        [Fact]
        public void SplitOnNullThrows()
        {
            var l = Make(1);
            // Both split methods reject a null node by throwing; any exception type is accepted.
            Assert.ThrowsAny<System.Exception>(() => l.SplitAfter(null));
            Assert.ThrowsAny<System.Exception>(() => l.SplitFrom(null));
        }

        [Fact]
        public void PopFromReturnsNodeThroughEnd()
        {
            var l = Make(1, 2, 3, 4, 5);
            // PopFrom cuts off the given node and every node after it, and returns their values in
            // order.
            var popped = l.PopFrom(l.FindNode(x => x == 3));

            Assert.Equal(new[] { 3, 4, 5 }, popped);
            Assert.Equal(2, l.Count);
            Assert.Equal(2, l.Last.Value);
        }

        [Fact]
        public void PopFromLeavesOnlyTheNodesBeforeIt()
        {
            var l = Make(1, 2, 3, 4, 5);
            l.PopFrom(l.FindNode(x => x == 3));
            Assert.Equal(new[] { 1, 2 }, l.ToArray());

            // Popping from the head takes every remaining value and leaves the list empty.
            Assert.Equal(new[] { 1, 2 }, l.PopFrom(l.First));
            Assert.Equal(0, l.Count);
            Assert.Empty(l);
        }

        [Fact]
        public void AnEmptiedListCountsFromZeroAgain()
        {
            var l = new SplittableLinkedList<int>();
            // AddFirst on an empty list must set up both ends, so the list reads back as a single
            // item.
            l.AddFirst(1);
            Assert.Equal(new[] { 1 }, l.ToArray());

            var m = Make(1, 2);
            m.RemoveFirst();
            m.RemoveFirst();
            // Once removals have emptied the list, a newly added node starts again at index 0.
            var node = m.AddLast(3);
            Assert.Equal(0, m.NodeIndex(node));
            Assert.Equal(new[] { 3 }, m.ToArray());
        }

        [Fact]
        public void FindMapAndEnumerate()
        {
            var l = Make(1, 2, 3);
            Assert.Equal(2, l.Find(x => x % 2 == 0));
            // Find with no match returns the default value, which is 0 for int.
            Assert.Equal(0, l.Find(x => x > 10));
            Assert.Equal(new[] { "1", "2", "3" }, l.Map(x => x.ToString()));
            Assert.Equal(new[] { 1, 2, 3 }, l.ToList());
            // Scanning backwards from the tail for the value 1 reaches the head node itself.
            Assert.Same(l.First, l.Last.ScanBackwardsForNodeContaining(1));
        }
    }

    [Collection("016_UnityEngine")]
    public class UnorderedScanSetTests
    {
        /// <summary>
        /// Scan visits items in no fixed order, so they are collected and sorted before comparison.
        /// </summary>
        private static List<int> Items(UnorderedScanSet<int> set)
        {
            var items = new List<int>();
            set.Scan(x => { items.Add(x); return true; });
            items.Sort();
            return items;
        }

        [Fact]
        public void AddAcrossBucketsAndScanVisitsAll()
        {
            // Ten items are more than the 4 passed in, so Add must keep working past that figure
            // and Scan must still reach every item.
            var set = new UnorderedScanSet<int>(4);
            for (int i = 0; i < 10; i++)
                set.Add(i);

            Assert.Equal(10, set.Count);
            Assert.Equal(Enumerable.Range(0, 10), Items(set));
        }

        [Fact]
        public void ScanStopsWhenFuncReturnsFalse()
        {
            var set = new UnorderedScanSet<int>(4);
            set.AddRange(Enumerable.Range(0, 10).ToList());
            int visited = 0;
            // The func returns true on the first two calls and false on the third, so Scan stops
            // after exactly 3 visits.
            set.Scan(x => { visited++; return visited < 3; });
            Assert.Equal(3, visited);
        }

        [Fact]
        public void RemoveTakesOneMatchFromAFullBucket()
        {
            var set = new UnorderedScanSet<int>(4, 4);
            set.AddRange(new List<int> { 1, 2, 3, 4 });
            // Remove returns true only while the item is present, so the second call finds 2
            // already gone.
            Assert.True(set.Remove(2));
            Assert.False(set.Remove(2));
            // Adding after a removal brings Count back to 4, with 5 included.
            set.Add(5);

            Assert.Equal(4, set.Count);
            Assert.Equal(new[] { 1, 3, 4, 5 }, Items(set));
        }

        [Fact]
        public void AddRangeFillsBlocksBeyondFreeBuckets()
        {
            var set = new UnorderedScanSet<int>(4, 4);
            // A single Add comes before AddRange adds nine more with both constructor arguments at
            // 4, so the range must be placed beyond what the first add used, and all ten must be
            // found.
            set.Add(100);
            set.AddRange(Enumerable.Range(0, 9).ToList());

            Assert.Equal(10, set.Count);
            Assert.Equal(Enumerable.Range(0, 9).Append(100), Items(set));
        }

        [Fact]
        public void ScanRemoveWithBoolRemovesMatches()
        {
            var set = new UnorderedScanSet<int>(4);
            set.AddRange(Enumerable.Range(0, 10).ToList());
            // With a bool predicate, every item it returns true for is removed, so the five even
            // numbers go.
            set.ScanRemove(x => x % 2 == 0);

            Assert.Equal(5, set.Count);
            Assert.Equal(new[] { 1, 3, 5, 7, 9 }, Items(set));
        }

        [Fact]
        public void ScanRemoveBreakKeepsTheRest()
        {
            var set = new UnorderedScanSet<int>(16);
            set.AddRange(new List<int> { 1, 2, 3, 4, 5 });
            // The expected 3, 4, 5 requires 1 and 2 to be visited and removed before 3. Its Break
            // then stops the scan and 3 is kept, while 4 and 5 return False either way.
            set.ScanRemove(x => x == 3 ? ShouldRemove.Break : x < 3 ? ShouldRemove.True : ShouldRemove.False);

            Assert.Equal(3, set.Count);
            Assert.Equal(new[] { 3, 4, 5 }, Items(set));
        }

        [Fact]
        public void ScanRemoveWithArgumentsAndClear()
        {
            var set = new UnorderedScanSet<int>(4);
            set.AddRange(Enumerable.Range(0, 10).ToList());
            // The extra arguments 2 and 8 reach the predicate as lo and hi, so 2 through 7 are
            // removed.
            set.ScanRemove((x, lo, hi) => x >= lo && x < hi, 2, 8);
            Assert.Equal(new[] { 0, 1, 8, 9 }, Items(set));

            // Clear must leave the set empty but still able to take new items.
            set.Clear();
            Assert.Equal(0, set.Count);
            Assert.Empty(Items(set));
            set.Add(7);
            Assert.Equal(new[] { 7 }, Items(set));
        }

        [Fact]
        public void ScanRemoveThatThrowsKeepsTheSetUsable()
        {
            var set = new UnorderedScanSet<int>(4, 4);
            set.AddRange(new List<int> { 1, 2, 3, 4 });
            // An exception thrown by the predicate while visiting 3 must come out of ScanRemove
            // unchanged.
            Assert.Throws<System.InvalidOperationException>(() =>
                set.ScanRemove(x => x == 3 ? throw new System.InvalidOperationException() : ShouldRemove.False));

            // Nothing was removed before the throw, and the set still accepts an Add afterwards.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Items(set));
            set.Add(5);
            Assert.Equal(5, set.Count);
        }
    }
}
