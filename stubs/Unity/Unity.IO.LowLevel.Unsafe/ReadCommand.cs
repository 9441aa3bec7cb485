// Stand-in for Unity.IO.LowLevel.Unsafe.ReadCommand (engine async file IO): plain; one read of Size bytes at Offset into Buffer.
namespace Unity.IO.LowLevel.Unsafe
{
    public unsafe struct ReadCommand
    {
        public void* Buffer;
        public long Offset;
        public long Size;
    }
}
