/*
 * Packs a signed 3D zone coordinate into one 48-bit Morton code by interleaving the bits of x, y
 * and z.
 */
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Unity.Collections;
using UnityEngine;

namespace LegacyDataModel.V4
{
    public static class ZoneCode
    {
        public static ulong Encode(short3 v)
        {
            return Encode(v.x, v.y, v.z);
        }

        private static ulong Encode(short vx, short vy, short vz)
        {
            // Adding 32768 maps -32768..32767 to 0..65535, so (-32768, -32768, -32768) encodes to
            // 0.
            ulong x = Part1By2((ushort)(vx + 32768));
            ulong y = Part1By2((ushort)(vy + 32768));
            ulong z = Part1By2((ushort)(vz + 32768));

            return (z << 2) + (y << 1) + x;
        }

        private static ulong Part1By2(ulong x)
        {
            // Spreads the 16 input bits so bit i lands at bit 3i, leaving two zero bits between
            // neighbours for y and z.
            x = (x ^ (x << 16)) & 0xff0000ff0000ff;
            x = (x ^ (x << 8)) & 0xf00f00f00f00f;
            x = (x ^ (x << 4)) & 0xc30c30c30c30c3;
            x = (x ^ (x << 2)) & 0x49249249249249;
            return x;
        }
    }
}
