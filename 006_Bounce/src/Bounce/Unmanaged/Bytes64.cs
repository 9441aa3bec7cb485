/*
 * Opaque 64-byte value block of four sequential uint4 fields, with no readable members.
 */
using System.Runtime.InteropServices;
using Unity.Mathematics;

namespace Bounce.Unmanaged
{
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    public struct Bytes64
    {
        uint4 _dataA;
        uint4 _dataB;
        uint4 _dataC;
        uint4 _dataD;
    }
}
