// Stand-in for the miniz native library behind NetMiniZ (libminiz wrapper_tdefl_*/wrapper_tinfl_*): real zlib/deflate compression and decompression with System.IO.Compression, streamed through the caller's buffers with miniz's status codes.
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace NetMiniZ.Internal
{
    /// <summary>
    /// The caller stack-allocates the compressor/decompressor state with the size given here; it
    /// holds a GCHandle to a managed state object, which is freed when the stream is done or fails.
    /// All input is expected in the first call (NetMiniZ always finishes in one go); later calls
    /// hand out the rest of the output, one caller buffer at a time.
    /// </summary>
    public static unsafe class MiniZ
    {
        private const uint TDEFL_MAX_PROBES_MASK = 0x00000FFF;
        private const uint TDEFL_WRITE_ZLIB_HEADER = 0x00001000;
        private const uint TDEFL_FORCE_ALL_RAW_BLOCKS = 0x00080000;
        private const int TDEFL_FINISH = 4;
        private const int TDEFL_STATUS_BAD_PARAM = -2;
        private const int TDEFL_STATUS_OKAY = 0;
        private const int TDEFL_STATUS_DONE = 1;

        private const uint TINFL_FLAG_PARSE_ZLIB_HEADER = 1;
        private const int TINFL_STATUS_FAILED_CANNOT_MAKE_PROGRESS = -4;
        private const int TINFL_STATUS_FAILED = -1;
        private const int TINFL_STATUS_DONE = 0;
        private const int TINFL_STATUS_HAS_MORE_OUTPUT = 2;

        private sealed class StreamState
        {
            public uint Flags;
            public MemoryStream Input = new MemoryStream();
            public byte[] Output;
            public int OutputPos;
        }

        public static int wrapper_tdefl_compressor_size() => sizeof(IntPtr);

        public static int wrapper_tinfl_decompressor_size() => sizeof(long);

        public static int wrapper_tdefl_init(byte* d, void* pPut_buf_func, void* pPut_buf_user, uint flags)
        {
            // Output through a callback is not offered; NetMiniZ passes null and pulls the output.
            if (pPut_buf_func != null)
                return TDEFL_STATUS_BAD_PARAM;
            var state = new StreamState { Flags = flags };
            *(IntPtr*)d = GCHandle.ToIntPtr(GCHandle.Alloc(state));
            return TDEFL_STATUS_OKAY;
        }

        public static int wrapper_tdefl_compress(byte* d, byte* pIn_buf, ref IntPtr pIn_buf_size, byte* pOut_buf, ref IntPtr pOut_buf_size, int flush)
        {
            var handle = GCHandle.FromIntPtr(*(IntPtr*)d);
            var state = (StreamState)handle.Target;

            var inSize = pIn_buf_size.ToInt32();
            if (state.Output == null)
            {
                state.Input.Write(new ReadOnlySpan<byte>(pIn_buf, inSize));
                if (flush != TDEFL_FINISH)
                {
                    pOut_buf_size = IntPtr.Zero;
                    return TDEFL_STATUS_OKAY;
                }
                state.Output = Deflate(state.Input.GetBuffer(), (int)state.Input.Length, state.Flags);
                state.Input = null;
            }
            else
            {
                // Input after the finish is not taken.
                pIn_buf_size = IntPtr.Zero;
            }

            var done = CopyOut(state, pOut_buf, ref pOut_buf_size);
            if (!done)
                return TDEFL_STATUS_OKAY;
            handle.Free();
            *(IntPtr*)d = IntPtr.Zero;
            return TDEFL_STATUS_DONE;
        }

        /// <summary>
        /// A zeroed state (as the caller leaves it) starts a new stream. Corrupt input gives
        /// TINFL_STATUS_FAILED.
        /// </summary>
        public static int wrapper_tinfl_decompress(byte* r, byte* pIn_buf_next, ref IntPtr pIn_buf_size, byte* pOut_buf_start, byte* pOut_buf_next, ref IntPtr pOut_buf_size, uint decomp_flags)
        {
            GCHandle handle;
            StreamState state;
            if (*(IntPtr*)r == IntPtr.Zero)
            {
                state = new StreamState { Flags = decomp_flags };
                handle = GCHandle.Alloc(state);
                *(IntPtr*)r = GCHandle.ToIntPtr(handle);

                var inSize = pIn_buf_size.ToInt32();
                if (inSize == 0)
                {
                    // All input comes at once, so none at all can never finish a stream.
                    handle.Free();
                    *(IntPtr*)r = IntPtr.Zero;
                    pOut_buf_size = IntPtr.Zero;
                    return TINFL_STATUS_FAILED_CANNOT_MAKE_PROGRESS;
                }
                try
                {
                    state.Output = Inflate(new ReadOnlySpan<byte>(pIn_buf_next, inSize), decomp_flags);
                }
                catch (InvalidDataException)
                {
                    handle.Free();
                    *(IntPtr*)r = IntPtr.Zero;
                    pIn_buf_size = IntPtr.Zero;
                    pOut_buf_size = IntPtr.Zero;
                    return TINFL_STATUS_FAILED;
                }
            }
            else
            {
                handle = GCHandle.FromIntPtr(*(IntPtr*)r);
                state = (StreamState)handle.Target;
                pIn_buf_size = IntPtr.Zero;
            }

            if (!CopyOut(state, pOut_buf_next, ref pOut_buf_size))
                return TINFL_STATUS_HAS_MORE_OUTPUT;
            handle.Free();
            *(IntPtr*)r = IntPtr.Zero;
            return TINFL_STATUS_DONE;
        }

        /// <summary>
        /// Copies as much pending output as fits; the size becomes the count copied. True once all
        /// the output has been handed out.
        /// </summary>
        private static bool CopyOut(StreamState state, byte* pOut, ref IntPtr pOutSize)
        {
            var count = Math.Min(pOutSize.ToInt32(), state.Output.Length - state.OutputPos);
            new ReadOnlySpan<byte>(state.Output, state.OutputPos, count).CopyTo(new Span<byte>(pOut, count));
            state.OutputPos += count;
            pOutSize = new IntPtr(count);
            return state.OutputPos == state.Output.Length;
        }

        /// <summary>
        /// The probe count in the low flag bits picks the level, as miniz's levels do: no probes or
        /// forced raw blocks store only, few probes are fastest, many are smallest.
        /// </summary>
        private static byte[] Deflate(byte[] input, int length, uint flags)
        {
            var probes = flags & TDEFL_MAX_PROBES_MASK;
            CompressionLevel level;
            if (probes == 0 || (flags & TDEFL_FORCE_ALL_RAW_BLOCKS) != 0)
                level = CompressionLevel.NoCompression;
            else if (probes <= 32)
                level = CompressionLevel.Fastest;
            else if (probes < 768)
                level = CompressionLevel.Optimal;
            else
                level = CompressionLevel.SmallestSize;

            var zlibHeader = (flags & TDEFL_WRITE_ZLIB_HEADER) != 0;
            if (length == 0)
            {
                // .NET writes nothing for no input; zlib still ends the stream with one empty final
                // block (03 00), inside a header and the Adler-32 of nothing (1) for a zlib stream.
                return zlibHeader
                    ? new byte[] { 0x78, 0x01, 0x03, 0x00, 0x00, 0x00, 0x00, 0x01 }
                    : new byte[] { 0x03, 0x00 };
            }

            var output = new MemoryStream();
            using (Stream compressor = zlibHeader
                       ? new ZLibStream(output, level, true)
                       : new DeflateStream(output, level, true))
            {
                compressor.Write(input, 0, length);
            }
            return output.ToArray();
        }

        private static byte[] Inflate(ReadOnlySpan<byte> input, uint flags)
        {
            var output = new MemoryStream();
            using (var source = new MemoryStream(input.ToArray()))
            using (Stream decompressor = (flags & TINFL_FLAG_PARSE_ZLIB_HEADER) != 0
                       ? new ZLibStream(source, CompressionMode.Decompress)
                       : new DeflateStream(source, CompressionMode.Decompress))
            {
                decompressor.CopyTo(output);
            }
            return output.ToArray();
        }
    }
}
