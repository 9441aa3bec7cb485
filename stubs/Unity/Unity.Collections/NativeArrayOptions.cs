// Stand-in for Unity.Collections.NativeArrayOptions (Unity.Collections): whether new native memory is zeroed.
namespace Unity.Collections
{
    public enum NativeArrayOptions
    {
        UninitializedMemory = 0,
        ClearMemory = 1,
    }
}
