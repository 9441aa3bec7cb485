// Stand-in for Unity.Collections.LowLevel.Unsafe.NativeSliceUnsafeUtility (Unity engine): real pointers to a NativeSlice's first element.
namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeSliceUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeSlice<T> nativeSlice) where T : struct => nativeSlice.m_Buffer;

        public static void* GetUnsafeReadOnlyPtr<T>(this NativeSlice<T> nativeSlice) where T : struct => nativeSlice.m_Buffer;
    }
}
