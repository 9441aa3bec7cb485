using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Bounce.Unmanaged
{
    /// <summary>
    /// One field of T inside every item of a native array: a pointer to the field in the first
    /// item, the item size as the stride, and the item count. Like NativeRefView, it neither
    /// allocates nor frees, and writes through it change the array's items.
    /// </summary>
    public readonly unsafe struct NativeRefSlice<T> where T : unmanaged
    {
        [NativeDisableUnsafePtrRestriction]
        private readonly byte* _ptr;
        private readonly int _stride;
        private readonly int _length;

        private NativeRefSlice(byte* ptr, int stride, int length)
        {
            _ptr = ptr;
            _stride = stride;
            _length = length;
        }

        public int Length => _length;

        public ref T this[int index] => ref *(T*)(_ptr + (long)index * _stride);

        /// <summary>
        /// The field that starts byteOffset bytes into each item of src; valid as long as src is.
        /// </summary>
        public static NativeRefSlice<T> Create<TSrc>(NativeArray<TSrc> src, int byteOffset) where TSrc : unmanaged
        {
            return new NativeRefSlice<T>((byte*)src.GetUnsafePtr() + byteOffset, sizeof(TSrc), src.Length);
        }
    }
}
