/*
 * Fixed 16-byte index header with explicit field offsets matching the file bytes. The constructor
 * always writes its own MAGIC_NUMBER, distinct from the file header's, so the two blocks can be
 * told apart. The version, entry count and offset to the next index are readonly and stored as
 * given.
 */
using System.Runtime.InteropServices;

namespace BounceData.Package
{
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public readonly struct IndexHeader
    {
        public const uint MAGIC_NUMBER = 0xD1CE_5AFE;

        // offset 0
        [FieldOffset(0)]
        public readonly uint MagicNumber;

        // offset 4
        [FieldOffset(4)]
        public readonly uint IndexVersion;

        // offset 8
        [FieldOffset(8)]
        public readonly uint EntryCount;

        // offset 12
        [FieldOffset(12)]
        public readonly uint OffsetToNextIndex;

        public IndexHeader(uint indexVersion, uint entryCount, uint offsetToNextIndex)
        {
            MagicNumber = MAGIC_NUMBER;
            IndexVersion = indexVersion;
            EntryCount = entryCount;
            OffsetToNextIndex = offsetToNextIndex;
        }
    }
}
