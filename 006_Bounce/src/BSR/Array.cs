using System.Runtime.CompilerServices;
using Bounce.UnsafeViews;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace BSR
{
    /// <summary>
    /// An array inside a packed blob: a byte offset to the first item, counted from this struct's
    /// own address, and the item count. It only reads right where it lives in the blob (reach it
    /// by ref, never through a copy). Default (offset 0) is not valid.
    /// </summary>
    public unsafe struct Array<T> where T : unmanaged
    {
        internal int _offset;
        internal int _length;

        public int Length => _length;

        public bool IsValid => _offset != 0;

        private T* ItemsPtr => (T*)((byte*)Unsafe.AsPointer(ref this) + _offset);

        public ref T this[int index] => ref ItemsPtr[index];

        public ref T ElementRef(int index) => ref ItemsPtr[index];

        public void* GetUnsafePtr() => ItemsPtr;

        /// <summary>
        /// A NativeArray over the items in place (no copy); it must not outlive the blob.
        /// </summary>
        public NativeArray<T> AsTempArray()
        {
            var ret = NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(ItemsPtr, _length, Allocator.None);
#if ENABLE_UNITY_COLLECTIONS_CHECKS
            NativeArrayUnsafeUtility.SetAtomicSafetyHandle(ref ret, AtomicSafetyHandle.GetTempMemoryHandle());
#endif
            return ret;
        }

        /// <summary>
        /// A managed copy of the items.
        /// </summary>
        public T[] ToArray()
        {
            var result = new T[_length];
            for (var i = 0; i < _length; i++)
                result[i] = ItemsPtr[i];
            return result;
        }

        public UnsafeArrayView<T> TakeView() => new UnsafeArrayView<T>(ItemsPtr, _length);

        public UnsafeView<T> TakeView(int index) => new UnsafeView<T>(ItemsPtr + index);
    }
}
