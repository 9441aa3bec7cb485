// Stand-in for Unity.Collections.Allocator (Unity.Collections): the allocator labels; memory itself comes from NativeMemory.
namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
    }
}
