using System;

public static partial class PicoHash
{
    public static unsafe partial class MD5
    {
        internal static unsafe partial class m
        {
            /// <summary>
            /// Calls Hash's registered entry point, or af directly when none was handed out.
            /// </summary>
            public static void Invoke(byte* digest, byte* data, int length)
            {
                var ptr = GetFunctionPointer();
                if (ptr != IntPtr.Zero)
                {
                    ((delegate* unmanaged<byte*, byte*, int, void>)ptr)(digest, data, length);
                    return;
                }
                af(digest, data, length);
            }
        }

        /// <summary>
        /// Feeds size bytes into the running hash. Lo and Hi count the bytes hashed so far (Lo the
        /// low 29 bits); bytes short of a whole 64-byte block wait in Buffer for the next call or
        /// for Final.
        /// </summary>
        public static void Update(Context* ctx, byte* data, uint size)
        {
            var savedLo = ctx->Lo;
            if ((ctx->Lo = (savedLo + size) & 0x1fffffff) < savedLo)
                ctx->Hi++;
            ctx->Hi += size >> 29;

            var buffer = (byte*)&ctx->Buffer;
            var used = savedLo & 0x3f;
            if (used != 0)
            {
                var free = 64 - used;
                if (size < free)
                {
                    Buffer.MemoryCopy(data, buffer + used, size, size);
                    return;
                }
                Buffer.MemoryCopy(data, buffer + used, free, free);
                data += free;
                size -= free;
                HashBody(ctx, buffer, 64);
            }

            if (size >= 64)
            {
                data = HashBody(ctx, data, size & ~0x3fu);
                size &= 0x3f;
            }

            Buffer.MemoryCopy(data, buffer, size, size);
        }

        /// <summary>
        /// Pads the last block with 0x80, zeros and the bit length (little-endian), hashes it and
        /// writes A, B, C and D to the 16-byte digest, each little-endian.
        /// </summary>
        public static void Final(Context* ctx, byte* digest)
        {
            var buffer = (byte*)&ctx->Buffer;
            var used = ctx->Lo & 0x3f;
            buffer[used++] = 0x80;
            var free = 64 - used;

            if (free < 8)
            {
                new Span<byte>(buffer + used, (int)free).Clear();
                HashBody(ctx, buffer, 64);
                used = 0;
                free = 64;
            }

            new Span<byte>(buffer + used, (int)free - 8).Clear();

            ctx->Lo <<= 3;
            buffer[56] = (byte)ctx->Lo;
            buffer[57] = (byte)(ctx->Lo >> 8);
            buffer[58] = (byte)(ctx->Lo >> 16);
            buffer[59] = (byte)(ctx->Lo >> 24);
            buffer[60] = (byte)ctx->Hi;
            buffer[61] = (byte)(ctx->Hi >> 8);
            buffer[62] = (byte)(ctx->Hi >> 16);
            buffer[63] = (byte)(ctx->Hi >> 24);

            HashBody(ctx, buffer, 64);

            var words = stackalloc uint[] { ctx->A, ctx->B, ctx->C, ctx->D };
            for (int i = 0; i < 4; i++)
            {
                digest[i * 4] = (byte)words[i];
                digest[i * 4 + 1] = (byte)(words[i] >> 8);
                digest[i * 4 + 2] = (byte)(words[i] >> 16);
                digest[i * 4 + 3] = (byte)(words[i] >> 24);
            }
        }
    }
}
