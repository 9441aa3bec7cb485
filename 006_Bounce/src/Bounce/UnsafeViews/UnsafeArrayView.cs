using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Bounce.UnsafeViews
{
    /// <summary>
    /// A pointer and a length over Length items of T that someone else owns. Copies see the same
    /// items; the view neither allocates nor frees. It converts to a NativeArray over the same
    /// memory (no copy), e.g. for NativeArray.CopyFrom.
    /// </summary>
    public readonly unsafe struct UnsafeArrayView<T> where T : unmanaged
    {
        [NativeDisableUnsafePtrRestriction]
        private readonly T* _ptr;
        private readonly int _length;

        public UnsafeArrayView(void* ptr, int length)
        {
            _ptr = (T*)ptr;
            _length = length;
        }

        public int Length => _length;

        public ref T this[int index] => ref _ptr[index];

        public static implicit operator NativeArray<T>(UnsafeArrayView<T> view) =>
            NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(view._ptr, view._length, Allocator.None);
    }
}
