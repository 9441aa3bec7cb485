// Stand-in for Unity.Collections.LowLevel.Unsafe.AtomicSafetyHandle (Unity engine): plain; the stand-in containers do no safety tracking.
namespace Unity.Collections.LowLevel.Unsafe
{
    public struct AtomicSafetyHandle
    {
        public static AtomicSafetyHandle GetTempMemoryHandle() => default;

        public static AtomicSafetyHandle Create() => default;
    }
}
