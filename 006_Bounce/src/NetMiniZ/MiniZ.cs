/*
 * Wraps the miniz deflate (tdefl) and inflate (tinfl) routines so that NativeArray input can be
 * compressed into, or restored from, a zlib stream appended to a NativeList. Both directions drive
 * the native routine in a loop over a caller-supplied scratch buffer of fixed size. Each call
 * reports how many bytes it consumed and produced, and the pointers and counts advance by those
 * amounts. Whenever the scratch fills or the stream ends, its filled part is appended to the
 * output and writing restarts at its start. Callers obtain the scratch from the matching
 * Make...TempBuffer method, and results come back as a CompressResult holding a status code and
 * byte totals rather than as exceptions.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Collections.LowLevel.Unsafe;

namespace NetMiniZ
{
    /// <summary>
    /// Provides (de)compression using MiniZ internally.
    /// </summary> 
    [BurstCompileAttribute]
    public static unsafe class MiniZ
    {
        /// <summary>
        /// Size of the internal miniz buffer used during the (de)compression.
        /// </summary>
        private const int COMP_OUT_BUF_SIZE = 0x80000; // 524288
        /// <summary>
        /// Scratch size for decompression. tinfl is used here without a non-wrapping flag, so it
        /// treats its output buffer as a circular window; that needs a power-of-two size big enough
        /// for the deflate history, and 0x80000 meets both.
        /// </summary>
        private const int OUT_BUF_SIZE = 0x80000; // 524288
        /// <summary>
        /// tdefl and tinfl flag and status values as miniz defines them; they must match the native
        /// library exactly.
        /// </summary>
        private const UInt32 TDEFL_WRITE_ZLIB_HEADER = 0x00001000;
        private const UInt32 TDEFL_GREEDY_PARSING_FLAG = 0x00004000;
        private const UInt32 TDEFL_FORCE_ALL_RAW_BLOCKS = 0x00080000;
        private const Int32 TDEFL_STATUS_OKAY = 0;
        private const Int32 TDEFL_STATUS_DONE = 1;
        private const Int32 TDEFL_FINISH = 4;
        private const UInt32 TINFL_FLAG_PARSE_ZLIB_HEADER = 1;
        private const UInt32 TINFL_FLAG_COMPUTE_ADLER32 = 8;
        private const Int32 TINFL_STATUS_DONE = 0;
        

        /// <summary>
        /// Checks that the compression scratch could hold a CompressResult; with 0x80000 bytes
        /// against three Int32 fields the check passes at the current sizes.
        /// </summary>
        static MiniZ()
        {
            if (MiniZ.COMP_OUT_BUF_SIZE < sizeof(CompressResult))
            {
                throw new Exception($"COMP_OUT_BUF_SIZE is too small ({COMP_OUT_BUF_SIZE} bytes), must be at least the " +
                $"size of (CompressJob.Result) ({sizeof(CompressResult)} bytes)");
            }
        }
        
        /// <summary>
        /// Outcome of one Compress or Decompress call: Status is OK (0) on success, and TotalIn and
        /// TotalOut count the bytes consumed and produced.
        /// </summary>
        public readonly struct CompressResult
        {
            /// <summary>
            /// The Status of a finished compression or decompression.
            /// </summary>
            public const Int32 OK = 0;

            public readonly Int32 Status;
            public readonly Int32 TotalIn;
            public readonly Int32 TotalOut;

            public CompressResult(int status, int totalIn, int totalOut)
            {
                Status = status;
                TotalIn = totalIn;
                TotalOut = totalOut;
            }

            public override string ToString() => $"JobResult{{ Status={Status}, TotalIn={TotalIn}, TotalOut={TotalOut} }}";
        }
        /// <summary>
        /// Scratch buffers sized exactly to what Compress and Decompress expect; the memory is
        /// zeroed at allocation, and the caller owns and disposes it.
        /// </summary>
        public static NativeArray<byte> MakeCompressionTempBuffer(Allocator allocator) 
            => new NativeArray<byte>(COMP_OUT_BUF_SIZE, allocator, NativeArrayOptions.ClearMemory);
        public static NativeArray<byte> MakeDecompressTempBuffer(Allocator allocator) 
            => new NativeArray<byte>(OUT_BUF_SIZE, allocator, NativeArrayOptions.ClearMemory);

        /// <summary>
        /// Compress <paramref name="input"/> and write the result to <paramref name="output"/>.
        /// </summary>
        /// <param name="input">The content to compress.</param>
        /// <param name="output">Receives the compressed content.</param>
        /// <param name="compressionLevel">Level of compression.</param>
        /// <param name="tempBuffer">Temporary buffer, must be >=(<see cref="COMP_OUT_BUF_SIZE"/>).</param>
        /// <returns>Status code and byte counts.</returns>
        public static CompressResult Compress(in NativeArray<byte> input, NativeList<byte> output, int compressionLevel, in NativeArray<byte> tempBuffer)
        {
            // Per-level value for the low bits of the tdefl flag word, which miniz reads as the
            // match-probe count; more probes search harder for matches. The 11 entries cover
            // indexes 0 to 10, matching the clamp below.
            var ns = stackalloc uint[]
            {
                0, 1, 6, 32, 16, 32, 128, 256, 512, 768, 1500,
            };

            // Out-of-range levels are clamped, so -3 acts as 0 and 15 acts as 10, instead of
            // indexing past the table.
            compressionLevel = math.clamp(compressionLevel, 0, 10);

            // Levels 0 to 3 also set greedy parsing. Example: level 2 gives header | 6 | greedy,
            // while level 6 gives header | 128 with lazy matching. The zlib header is always
            // requested because Decompress parses it.
            var flags = TDEFL_WRITE_ZLIB_HEADER | ns[compressionLevel] | (compressionLevel <= 3 ? TDEFL_GREEDY_PARSING_FLAG : 0);
            // Level 0 has a probe count of 0 and also forces the data to be stored as raw blocks.
            if (compressionLevel <= 0) flags |= TDEFL_FORCE_ALL_RAW_BLOCKS;
            // Compressor state lives on the stack, so nothing needs freeing; its size comes from
            // the native side, so this code needs no knowledge of the struct layout.
            var compressor = stackalloc byte[Internal.MiniZ.wrapper_tdefl_compressor_size()];

            {
                // Null callback arguments make tdefl write into the buffer passed to each compress
                // call. A nonzero status aborts with zero counts and nothing appended.
                var status = Internal.MiniZ.wrapper_tdefl_init(compressor, null, null, flags);

                if (status != 0)
                    return new CompressResult(status, 0, 0);
            }

            {
                var src = (byte*)input.GetUnsafeReadOnlyPtr();
                var dest = (byte*)tempBuffer.GetUnsafePtr();
                var cSrc = input.Length;
                // tempBuffer is assumed to hold at least COMP_OUT_BUF_SIZE bytes; its length is
                // not checked.
                var cDest = COMP_OUT_BUF_SIZE;

                var nTotalInRead = 0;
                var nTotalOutWrote = 0;
                var pNext = dest;
                while (true)
                {
                    // Going in, these hold the bytes available; coming back through ref, they hold
                    // the bytes actually consumed or produced by this call.
                    var srcSize = new IntPtr(cSrc);
                    var destSize = new IntPtr(cDest);

                    // TDEFL_FINISH on every call tells tdefl that src is the whole input, so it
                    // ends the stream once everything is consumed and the trailer fits.
                    var status = Internal.MiniZ.wrapper_tdefl_compress(compressor, src, ref srcSize, pNext, ref destSize, TDEFL_FINISH);
                    var nRead = srcSize.ToInt32();
                    var nWrote = destSize.ToInt32();

                    src += nRead;
                    cSrc -= nRead;
                    nTotalInRead += nRead;
                    pNext += nWrote;
                    cDest -= nWrote;
                    nTotalOutWrote += nWrote;

                    // If the destination buffer is full or we're done, append it to the output and reuse it
                    if ((status != TDEFL_STATUS_OKAY) || (cDest <= 0))
                    {
                        // Appends only the filled part, COMP_OUT_BUF_SIZE - cDest bytes, then
                        // rewinds. Example: 1,200,000 output bytes flush as 524288 twice, then
                        // 151424 at the end. Output is flushed on error too, so partial data may
                        // be appended before a failed result.
                        output.AddRange(dest, COMP_OUT_BUF_SIZE - cDest);

                        pNext = dest;
                        cDest = COMP_OUT_BUF_SIZE;
                    }

                    // DONE maps to OK through ProcessCompressResult, and any other non-OKAY status
                    // is returned unchanged. OKAY loops again, which happens after a flush when
                    // the scratch filled up.
                    if (status == TDEFL_STATUS_DONE)
                        return new CompressResult(ProcessCompressResult(status), nTotalInRead, nTotalOutWrote);
                    else if (status != TDEFL_STATUS_OKAY)
                        return new CompressResult(ProcessCompressResult(status), nTotalInRead, nTotalOutWrote);
                }
            }
        }

        /// <summary>
        /// Translates tdefl's DONE (1) into CompressResult.OK (0) and passes every other status
        /// through.
        /// </summary>
        private static int ProcessCompressResult(int status)
        {
            return status == TDEFL_STATUS_DONE ? 0 : status;
        }

        /// <summary>
        /// Decompresses the contents of <paramref name="input"/> and writes them to <paramref name="output"/>
        /// Assumes <paramref name="output"/> has a <see cref="NativeList{T}.Clear()"/> called on it.
        /// </summary>
        /// <param name="input">The content to decompress.</param>
        /// <param name="output">Receives the decompressed content.</param>
        /// <param name="tempBuffer">Temporary buffer, must be >=(<see cref="OUT_BUF_SIZE"/>).</param>
        /// <returns>Status code and byte counts.</returns>
        public static CompressResult Decompress(in NativeArray<byte> input, NativeList<byte> output, in NativeArray<byte> tempBuffer)
        {
            // Decompressor state lives on the stack, sized by the native side. Only its first 8
            // bytes are cleared next, which puts it in its start state so the first call begins
            // reading a fresh stream.
            var decompressor = stackalloc byte[Internal.MiniZ.wrapper_tinfl_decompressor_size()];
            *(long*)decompressor = 0L;

            var src = (byte*)input.GetUnsafeReadOnlyPtr();
            var dest = (byte*)tempBuffer.GetUnsafePtr();
            var cSrc = input.Length;
            // tempBuffer is assumed to hold at least OUT_BUF_SIZE bytes; its length is not
            // checked.
            var cDest = OUT_BUF_SIZE;

            var nTotalInRead = 0;
            var nTotalOutWrote = 0;
            var pNext = dest;
            while (true)
            {
                var srcSize = new IntPtr(cSrc);
                var destSize = new IntPtr(cDest);
                
                // Passing both dest (the buffer start) and pNext lets tinfl copy back-references
                // from output already in the buffer. After a flush, pNext rewinds but the old
                // bytes stay in place, so they keep serving as history. The flags parse the zlib
                // header that Compress writes and verify its Adler-32 checksum.
                var status = Internal.MiniZ.wrapper_tinfl_decompress(decompressor, src, ref srcSize, dest, pNext, ref destSize, TINFL_FLAG_PARSE_ZLIB_HEADER | TINFL_FLAG_COMPUTE_ADLER32);
                var nRead = srcSize.ToInt32();
                var nWrote = destSize.ToInt32();

                cSrc -= nRead;
                src += nRead;
                nTotalInRead += nRead;
                cDest -= nWrote;
                pNext += nWrote;
                nTotalOutWrote += nWrote;

                // Statuses at or below DONE are final: 0 is success and negative values are
                // errors. Positive statuses mean more work, so the loop continues, flushing first
                // if the scratch is full.
                if ((status <= TINFL_STATUS_DONE) || (cDest <= 0))
                {
                    output.AddRange(dest, OUT_BUF_SIZE - cDest);

                    pNext = dest;
                    cDest = OUT_BUF_SIZE;
                }

                // The raw tinfl status is returned, so success is 0, the same value as
                // CompressResult.OK. output is appended to, never cleared here.
                if (status <= TINFL_STATUS_DONE)
                    return new CompressResult(status, nTotalInRead, nTotalOutWrote);
            }
        }
    }
}
