/*
 * Three Burst jobs edit a fog-of-war mask stored as 16-bit rows. Each bit in a row is one tile
 * across the board width. Two jobs OR or AND a single row mask into every row of a Y/Z rectangle,
 * with the row index coming from FogOfWarMath.MaskIndexYZ. The third job ANDs a whole update mask
 * into the fog mask and increments a shared counter when any bit changed. Callers chain the jobs
 * through JobHandles so that writes to the same mask never overlap.
 */
using System.Runtime.CompilerServices;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;

namespace DataModel.FogOfWarJobs
{
    [BurstCompile]
    public struct ApplyFogRowsUsingOr : IJob
    {
        private NativeArray<ushort> _fowMask;
        private ushort _rowMask;  // Each mask row is a uint16, which has 16 bits, which is enough for the board width of 16 tiles
        private int _localMinY, _localMaxY, _localMinZ, _localMaxZ;

        public static ApplyFogRowsUsingOr Create(NativeArray<ushort> fowMask, ushort rowMask,
            int localMinY, int localMaxY, int localMinZ, int localMaxZ)
        {
            return new ApplyFogRowsUsingOr{
                _fowMask = fowMask,
                _rowMask = rowMask,
                _localMinY = localMinY,
                _localMaxY = localMaxY,
                _localMinZ = localMinZ,
                _localMaxZ = localMaxZ
            };
        }

        public void Execute()
        {
            // Both ranges are half-open, so min equal to max touches no rows. For example, Y 2..4
            // and Z 0..3 updates 2×3 = 6 rows.
            for (var y = _localMinY; y < _localMaxY; y++)
            {
                for (var z = _localMinZ; z < _localMaxZ; z++)
                {
                    var index = FogOfWarMath.MaskIndexYZ(y, z);
                    // OR only sets bits. For example, row 0x0100 with rowMask 0x0003 becomes
                    // 0x0103, and bits that are already set stay set.
                    _fowMask[index] = (ushort) (_fowMask[index] | _rowMask);
                }
            }
        }
    }
    
    [BurstCompile]
    public struct ApplyFogRowsUsingAnd2 : IJob
    {
        private NativeArray<ushort> _fowMask;
        private ushort _rowMask;  // Each mask row is a uint16, which has 16 bits, which is enough for the board width of 16 tiles
        private int _localMinY, _localMaxY, _localMinZ, _localMaxZ;

        public static ApplyFogRowsUsingAnd2 Create(NativeArray<ushort> fowMask, ushort rowMask,
            int localMinY, int localMaxY, int localMinZ, int localMaxZ)
        {
            return new ApplyFogRowsUsingAnd2{
                _fowMask = fowMask,
                _rowMask = rowMask,
                _localMinY = localMinY,
                _localMaxY = localMaxY,
                _localMinZ = localMinZ,
                _localMaxZ = localMaxZ
            };
        }

        public void Execute()
        {
            for (var y = _localMinY; y < _localMaxY; y++)
            {
                for (var z = _localMinZ; z < _localMaxZ; z++)
                {
                    var index = FogOfWarMath.MaskIndexYZ(y, z);
                    // AND only clears bits: any bit missing from rowMask is cleared. For example,
                    // row 0x0103 with rowMask 0xFFF0 becomes 0x0100.
                    _fowMask[index] = (ushort) (_fowMask[index] & _rowMask);
                }
            }
        }
    }

    [BurstCompile]
    public struct ApplyFogMaskUsingAnd : IJob
    {
        private NativeArray<ushort> _fowMask;
        private NativeArray<ushort> _updateMask;
        private NativeSharedInt _zoneFogUpdateCounter;

        public static ApplyFogMaskUsingAnd Create(NativeArray<ushort> fowMask, NativeArray<ushort> updateMask, NativeSharedInt zoneFogUpdateCounter)
        {
            return new ApplyFogMaskUsingAnd{
                _fowMask = fowMask,
                _updateMask = updateMask,
                _zoneFogUpdateCounter = zoneFogUpdateCounter
            };
        }

        public void Execute()
        {
            // Reinterpreting with a source element size of 2 views each pair of ushort rows as one
            // int. This halves the loop count and ANDs two rows per step.
            var i32 = _fowMask.Reinterpret<int>(2);
            var u32 = _updateMask.Reinterpret<int>(2);
            var changed = false;
            for (int i = 0; i < 128; i++) // _fowMask is 256 long, i32 is 128 long
            {
                var dest32 = i32[i];
                var newDest32 = dest32 & u32[i];
                // The old and new values are compared before the store, so the change flag records
                // whether any bit was actually cleared.
                changed |= dest32 != newDest32;
                i32[i] = newDest32;
            }
            // However many rows changed, the counter is incremented at most once per run, and not
            // at all when the AND left the mask unchanged.
            if(changed)
                _zoneFogUpdateCounter.Increment();
        }
    }
}
