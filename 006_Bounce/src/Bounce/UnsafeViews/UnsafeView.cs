using System;
using Unity.Collections.LowLevel.Unsafe;

namespace Bounce.UnsafeViews
{
    /// <summary>
    /// A pointer to one T that someone else owns. Copies point at the same T; the view neither
    /// allocates nor frees, and default is a null view.
    /// </summary>
    public readonly unsafe struct UnsafeView<T> where T : unmanaged
    {
        [NativeDisableUnsafePtrRestriction]
        private readonly T* _ptr;

        public UnsafeView(T* ptr)
        {
            _ptr = ptr;
        }

        public static UnsafeView<T> UnsafeCreateFromPtr(IntPtr ptr) => new UnsafeView<T>((T*)ptr);

        public static UnsafeView<T> UnsafeCreateFromPtr(void* ptr) => new UnsafeView<T>((T*)ptr);

        public bool IsCreated => _ptr != null;

        public ref T Value => ref *_ptr;

        public void* GetUnsafePtr() => _ptr;
    }
}
