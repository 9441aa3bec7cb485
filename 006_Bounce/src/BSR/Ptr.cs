using System.Runtime.CompilerServices;
using Bounce.UnsafeViews;

namespace BSR
{
    /// <summary>
    /// A pointer inside a packed blob: a byte offset to the target, counted from this struct's own
    /// address, as Array keeps it. It only reads right where it lives in the blob (reach it by ref,
    /// never through a copy). Default (offset 0) is not valid.
    /// </summary>
    public unsafe struct Ptr<T> where T : unmanaged
    {
        internal int _offset;

        public bool IsValid => _offset != 0;

        private T* TargetPtr => (T*)((byte*)Unsafe.AsPointer(ref this) + _offset);

        public ref T GetValue() => ref *TargetPtr;

        public UnsafeView<T> TakeView() => new UnsafeView<T>(TargetPtr);

        /// <summary>
        /// True when the target lies inside the addresses [startPos, pastEndPos). Only the target
        /// record itself is checked; what it points to in turn is not followed.
        /// </summary>
        public bool IsInBoundsRecursive(long startPos, long pastEndPos) =>
            IsValid && (long)TargetPtr >= startPos && (long)TargetPtr + sizeof(T) <= pastEndPos;
    }
}
