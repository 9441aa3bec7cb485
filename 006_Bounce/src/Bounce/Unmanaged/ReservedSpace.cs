using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Bounce.Unmanaged
{
    /// <summary>
    /// sizeof(T) bytes already appended to a byte list at a known position, to be filled in later
    /// (e.g. a count only known once the items after it are written).
    /// </summary>
    public struct ReservedSpace<T> where T : unmanaged
    {
        private NativeList<byte> _dst;
        private readonly int _bytePos;

        public ReservedSpace(NativeList<byte> dst, int bytePos)
        {
            _dst = dst;
            _bytePos = bytePos;
        }

        /// <summary>
        /// The list's buffer is looked up at the time of the call, so it is right even after the
        /// list has grown.
        /// </summary>
        public unsafe void SetValue(T value)
        {
            *(T*)((byte*)_dst.GetUnsafePtr() + _bytePos) = value;
        }
    }
}
