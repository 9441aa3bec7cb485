/*
 * Opaque 32-byte value block made of two sequential uint4 fields.
 */
using System.Runtime.InteropServices;
using Unity.Mathematics;

namespace Bounce.Unmanaged
{
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    public struct Bytes32
    {
        uint4 _dataA;
        uint4 _dataB;
    }
}
