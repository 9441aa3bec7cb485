/*
 * Converts signed 16-bit 3D positions to a 64-bit Morton code and back. Encode shifts each
 * component into the unsigned range and spreads its bits to every third position, with x at bit 0,
 * y at bit 1 and z at bit 2. Decode reverses this. A code uses at most bits 0–47.
 */
using System;
using System.Runtime.CompilerServices;
using Bounce.Mathematics;
using UnityEngine;

namespace DataModel
{
    /*** The layout is Z order, which implies there's some back and forth as we look at spots around a position. */
    public static class ZoneCode
    {
        public static ulong Encode(short3 v)
        {
            return Encode(v.x, v.y, v.z);
        }

        // Will be the same as zero-code when x = y = z = Int16.MinValue;
        public static ulong Encode(short vx, short vy, short vz)
        {
            // Subtracting MinValue maps -32768 to 0, 0 to 32768, and 32767 to 65535, which keeps
            // the sort order of each component.
            ushort x = (ushort) unchecked(vx - Int16.MinValue);
            ushort y = (ushort) unchecked(vy - Int16.MinValue);
            ushort z = (ushort) unchecked(vz - Int16.MinValue);

            var bx = Part1By2(x);
            var by = Part1By2(y);
            var bz = Part1By2(z);
            // For example, (0,0,0) becomes 32768 in each component. Bit 15 then lands at bits 45,
            // 46 and 47, giving 0x0000_E000_0000_0000.
            return (bz << 2) | (by << 1) | bx;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short3 Decode(ulong code)
        {
            var x = Compact1By2(code);
            var y = Compact1By2(code >> 1);
            var z = Compact1By2(code >> 2);
            var sx = (short) unchecked(x + Int16.MinValue);
            var sy = (short) unchecked(y + Int16.MinValue);
            var sz = (short) unchecked(z + Int16.MinValue);
            return new short3(sx, sy, sz);
        }

        public static ulong GetNonCollidingCode(ushort id)
        {
            // A nonzero id occupies bits 48–63, above the highest bit Encode can set, so it never
            // equals an encoded position.
            return ((ulong) id) << 48;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static ulong Part1By2(ushort x)
        {
            const ulong MASK_16 = 0x00FF_0000_FF00_00FF;
            const ulong MASK_8  = 0x000F_00F0_0F00_F00F;
            const ulong MASK_4  = 0x00C3_0C30_C30C_30C3;
            const ulong MASK_2  = 0x0049_2492_4924_9249;
            
            // Spreads bit i of the 16-bit input to bit 3*i by repeated shift-and-mask steps. The
            // highest result bit is 45.
            var x64 = x ^ (((ulong) x) << 16);
            x64 &= MASK_16;
            x64 =  (x64 ^ (x64 << 8)) & MASK_8;
            x64 =  (x64 ^ (x64 << 4)) & MASK_4;
            x64 =  (x64 ^ (x64 << 2)) & MASK_2;
            return x64;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int Compact1By2(ulong x)
        {
            // Gathers every third bit, starting at bit 0, back into a contiguous 16-bit value, the
            // inverse of Part1By2.
            x &= 0x0049_2492_4924_9249;
            x =  (x ^ (x >> 2)) & 0x00C3_0C30_C30C_30C3;
            x =  (x ^ (x >> 4)) & 0x000F_00F0_0F00_F00F;
            x =  (x ^ (x >> 8)) & 0x00FF_0000_FF00_00FF;
            x =  (x ^ (x >> 16)) & 0x0000_0000_0000_ffff;
            return (int) x;
        }
    }
}
