/*
 * Holds a fixed-size stack's header: head, parallel reference count, readonly length and
 * allocator, at byte offsets 0, 4, 8 and 12. RefCountRef reaches the count through a raw pointer
 * at offset 4, so that offset must stay matched to ParallelRefCount.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Bounce.Unmanaged
{
    [StructLayout(LayoutKind.Explicit)]
    internal struct NativeFixedStackState
    {
        [FieldOffset(0)] public int Head;
        [FieldOffset(4)] public int ParallelRefCount;
        // Quick check to see if pushing would exceed the bounds. This must be readonly to allow for check!
        [FieldOffset(8)] public readonly int Length;
        [FieldOffset(12)]public readonly Allocator Allocator;

        public NativeFixedStackState(int head, int parallelRefCount, int length, Allocator allocator) {
            Head = head;
            ParallelRefCount = parallelRefCount;
            Length = length;
            Allocator = allocator;
        }

        /// <summary>
        /// Returns a ref, so callers change the count in place through the pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe ref int RefCountRef(NativeFixedStackState* state) => ref UnsafeUtility.AsRef<int>(((byte*)state)+4);
    }
}
