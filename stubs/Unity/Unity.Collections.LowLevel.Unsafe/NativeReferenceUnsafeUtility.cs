// Stand-in for Unity.Collections.LowLevel.Unsafe.NativeReferenceUnsafeUtility (Unity.Collections): real pointers to a NativeReference's value.
namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeReferenceUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeReference<T> reference) where T : unmanaged => reference.m_Data;

        public static void* GetUnsafeReadOnlyPtr<T>(this NativeReference<T> reference) where T : unmanaged => reference.m_Data;
    }
}
