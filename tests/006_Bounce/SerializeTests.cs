/*
 * Checks BrSerialize's Writer and Reader as a pair: values written into a NativeList in one order
 * must be read back in exactly that order, each read consuming what its write produced. Also
 * covered are big-endian reads, truncated input, length limits on small collections, and the
 * printed and parsed forms of NGuid.
 */
using System.Collections.Generic;
using Bounce;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Mathematics;
using Xunit;

namespace Tests.Bounce006
{
    public class SerializeTests
    {
        /// <summary>
        /// Serialize writes A then B, and Read must take them in the same order; Read is handed to
        /// the reader as a delegate.
        /// </summary>
        struct Pair : IBrSerializable
        {
            public int A; public string B;
            public void Serialize(BrSerialize.Writer w) { w.Write(A); w.WriteString(B); }
            public static void Read(BrSerialize.Reader r, out Pair p) { p = default; r.Read(out p.A); r.ReadString(out p.B); }
        }

        static BrSerialize.Reader ReaderOver(NativeList<byte> data)
        {
            var r = new BrSerialize.Reader();
            r.Reset(data.AsArray(), 0);
            return r;
        }

        [Fact]
        public void WriterAndReaderRoundTrip()
        {
            using var data = new NativeList<byte>(64, Allocator.Persistent);
            var w = new BrSerialize.Writer(data);
            w.Write(0x12345678);
            w.Write(new float3(1, 2, 3));
            // A non-ASCII character checks that the string encoding round trips.
            w.WriteString("héllo");
            w.WriteSmallString("small");
            w.WriteCollection(new[] { 5, 6, 7 });
            w.WriteCollection(new BList<short>(new short[] { 8, 9 }));
            w.WriteCollection(new Dictionary<int, long> { [1] = 10L, [2] = 20L });
            // The null entry must come back as null, not as an empty string.
            w.WriteCollectionOfStrings(new BList<string>(new[] { "a", null, "ccc" }));
            w.WriteBrSerializable(new Pair { A = 4, B = "x" });
            w.WriteBrSerializable(default(Pair));
            // A null collection must read back as null.
            w.WriteCollectionOfBrSerializable((List<Pair>)null);
            // Full length 3 with 2 active; the value 42 set through the full view must survive
            // together with both lengths.
            var greedy = new NativeGreedyList<int>(3, 2, Allocator.Persistent);
            var full = greedy.FullAsArray(); full[1] = 42;
            w.WriteCollection(greedy);

            var r = ReaderOver(data);
            r.Read(out int i); Assert.Equal(0x12345678, i);
            r.Read(out float3 f); Assert.Equal(new float3(1, 2, 3), f);
            r.ReadString(out var s); Assert.Equal("héllo", s);
            r.ReadSmallString(out var ss); Assert.Equal("small", ss);
            r.ReadCollection(out int[] arr); Assert.Equal(new[] { 5, 6, 7 }, arr);
            // GetBufferUnsafe returns the backing array, which can be longer than the count, so it
            // is sliced to n.
            r.ReadCollection(out BList<short> bl); Assert.Equal(new short[] { 8, 9 }, bl.GetBufferUnsafe(out var n)[..n]);
            r.ReadCollection(out Dictionary<int, long> d); Assert.Equal(20L, d[2]); Assert.Equal(2, d.Count);
            r.ReadCollectionOfStrings(out BList<string> strs); Assert.Equal(new[] { "a", null, "ccc" }, strs.GetBufferUnsafe(out n)[..n]);
            r.ReadBrSerializable<Pair>(Pair.Read, out var p); Assert.Equal((4, "x"), (p.A, p.B));
            r.ReadBrSerializable<Pair>(Pair.Read, out var p0); Assert.Null(p0.B);
            r.ReadCollectionOfBrSerializable<Pair>(Pair.Read, out List<Pair> nullList); Assert.Null(nullList);
            r.ReadCollection(out NativeGreedyList<int> g2);
            Assert.Equal((3, 2, 42), (g2.FullLength, g2.ActiveLength, g2.FullAsArray()[1]));
            // No bytes left over proves the reads consumed exactly what was written.
            Assert.Equal(0, r.BytesRemaining);
        }

        [Fact]
        public void ReadBigEndianSwapsBytes()
        {
            using var data = new NativeList<byte>(8, Allocator.Persistent);
            var w = new BrSerialize.Writer(data);
            w.WriteBytes(new byte[] { 0x12, 0x34, 0x56, 0x78 });
            var r = ReaderOver(data);
            // The first byte is treated as most significant, giving 0x12345678.
            r.ReadBigEndian(out uint v);
            Assert.Equal(0x12345678u, v);
        }

        [Fact]
        public void ReaderGivenTruncatedDataThrows()
        {
            using var data = new NativeList<byte>(8, Allocator.Persistent);
            var w = new BrSerialize.Writer(data);
            w.WriteCollection(new[] { 1, 2, 3 });
            // Dropping the last byte leaves a count that promises three ints which are no longer
            // all there.
            data.Resize(data.Length - 1, NativeArrayOptions.ClearMemory);
            var r = ReaderOver(data);
            Assert.Throws<BDebug.HardAssertFailure>(() => r.ReadCollection(out int[] _));
            var r2 = ReaderOver(data);
            // Two bytes before the end is too little for a four-byte int.
            r2.Seek(data.Length - 2);
            Assert.Throws<BDebug.HardAssertFailure>(() => r2.Read(out int _));
        }

        [Fact]
        public void SmallCollectionOverMaxLengthIsRefused()
        {
            using var data = new NativeList<byte>(8, Allocator.Persistent);
            var w = new BrSerialize.Writer(data);
            // Five elements exceed the limit of 4, so the write is refused. Without a limit the
            // same data is written, and reading it back with limit 4 is refused in turn.
            Assert.ThrowsAny<System.Exception>(() => w.WriteSmallCollection(new int[5], 4));
            w.WriteSmallCollection(new int[5]);
            var r = ReaderOver(data);
            Assert.ThrowsAny<System.Exception>(() => r.ReadSmallCollection(out int[] _, 4));
        }

        [Fact]
        public void SerializedNGuidStrPrintsAndParses()
        {
            var g = new NGuid(new uint4(1, 2, 3, 0xdeadbeef));
            SerializedNGuidStr s = g;
            // Parsing and reprinting with format "D" leaves the text unchanged, so the string form
            // is the standard hyphenated GUID text.
            Assert.Equal(System.Guid.Parse(s.ToString()).ToString("D"), s.ToString());
            NGuid back = s;
            Assert.Equal(g.Data, back.Data);
            SerializedNGuid sn = back;
            Assert.True(sn.Equals(g));
            Assert.Equal(s.ToString(), sn.ToString());
        }
    }
}
