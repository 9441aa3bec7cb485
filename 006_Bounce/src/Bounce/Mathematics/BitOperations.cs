/*
 * Counts trailing and leading zero bits of a 64-bit value with shifts, masks, a multiply and a
 * table lookup, without loops.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using Unity.Mathematics;

namespace Bounce.Mathematics
{
    public static class BitOperations
    {
        //
        // For info about the multiplication: https://en.wikipedia.org/wiki/De_Bruijn_sequence
        //
        private const ulong DeBruijnSequence = 0x037E84A99DAE458F;

        private static readonly int[] MultiplyDeBruijnBitPosition =
        {
            00, 01, 17, 02, 18, 50, 03, 57,
            47, 19, 22, 51, 29, 04, 33, 58,
            15, 48, 20, 27, 25, 23, 52, 41,
            54, 30, 38, 05, 43, 34, 59, 08,
            63, 16, 49, 56, 46, 21, 28, 32,
            14, 26, 24, 40, 53, 37, 42, 07,
            62, 55, 45, 31, 13, 39, 36, 06,
            61, 44, 12, 35, 60, 11, 10, 09,
        };
        
        /// <summary>
        /// b &amp; -b keeps only the lowest set bit, and the top 6 bits of its product with the
        /// constant index the 64-entry table. For b = 0 the first entry is returned.
        /// </summary>
        public static int TrailingZeroCount(ulong b) => MultiplyDeBruijnBitPosition[((ulong)((long)b & -(long)b) * DeBruijnSequence) >> 58];

        public static int LeadingZeroCount(ulong x)
        {
            // Smearing copies the highest set bit into every lower bit, and a popcount follows.
            // For example, 0x10 smears to 0x1F, counts 5 and returns 59, while 0 returns 64.
            x |= (x >> 1);
            x |= (x >> 2);
            x |= (x >> 4);
            x |= (x >> 8);
            x |= (x >> 16);
            x |= (x >> 32);

            x -= (x >> 1) & 0x5555555555555555;
            x = ((x >> 2) & 0x3333333333333333) + (x & 0x3333333333333333);
            x = (((x >> 4) + x) & 0x0f0f0f0f0f0f0f0f);
            x += x >> 8;
            x += x >> 16;
            x += x >> 32;

            return 64 - (int) (x & 0x7f);
        }
    }
}
