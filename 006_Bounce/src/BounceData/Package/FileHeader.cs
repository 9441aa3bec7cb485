/*
 * Fixed 12-byte package file header whose explicit field offsets map straight onto file bytes. The
 * constructor always writes MAGIC_NUMBER, so a file whose first four bytes differ can be told
 * apart, and it stores the version and index header offset as given.
 */
using System.Runtime.InteropServices;

namespace BounceData.Package
{
    [StructLayout(LayoutKind.Explicit, Size = 12)]
    public readonly struct FileHeader
    {
        public const uint MAGIC_NUMBER = 0x7A1E_D1CE;

        // offset 0
        [FieldOffset(0)]
        public readonly uint MagicNumber;

        // offset 4
        [FieldOffset(4)]
        public readonly uint FileFormatVersion;

        // offset 8
        [FieldOffset(8)]
        public readonly uint IndexHeaderByteOffset;

        public FileHeader(uint fileFormatVersion, uint indexHeaderByteOffset)
        {
            MagicNumber = MAGIC_NUMBER;
            FileFormatVersion = fileFormatVersion;
            IndexHeaderByteOffset = indexHeaderByteOffset;
        }
    }
}
