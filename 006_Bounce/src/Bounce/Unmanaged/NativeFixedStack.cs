using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Bounce.Unmanaged
{
    /// <summary>
    /// A stack of fixed capacity in native memory, shared by every copy of this struct. The state
    /// (head, parallel ref count, length, allocator) sits at the front of the one allocation and
    /// the items follow it.
    /// </summary>
    public unsafe struct NativeFixedStack<T> where T : unmanaged
    {
        [NativeDisableUnsafePtrRestriction]
        private NativeFixedStackState* _state;

        public NativeFixedStack(int length, Allocator allocator)
        {
            var size = ItemsOffset + (long)sizeof(T) * length;
            _state = (NativeFixedStackState*)UnsafeUtility.Malloc(size, 16, allocator);
            *_state = new NativeFixedStackState(0, 0, length, allocator);
        }

        private static int ItemsOffset => (sizeof(NativeFixedStackState) + 15) & ~15;

        public bool IsCreated => _state != null;

        public void Dispose()
        {
            UnsafeUtility.Free(_state, _state->Allocator);
            _state = null;
        }
    }
}
