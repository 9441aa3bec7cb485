// Stand-in for Unity.IO.LowLevel.Unsafe.ReadHandle (engine async file IO): plain; keeps how its reads ended.
namespace Unity.IO.LowLevel.Unsafe
{
    public struct ReadHandle
    {
        public ReadStatus Status { get; internal set; }
    }
}
