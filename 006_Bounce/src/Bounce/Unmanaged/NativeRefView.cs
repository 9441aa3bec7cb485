using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Bounce.Unmanaged
{
    /// <summary>
    /// A pointer and a length over items of T owned by some native collection; copies see the same
    /// items, and the view neither allocates nor frees.
    /// </summary>
    public readonly unsafe struct NativeRefView<T> where T : unmanaged
    {
        [NativeDisableUnsafePtrRestriction]
        private readonly T* _ptr;
        private readonly int _length;

        public NativeRefView(T* ptr, int length)
        {
            _ptr = ptr;
            _length = length;
        }

        public int Length => _length;

        public ref T this[int index] => ref _ptr[index];

        public ref T ElementRef(int index) => ref _ptr[index];

        public T* GetUnsafePtr() => _ptr;

        /// <summary>
        /// A view of the array's items; it is valid as long as the array is.
        /// </summary>
        public static implicit operator NativeRefView<T>(NativeArray<T> array)
        {
            return new NativeRefView<T>((T*)array.GetUnsafePtr(), array.Length);
        }
    }
}
