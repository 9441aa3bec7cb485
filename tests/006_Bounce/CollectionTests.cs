/*
 * Exercises the Bounce.Unmanaged extension helpers on Unity native containers, along with
 * SubkeyScanMap and SubkeyScanSet, against hand-worked expected contents.
 */
using Bounce.Unmanaged;
using Unity.Collections;
using Xunit;

namespace Tests.Bounce006
{
    public class CollectionTests
    {
        [Fact]
        public void NativeListStackHelpers()
        {
            using var list = new NativeList<int>(4, Allocator.Persistent);
            list.AddRange(new[] { 1, 2, 3, 4, 5 });
            Assert.Equal(5, list.Pop());
            using var dst = new NativeList<int>(4, Allocator.Persistent);
            // Elements move in pop order, so dst receives 4 then 3 and the list is left holding 1,
            // 2.
            list.PopNInto(2, dst);
            Assert.Equal(new[] { 4, 3 }, dst.AsArray().ToArray());
            Assert.True(list.TryPeek(out var top) && top == 2);
            // Dropping the last two empties the list; the Try calls then return false instead of
            // throwing.
            list.DropN(2);
            Assert.False(list.TryPop(out _));
            Assert.False(list.TryPeek(out _));
        }

        [Fact]
        public void NativeArrayFillInterleaveAndIndexOf()
        {
            using var arr = new NativeArray<int>(6, Allocator.Persistent);
            // The arguments are value, start and count, so indices 2 through 4 are filled.
            arr.Fill(7, 2, 3);
            Assert.Equal(new[] { 0, 0, 7, 7, 7, 0 }, arr.ToArray());
            Assert.Equal(2, arr.IndexOf(7));
            // Start 4 with count 3 would reach index 6 of a six-element array.
            Assert.Throws<System.IndexOutOfRangeException>(() => arr.Fill(1, 4, 3));
            using var src = new NativeArray<int>(new[] { 1, 2, 3, 4, 5, 6 }, Allocator.Persistent);
            // The expected result shows src read as two runs of three (1 2 3 and 4 5 6) written
            // alternately. Starting the source at 1 instead pushes the last read to index 6, past
            // the end.
            src.InterleavingCopy(arr, 0, 0, 3, 2);
            Assert.Equal(new[] { 1, 4, 2, 5, 3, 6 }, arr.ToArray());
            Assert.Throws<System.IndexOutOfRangeException>(() => src.InterleavingCopy(arr, 1, 0, 3, 2));
        }

        [Fact]
        public void BytesWrittenAndReadInPlace()
        {
            using var bytes = new NativeList<byte>(4, Allocator.Persistent);
            bytes.AddAsBytes(0x01020304);
            bytes.AddAsBytes((short)5);
            // Overwrites at byte offset 4, replacing the short 5 with 9 without growing the list,
            // so the length stays 4 + 2 = 6.
            bytes.WriteAsBytes((short)9, 4);
            Assert.Equal(0x01020304, bytes.ReadFromBytes<int>(0));
            Assert.Equal(9, bytes.ReadFromBytes<short>(4));
            Assert.Equal(6, bytes.Length);
        }

        [Fact]
        public void SubkeyScanMapTellsKeysWithSameLowBytesApart()
        {
            var map = new SubkeyScanMap<long, string>(3);
            // All three keys share the low value 5 and differ only from bit 40 up, so lookups must
            // compare the whole key.
            long a = 5, b = (1L << 40) | 5, c = (2L << 40) | 5;
            map.Add(a, "a");
            Assert.Equal(SubkeyScanMap<long, string>.TryAddResult.Success, map.TryAdd(b, "b"));
            // A duplicate TryAdd keeps the first value, as the next line checks.
            Assert.Equal(SubkeyScanMap<long, string>.TryAddResult.DuplicateKey, map.TryAdd(b, "x"));
            Assert.Equal("b", map[b]);
            Assert.False(map.TryGetValue(c, out _));
            map.Add(c, "c");
            // Capacity 3 is used up: TryAdd reports MapFull while Add throws.
            Assert.Equal(SubkeyScanMap<long, string>.TryAddResult.MapFull, map.TryAdd(9, "d"));
            Assert.Throws<System.ArgumentException>(() => map.Add(9, "d"));
            Assert.True(map.Remove(a));
            Assert.False(map.Remove(a));
            // c, previously last, is expected at index 0 after a is removed, so removal moves the
            // last entry into the freed slot.
            Assert.Equal(0, map.FindIndex(c));
            Assert.True(map.TryGetKeyByValue("b", out var kb) && kb == b);
            Assert.Throws<System.Exception>(() => new SubkeyScanMap<short, int>(4));
        }

        [Fact]
        public void SubkeyScanSetAddsOnceAndRemoves()
        {
            var set = new SubkeyScanSet<long>(4);
            long a = 5, b = (1L << 40) | 5;
            Assert.True(set.Add(a));
            Assert.True(set.Add(b));
            Assert.False(set.Add(b));
            Assert.True(set.Remove(a));
            Assert.False(set.Contains(a));
            // As with the map, the remaining key is expected at index 0 after the removal.
            Assert.Equal(0, set.FindIndex(b));
            Assert.Equal(1, set.Count);
        }
    }
}
