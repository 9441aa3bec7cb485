// Stand-in for PhysicsBlobReference<T> (the project's Unity.Physics build): owns a block of native memory holding a collider blob; real allocation, access and freeing.
using System;
using System.Runtime.InteropServices;

namespace Unity.Physics
{
    public unsafe struct PhysicsBlobReference<T> : IEquatable<PhysicsBlobReference<T>> where T : unmanaged
    {
        internal void* m_Ptr;

        public bool IsCreated => m_Ptr != null;

        public ref T Value => ref System.Runtime.CompilerServices.Unsafe.AsRef<T>(m_Ptr);

        public void* GetUnsafePtr() => m_Ptr;

        /// <summary>Frees the blob; a reference that holds none frees nothing.</summary>
        public void Dispose()
        {
            if (m_Ptr == null) return;
            NativeMemory.AlignedFree(m_Ptr);
            m_Ptr = null;
        }

        /// <summary>Zeroed, 16-byte aligned block of the given size.</summary>
        internal static PhysicsBlobReference<T> Allocate(int size)
        {
            var ptr = NativeMemory.AlignedAlloc((nuint)size, 16);
            NativeMemory.Clear(ptr, (nuint)size);
            return new PhysicsBlobReference<T> { m_Ptr = ptr };
        }

        public bool Equals(PhysicsBlobReference<T> other) => m_Ptr == other.m_Ptr;
        public override bool Equals(object obj) => obj is PhysicsBlobReference<T> other && Equals(other);
        public override int GetHashCode() => ((IntPtr)m_Ptr).GetHashCode();
    }
}
