// Stand-in for Unity.IO.LowLevel.Unsafe.ReadStatus (engine async file IO): plain enum.
namespace Unity.IO.LowLevel.Unsafe
{
    public enum ReadStatus
    {
        Complete = 0,
        InProgress = 1,
        Failed = 2,
    }
}
