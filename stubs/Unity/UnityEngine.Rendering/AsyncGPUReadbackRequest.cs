// Stand-in for UnityEngine.Rendering.AsyncGPUReadbackRequest (engine rendering): a finished readback holding a copy of the buffer's bytes; a default one is not done.
using System;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        readonly byte[] m_Data;

        internal AsyncGPUReadbackRequest(byte[] source)
        {
            // Pinned, so the NativeArray views that GetData gives stay valid while the request is held.
            m_Data = GC.AllocateUninitializedArray<byte>(source?.Length ?? 0, pinned: true);
            source?.CopyTo(m_Data, 0);
        }

        public bool done => m_Data != null;

        /// <summary>A disposed buffer gives an error.</summary>
        public bool hasError => m_Data == null || m_Data.Length == 0;

        public unsafe NativeArray<T> GetData<T>() where T : struct
        {
            fixed (byte* p = m_Data)
                return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(p, m_Data.Length / UnsafeUtility.SizeOf<T>(), Allocator.None);
        }
    }
}
