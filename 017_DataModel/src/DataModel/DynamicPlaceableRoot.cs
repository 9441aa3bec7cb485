using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace DataModel
{
    /** We need this here to be accessible to burst. It is copied into PlaceableLayout. */
    [BurstCompile]
    public readonly struct DynamicPlaceableRoot
    {
        /// <summary>
        /// The low 48 bits of a pointer; the top 16 bits carry the length.
        /// </summary>
        private const ulong POINTER_MASK = 0x0000_FFFF_FFFF_FFFF;

        public readonly ref struct ReadonlyView
        {
            private readonly unsafe Placeable* _ptr;
            public readonly int Length;

            public ref Placeable this[int index]
            {
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                get { unsafe { return ref UnsafeUtility.AsRef<Placeable>(_ptr + index); } }
            }
            
            internal unsafe ReadonlyView(Placeable* ptr, int length)
            {
                _ptr = ptr;
                Length = length;
            }
            
        }
        /** Store the length of the array in the top 16 bits and the pointer to the start in the bottom 48 bits. */
        private readonly ulong _packed;
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe DynamicPlaceableRoot(Placeable* layoutStartPtr, ushort length)
        {
            // Only 48 bits of the address are stored; GetAssets restores the upper bits from bit
            // 47.
            ulong addr = (ulong) layoutStartPtr;
            addr &= POINTER_MASK;
            // Length is at most 65535, the ushort range.
            addr |= ((ulong) length) << 48;
            _packed = addr;
        }

        /** IMPORTANT: This view is only valid while the JobHandle of the DynamicByteLayout's active arena is active and hasn't completed. */
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe ReadonlyView GetAssets()
        {
            var len = (int) (_packed >> 48);
            // Shifting left then right as signed copies bit 47 into the top 16 bits, rebuilding
            // the full pointer.
            var ptr = (Placeable*) (((long) (_packed << 16)) >> 16); // Sign extended shift-right on the pointer value
            return new ReadonlyView(ptr, len);
        }
    }
}
