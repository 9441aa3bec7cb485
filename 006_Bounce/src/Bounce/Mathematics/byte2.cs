using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Bounce.Mathematics
{
    /// <summary>
    /// A 2x byte vector; the two-component sibling of byte3, returned by its xy/yz/... swizzles.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 2)]
    public struct byte2
    {
        public byte x;
        public byte y;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte2(byte xs, byte ys)
        {
            x = xs;
            y = ys;
        }
    }
}
