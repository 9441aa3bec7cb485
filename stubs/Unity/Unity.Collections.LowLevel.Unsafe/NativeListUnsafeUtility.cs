// Stand-in for Unity.Collections.LowLevel.Unsafe.NativeListUnsafeUtility (Unity.Collections): real pointers to a NativeList's elements.
namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeListUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeList<T> list) where T : unmanaged => list.m_ListData->Ptr;

        public static void* GetUnsafeReadOnlyPtr<T>(this NativeList<T> list) where T : unmanaged => list.m_ListData->Ptr;
    }
}
