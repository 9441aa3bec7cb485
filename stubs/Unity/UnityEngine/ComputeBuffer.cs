// Stand-in for UnityEngine.ComputeBuffer (engine rendering): plain; keeps its count * stride bytes in
// pinned memory and copies uploads into them, checking the ranges as the engine does. Nothing reads it on a GPU.
using System;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace UnityEngine
{
    public sealed class ComputeBuffer : IDisposable
    {
        byte[] m_Data;

        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            if (count <= 0) throw new ArgumentException("Attempting to create a zero length compute buffer", nameof(count));
            if (stride <= 0) throw new ArgumentException("Attempting to create a compute buffer with a zero stride", nameof(stride));
            this.count = count;
            this.stride = stride;
            m_Data = GC.AllocateArray<byte>(checked(count * stride), pinned: true);
        }

        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default)
        {
        }

        public int count { get; }

        /// <summary>The buffer's bytes, for AsyncGPUReadback.</summary>
        internal byte[] data => m_Data;

        readonly int stride;

        /// <summary>Where the buffer's bytes lie (they do not move); zero once released.</summary>
        public IntPtr GetNativeBufferPtr() => m_Data == null ? IntPtr.Zero : System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(m_Data, 0);

        public void SetData<T>(NativeArray<T> data) where T : struct => SetData(data, 0, 0, data.Length);

        /// <summary>
        /// Copies count elements from data[nativeBufferStartIndex] to this buffer at
        /// computeBufferStartIndex; a range outside either one throws.
        /// </summary>
        public unsafe void SetData<T>(NativeArray<T> data, int nativeBufferStartIndex, int computeBufferStartIndex, int count) where T : struct
        {
            if (m_Data == null) throw new ObjectDisposedException(nameof(ComputeBuffer));
            int size = UnsafeUtility.SizeOf<T>();
            if (size != stride) throw new ArgumentException($"SetData(): stride of the data ({size}) and the buffer ({stride}) differ");
            if (count < 0 || nativeBufferStartIndex < 0 || computeBufferStartIndex < 0
                || nativeBufferStartIndex + count > data.Length || computeBufferStartIndex + count > this.count)
                throw new ArgumentOutOfRangeException(nameof(count),
                    $"Bad indices/count arguments (nativeBufferStartIndex:{nativeBufferStartIndex} computeBufferStartIndex:{computeBufferStartIndex} count:{count})");
            if (count == 0) return;
            byte* src = (byte*)data.GetUnsafeReadOnlyPtr() + (long)nativeBufferStartIndex * size;
            fixed (byte* dst = &m_Data[(long)computeBufferStartIndex * size])
            {
                Buffer.MemoryCopy(src, dst, (long)count * size, (long)count * size);
            }
        }

        public void Dispose()
        {
            m_Data = null;
        }

        public void Release() => Dispose();
    }
}
