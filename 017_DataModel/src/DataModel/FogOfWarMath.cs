/*
 * Size constants for a 16×16×16 block of cells stored one bit per cell: 4096 bits, which is 512
 * bytes, 64 ulongs, 128 uints or 256 ushorts.
 */
using Bounce.Unmanaged;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Burst.Intrinsics;

namespace DataModel
{
    public static class FogOfWarMath
    {

        public const int SIDE_LENGTH = 16;
        public const int CELL_COUNT = SIDE_LENGTH * SIDE_LENGTH * SIDE_LENGTH;
        public const int MASK_BYTE_SIZE = CELL_COUNT / 8;   // 512 bytes
        public const int MASK_ULONG_ARRAY_LENGTH = CELL_COUNT / (8 * 8); // 64 ulongs
        public const int MASK_UINT_ARRAY_LENGTH = CELL_COUNT / (8*4);    // 128 uints
        public const int MASK_USHORT_ARRAY_LENGTH = CELL_COUNT / (8*2);  // 256 ushorts


        /// <summary>
        /// Flattens a (y, z) pair with y varying fastest. For example, vy 3 and vz 2 give 35, and
        /// inputs 0–15 give 0–255.
        /// </summary>
        [BurstCompile( CompileSynchronously = true )]
        public static int MaskIndexYZ( int vy, int vz ) => vy + vz * SIDE_LENGTH;
    }
}
