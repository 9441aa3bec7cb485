/*
 * Checks the compression, hashing and asset-serialization helpers by round trip: data is packed
 * into a NativeList, read back, and compared with what went in. Each MiniZ call is paired with a
 * temp buffer from the matching Make...TempBuffer call, and a Status of 0 is read as success and a
 * negative one as failure. The mesh and texture tests build a small asset in memory, serialize it
 * into a byte list along with a root, and rebuild a new asset from those bytes and that root.
 */
using NetMiniZ;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using Xunit;

namespace Tests.Bounce006
{
    public class CodecTests
    {
        /// <summary>
        /// Builds a repeating byte pattern that compresses well. i % 7 * 31 cycles through seven
        /// values and i / 100 shifts them slowly, so i = 703 gives 3 * 31 + 7 = 100; sums above 255
        /// wrap in the byte cast.
        /// </summary>
        static byte[] Sample(int n)
        {
            var b = new byte[n];
            for (int i = 0; i < n; i++) b[i] = (byte)(i % 7 * 31 + i / 100);
            return b;
        }

        [Fact]
        public void MiniZCompressDecompressRoundTrip()
        {
            // Larger than one 512 KB output buffer, so decompression refills it.
            var raw = Sample(700_000);
            using var input = new NativeArray<byte>(raw, Allocator.Persistent);
            using var packed = new NativeList<byte>(1024, Allocator.Persistent);
            using var ctmp = MiniZ.MakeCompressionTempBuffer(Allocator.Persistent);
            // Level 6 is passed. TotalOut equal to packed.Length shows that the output went into
            // the list, which started empty.
            var c = MiniZ.Compress(input, packed, 6, ctmp);
            Assert.Equal(0, c.Status);
            Assert.Equal(raw.Length, c.TotalIn);
            Assert.Equal(packed.Length, c.TotalOut);
            // Sample repeats, so output larger than a quarter of the input counts as a failure.
            Assert.True(packed.Length < raw.Length / 4);
            using var unpacked = new NativeList<byte>(1024, Allocator.Persistent);
            using var dtmp = MiniZ.MakeDecompressTempBuffer(Allocator.Persistent);
            var d = MiniZ.Decompress(packed.AsArray(), unpacked, dtmp);
            Assert.Equal(0, d.Status);
            Assert.Equal(raw, unpacked.AsArray().ToArray());
        }

        [Fact]
        public void MiniZGivenCorruptDataReturnsFailureStatus()
        {
            using var input = new NativeArray<byte>(new byte[] { 0x78, 0x9c, 0xff, 0xff, 0xff, 0xff, 0x00, 0x12 }, Allocator.Persistent);
            using var output = new NativeList<byte>(16, Allocator.Persistent);
            using var tmp = MiniZ.MakeDecompressTempBuffer(Allocator.Persistent);
            // Corrupt input must come back as a negative Status, because an exception here would
            // fail the test.
            Assert.True(MiniZ.Decompress(input, output, tmp).Status < 0);
        }

        [Theory]
        [InlineData("abc", "900150983cd24fb0d6963f7d28e17f72")]
        [InlineData("12345678901234567890123456789012345678901234567890123456789012345678901234567890", "57edf4a22be3c955ac49da2e2107b67a")]
        public unsafe void PicoHashMd5MatchesKnownDigest(string text, string hex)
        {
            var data = System.Text.Encoding.ASCII.GetBytes(text);
            var digest = new byte[16];
            // fixed pins both managed arrays so their addresses can be passed, and Hash writes the
            // 16-byte digest into d.
            fixed (byte* d = digest) fixed (byte* p = data)
                PicoHash.MD5.Hash(d, p, data.Length);
            // ToHexString yields uppercase, so the result is lowered to match the expected
            // strings.
            Assert.Equal(hex, System.Convert.ToHexString(digest).ToLowerInvariant());
        }

        [Theory]
        [InlineData(UnMesh.Compression.None)]
        [InlineData(UnMesh.Compression.MiniZ)]
        public void MeshSerializesAndDeserializes(UnMesh.Compression compression)
        {
            var data = Mesh.AllocateWritableMeshData(1);
            var md = data[0];
            // Three vertices, with Position in stream 0 at three floats each and TexCoord0 in
            // stream 1 at two floats each. pos therefore holds 9 floats (0, 1.5 ... 12) and uv
            // holds 6 (0, -1 ... -5).
            using (var layout = new NativeArray<VertexAttributeDescriptor>(new[] {
                new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, 0),
                new VertexAttributeDescriptor(VertexAttribute.TexCoord0, VertexAttributeFormat.Float32, 2, 1) }, Allocator.Temp))
                md.SetVertexBufferParams(3, layout);
            md.SetIndexBufferParams(3, IndexFormat.UInt16);
            var pos = md.GetVertexData<float>(0);
            for (int i = 0; i < pos.Length; i++) pos[i] = i * 1.5f;
            var uv = md.GetVertexData<float>(1);
            for (int i = 0; i < uv.Length; i++) uv[i] = -i;
            // The indices are not in ascending order, so the comparison after the round trip would
            // catch any reordering.
            md.GetIndexData<ushort>().CopyFrom(new ushort[] { 2, 0, 1 });
            md.SetSubMesh(0, new SubMeshDescriptor(0, 3));
            // Bounds are set by hand and not recalculated, and they are compared exactly after the
            // round trip.
            var mesh = new Mesh { name = "tri", bounds = new Bounds(Vector3.one, Vector3.one) };
            Mesh.ApplyAndDisposeWritableMeshData(data, mesh);

            using var bytes = new NativeList<byte>(256, Allocator.Persistent);
            // The root returned alongside the bytes is what DeserializeMesh needs to locate the
            // mesh within the list.
            UnMeshTools.SerializeMeshInto(mesh, compression, bytes, out _, out var root);
            var back = UnMeshTools.DeserializeMesh(bytes, root);

            Assert.Equal("tri", back.name);
            Assert.Equal(mesh.bounds, back.bounds);
            using var a = Mesh.AcquireReadOnlyMeshData(mesh);
            using var b = Mesh.AcquireReadOnlyMeshData(back);
            Assert.Equal(a[0].GetVertexData<float>(0).ToArray(), b[0].GetVertexData<float>(0).ToArray());
            Assert.Equal(a[0].GetVertexData<float>(1).ToArray(), b[0].GetVertexData<float>(1).ToArray());
            Assert.Equal(new ushort[] { 2, 0, 1 }, b[0].GetIndexData<ushort>().ToArray());
            // Format and stream are checked separately, because matching float data alone would
            // not show that TexCoord0 stayed in stream 1.
            Assert.Equal(VertexAttributeFormat.Float32, b[0].GetVertexAttributeFormat(VertexAttribute.TexCoord0));
            Assert.Equal(1, b[0].GetVertexAttributeStream(VertexAttribute.TexCoord0));
            Assert.Equal(3, b[0].GetSubMesh(0).indexCount);
        }

        [Theory]
        [InlineData(UnTex2d.Compression.None)]
        [InlineData(UnTex2d.Compression.MiniZ)]
        public void TextureSerializesAndDeserializes(UnTex2d.Compression compression)
        {
            // 8 by 4 pixels at 4 bytes each give 128 raw bytes; i * 3 wraps in the byte cast from
            // i = 86 onward (258 becomes 2).
            var tex = new Texture2D(8, 4, GraphicsFormat.R8G8B8A8_SRGB, 1, TextureCreationFlags.None);
            var raw = tex.GetRawTextureData<byte>();
            for (int i = 0; i < raw.Length; i++) raw[i] = (byte)(i * 3);
            var expected = raw.ToArray();

            using var bytes = new NativeList<byte>(256, Allocator.Persistent);
            Assert.Equal(UnTexTools.SerializeResult.Success, UnTexTools.SerializeTexture2dInto(tex, bytes, compression, out _, out var root));
            var back = UnTexTools.StartUnTexToTexture(new BSR.Root<UnTex2d>(bytes.AsArray(), root).TakeView());
            var tex2 = UnTexTools.CompleteUnTexToTexture(back, false);
            Assert.Equal((8, 4, GraphicsFormat.R8G8B8A8_SRGB), (tex2.width, tex2.height, tex2.graphicsFormat));
            Assert.Equal(expected, tex2.GetRawTextureData<byte>().ToArray());
        }

        [Fact]
        public void TextureSerializeRefusesUnreadableTexture()
        {
            using var bytes = new NativeList<byte>(16, Allocator.Persistent);
            var locked = new Texture2D(2, 2, GraphicsFormat.R8G8B8A8_UNorm, 1, TextureCreationFlags.None);
            // Apply with makeNoLongerReadable set to true drops the CPU-side copy of the pixels,
            // so the serializer has no raw data to read.
            locked.Apply(false, true);
            Assert.Equal(UnTexTools.SerializeResult.CouldNotAccessData, UnTexTools.SerializeTexture2dInto(locked, bytes, UnTex2d.Compression.None, out _, out _));
            // A refused texture must leave the output list untouched.
            Assert.Equal(0, bytes.Length);
        }
    }
}
