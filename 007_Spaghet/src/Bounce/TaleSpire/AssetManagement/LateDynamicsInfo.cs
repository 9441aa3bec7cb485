/*
 * Fixed four-byte struct holding one flag at offset zero; the remaining three bytes are padding.
 */
using System.Runtime.InteropServices;

namespace Bounce.TaleSpire.AssetManagement
{
    [StructLayout(LayoutKind.Explicit, Size = 4)]
    public struct LateDynamicsInfo
    {
        [FieldOffset(0)]
        public bool ForceDynamic;
    }
}
