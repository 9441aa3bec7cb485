using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Bounce.Mathematics
{
    /// <summary>
    /// A 4x byte vector; the four-component sibling of byte3, returned by its xxxx/xyzx/... swizzles.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct byte4
    {
        public byte x;
        public byte y;
        public byte z;
        public byte w;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte4(byte xs, byte ys, byte zs, byte ws)
        {
            x = xs;
            y = ys;
            z = zs;
            w = ws;
        }
    }
}
