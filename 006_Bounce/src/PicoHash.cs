/*
 * Computes a 16-byte MD5 digest of a memory range, with the public entry point routed through
 * Burst. Hash forwards to the nested m class, whose static constructor registers Hash for deferred
 * Burst compilation, with af as the managed body and HashDelegate as the call signature; the
 * resulting function pointer is fetched and cached on first lookup. af seeds a Context with the
 * four chaining words, feeds the data through Update and writes the digest with Final. HashBody is
 * the block transform: it mixes each 64-byte block into the chaining words through 64
 * rotate-and-add steps built from four bitwise functions.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Burst;
using Unity.Mathematics;

public static partial class PicoHash
{
    [BurstCompile]
    public static unsafe partial class MD5
    {
        /// <summary>
        /// Digest length in bytes; HashBody also uses it as a count of uint words, where 16 words
        /// make one 64-byte block.
        /// </summary>
        const int PICOHASH_MD5_DIGEST_LENGTH = 16;

        /// <summary>
        /// digest must point at 16 writable bytes, and data is read for length bytes; af casts
        /// length to uint before hashing.
        /// </summary>
        [BurstCompile]
        public static void Hash(byte* digest, byte* data, int length) => m.Invoke(digest, data, length);

        /// <summary>
        /// Signature under which the compiled body is exposed; it matches both Hash and af
        /// parameter for parameter, which the reflection lookup in Constructor relies on.
        /// </summary>
        public unsafe delegate void HashDelegate(byte* digest, byte* data, int length);
        internal static unsafe partial class m
        {
            /// <summary>
            /// Cached native entry point; it stays zero until the first lookup resolves it.
            /// </summary>
            private static IntPtr Pointer;
            /// <summary>
            /// Handle returned by the deferred compile request, later exchanged for Pointer.
            /// </summary>
            private static IntPtr DeferredCompilation;

            static m() => Constructor();

            /// <summary>
            /// BurstDiscard removes this method from Burst-compiled code, so the lookup and caching
            /// happen only in managed execution; inside Burst code, ptr keeps its zero initial
            /// value.
            /// </summary>
            [BurstDiscard]
            private static void GetFunctionPointerDiscard(ref IntPtr A_0)
            {
                if (Pointer == IntPtr.Zero)
                    Pointer = (IntPtr)BurstCompiler.GetILPPMethodFunctionPointer(DeferredCompilation);
                A_0 = Pointer;
            }

            private static IntPtr GetFunctionPointer()
            {
                IntPtr ptr = (IntPtr)0;
                GetFunctionPointerDiscard(ref ptr);
                return ptr;
            }
            public static void Constructor()
            {
                // Looks up Hash and af by their exact parameter types (byte*, byte*, int).
                // Renaming either method or changing its signature makes GetMethod return null,
                // and this line then throws.
                DeferredCompilation = global::Unity.Burst.BurstCompiler.CompileILPPMethod(typeof(MD5).GetMethod("Hash", global::System.Reflection.BindingFlags.Static | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, Type.DefaultBinder, new Type[] { typeof(byte*), typeof(byte*), typeof(int) }, null).MethodHandle, typeof(MD5).GetMethod("af", global::System.Reflection.BindingFlags.Static | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, Type.DefaultBinder, new Type[] { typeof(byte*), typeof(byte*), typeof(int) }, null).MethodHandle, typeof(HashDelegate).TypeHandle);
            }

            /// <summary>
            /// Calling this forces the static constructor, and with it Constructor, to run; the
            /// body itself does nothing.
            /// </summary>
            public static void Initialize()
            {
            }
        }

        /// <summary>
        /// Managed body behind Hash. ctx lives on the stack, so each call works on its own state.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void af(byte* digest, byte* data, int length)
        {
            Context ctx = Context.Create();
            Update(&ctx, data, (uint)length);
            Final(&ctx, digest);
        }

        /// <summary>
        /// Running hash state: A to D are the chaining words, Lo and Hi start at zero, and Buffer
        /// is 64 bytes of block-sized scratch.
        /// </summary>
        public struct Context
        {
            public uint Lo;
            public uint Hi;
            public uint A;
            public uint B;
            public uint C;
            public uint D;
            public Bytes64 Buffer;

            /// <summary>
            /// Seeds the chaining words with the MD5 initial values and zeroes the counters and the
            /// buffer.
            /// </summary>
            public static Context Create() => new Context()
            {
                A = 0x67452301,
                B = 0xefcdab89,
                C = 0x98badcfe,
                D = 0x10325476,
                Lo = 0u,
                Hi = 0u,
                Buffer = new Bytes64(),
            };
        }

        /// <summary>
        /// Processes size bytes from data as consecutive 64-byte blocks, reading each as sixteen
        /// uint words in the machine's native byte order, and stores the updated chaining words
        /// back into ctx. size must be a positive multiple of 64, because the loop stops only when
        /// the count reaches exactly zero; for 128 bytes it runs two blocks. Returns the pointer
        /// just past the last block consumed.
        /// </summary>
        static byte* HashBody(Context* ctx, byte* data, uint size)
        {
            var buf = (uint*)data;

            var a = ctx->A;
            var b = ctx->B;
            var c = ctx->C;
            var d = ctx->D;
            
            while (true)
            {
                // Saved so that the block's result can be added back to its starting values after
                // the four rounds.
                var blockA = a;
                var blockB = b;
                var blockC = c;
                var blockD = d;

                // Round one: 16 StepF calls over words 0 to 15 in order, with shifts 7, 12, 17 and
                // 22; each call updates one of a, b, c or d, rotating the role each variable
                // plays.
                StepF(ref a, b, c, d, buf[0], 0xd76aa478, 7);
                StepF(ref d, a, b, c, buf[1], 0xe8c7b756, 12);
                StepF(ref c, d, a, b, buf[2], 0x242070db, 17);
                StepF(ref b, c, d, a, buf[3], 0xc1bdceee, 22);
                StepF(ref a, b, c, d, buf[4], 0xf57c0faf, 7);
                StepF(ref d, a, b, c, buf[5], 0x4787c62a, 12);
                StepF(ref c, d, a, b, buf[6], 0xa8304613, 17);
                StepF(ref b, c, d, a, buf[7], 0xfd469501, 22);
                StepF(ref a, b, c, d, buf[8], 0x698098d8, 7);
                StepF(ref d, a, b, c, buf[9], 0x8b44f7af, 12);
                StepF(ref c, d, a, b, buf[10], 0xffff5bb1, 17);
                StepF(ref b, c, d, a, buf[11], 0x895cd7be, 22);
                StepF(ref a, b, c, d, buf[12], 0x6b901122, 7);
                StepF(ref d, a, b, c, buf[13], 0xfd987193, 12);
                StepF(ref c, d, a, b, buf[14], 0xa679438e, 17);
                StepF(ref b, c, d, a, buf[15], 0x49b40821, 22);
                // Round two uses StepG with shifts 5, 9, 14 and 20; the word index starts at 1 and
                // steps by 5 modulo 16, giving 1, 6, 11, 0, 5 and so on.
                StepG(ref a, b, c, d, buf[1], 0xf61e2562, 5);
                StepG(ref d, a, b, c, buf[6], 0xc040b340, 9);
                StepG(ref c, d, a, b, buf[11], 0x265e5a51, 14);
                StepG(ref b, c, d, a, buf[0], 0xe9b6c7aa, 20);
                StepG(ref a, b, c, d, buf[5], 0xd62f105d, 5);
                StepG(ref d, a, b, c, buf[10], 0x02441453, 9);
                StepG(ref c, d, a, b, buf[15], 0xd8a1e681, 14);
                StepG(ref b, c, d, a, buf[4], 0xe7d3fbc8, 20);
                StepG(ref a, b, c, d, buf[9], 0x21e1cde6, 5);
                StepG(ref d, a, b, c, buf[14], 0xc33707d6, 9);
                StepG(ref c, d, a, b, buf[3], 0xf4d50d87, 14);
                StepG(ref b, c, d, a, buf[8], 0x455a14ed, 20);
                StepG(ref a, b, c, d, buf[13], 0xa9e3e905, 5);
                StepG(ref d, a, b, c, buf[2], 0xfcefa3f8, 9);
                StepG(ref c, d, a, b, buf[7], 0x676f02d9, 14);
                StepG(ref b, c, d, a, buf[12], 0x8d2a4c8a, 20);
                // Round three uses StepH with shifts 4, 11, 16 and 23; the word index starts at 5
                // and steps by 3 modulo 16.
                StepH(ref a, b, c, d, buf[5], 0xfffa3942, 4);
                StepH(ref d, a, b, c, buf[8], 0x8771f681, 11);
                StepH(ref c, d, a, b, buf[11], 0x6d9d6122, 16);
                StepH(ref b, c, d, a, buf[14], 0xfde5380c, 23);
                StepH(ref a, b, c, d, buf[1], 0xa4beea44, 4);
                StepH(ref d, a, b, c, buf[4], 0x4bdecfa9, 11);
                StepH(ref c, d, a, b, buf[7], 0xf6bb4b60, 16);
                StepH(ref b, c, d, a, buf[10], 0xbebfbc70, 23);
                StepH(ref a, b, c, d, buf[13], 0x289b7ec6, 4);
                StepH(ref d, a, b, c, buf[0], 0xeaa127fa, 11);
                StepH(ref c, d, a, b, buf[3], 0xd4ef3085, 16);
                StepH(ref b, c, d, a, buf[6], 0x04881d05, 23);
                StepH(ref a, b, c, d, buf[9], 0xd9d4d039, 4);
                StepH(ref d, a, b, c, buf[12], 0xe6db99e5, 11);
                StepH(ref c, d, a, b, buf[15], 0x1fa27cf8, 16);
                StepH(ref b, c, d, a, buf[2], 0xc4ac5665, 23);
                // Round four uses StepI with shifts 6, 10, 15 and 21; the word index starts at 0
                // and steps by 7 modulo 16.
                StepI(ref a, b, c, d, buf[0], 0xf4292244, 6);
                StepI(ref d, a, b, c, buf[7], 0x432aff97, 10);
                StepI(ref c, d, a, b, buf[14], 0xab9423a7, 15);
                StepI(ref b, c, d, a, buf[5], 0xfc93a039, 21);
                StepI(ref a, b, c, d, buf[12], 0x655b59c3, 6);
                StepI(ref d, a, b, c, buf[3], 0x8f0ccc92, 10);
                StepI(ref c, d, a, b, buf[10], 0xffeff47d, 15);
                StepI(ref b, c, d, a, buf[1], 0x85845dd1, 21);
                StepI(ref a, b, c, d, buf[8], 0x6fa87e4f, 6);
                StepI(ref d, a, b, c, buf[15], 0xfe2ce6e0, 10);
                StepI(ref c, d, a, b, buf[6], 0xa3014314, 15);
                StepI(ref b, c, d, a, buf[13], 0x4e0811a1, 21);
                StepI(ref a, b, c, d, buf[4], 0xf7537e82, 6);
                StepI(ref d, a, b, c, buf[11], 0xbd3af235, 10);
                StepI(ref c, d, a, b, buf[2], 0x2ad7d2bb, 15);
                StepI(ref b, c, d, a, buf[9], 0xeb86d391, 21);

                // Feed-forward: the block's output is added to the values it started from, with
                // uint addition wrapping modulo 2^32 in an unchecked context.
                a += blockA;
                b += blockB;
                c += blockC;
                d += blockD;

                // Advances 16 uint words, which is 64 bytes, to the next block.
                buf += PICOHASH_MD5_DIGEST_LENGTH;
                size -= 64;

                if (size == 0u)
                {
                    break;
                }
            }

            ctx->A = a;
            ctx->B = b;
            ctx->C = c;
            ctx->D = d;

            return (byte*)buf;
        }

        /// <summary>
        /// Bitwise choose: where a bit of x is 1 the result takes y's bit, otherwise z's. Example:
        /// x=1, y=0, z=1 gives 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static uint HashF(uint x, uint y, uint z) => z ^ (x & (y ^ z));

        /// <summary>
        /// Choose with z as the selector: where z is 1 the result takes x's bit, otherwise y's.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static uint HashG(uint x, uint y, uint z) => y ^ (z & (x ^ y));

        /// <summary>
        /// Parity of the three inputs: each result bit is 1 when an odd number of the input bits
        /// are 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static uint HashH(uint x, uint y, uint z) => x ^ y ^ z;

        /// <summary>
        /// With all inputs zero, every result bit comes out 1, because ~z supplies the ones.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static uint HashI(uint x, uint y, uint z) => y ^ (x | ~z);

        /// <summary>
        /// One step: add the round function, message word x and constant t to a, rotate left by s,
        /// then add b. Every call passes an s between 4 and 23, so 32 - s stays within 9 to 28 and
        /// neither shift reaches 32. The mask leaves a 32-bit value unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void StepF(ref uint a, uint b, uint c, uint d, uint x, uint t, int s)
        {
            a += HashF(b, c, d) + x + t;
            a = ((a << s) | ((a & 0xffffffff) >> (32 - s)));
            a += b;
        }

        /// <summary>
        /// Same shape as StepF, with HashG as the round function.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void StepG(ref uint a, uint b, uint c, uint d, uint x, uint t, int s)
        {
            a += HashG(b, c, d) + x + t;
            a = ((a << s) | ((a & 0xffffffff) >> (32 - s)));
            a += b;
        }

        /// <summary>
        /// Same shape as StepF, with HashH as the round function.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void StepH(ref uint a, uint b, uint c, uint d, uint x, uint t, int s)
        {
            a += HashH(b, c, d) + x + t;
            a = ((a << s) | ((a & 0xffffffff) >> (32 - s)));
            a += b;
        }

        /// <summary>
        /// Same shape as StepF, with HashI as the round function.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void StepI(ref uint a, uint b, uint c, uint d, uint x, uint t, int s)
        {
            a += HashI(b, c, d) + x + t;
            a = ((a << s) | ((a & 0xffffffff) >> (32 - s)));
            a += b;
        }
    }

    /// <summary>
    /// Opaque 64-byte value made of four 16-byte uint4 fields; Size = 64 pins the layout to exactly
    /// one block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    public struct Bytes64
    {
        private uint4 _dataA, _dataB, _dataC, _dataD;
    }
}
