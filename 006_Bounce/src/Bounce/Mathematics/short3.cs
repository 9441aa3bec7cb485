namespace Bounce.Mathematics
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// A 3x short vector. Like ushort3, arithmetic casts each result back to short, so differences
    /// wrap modulo 65536 instead of throwing.
    /// </summary>
    public struct short3
    {
        public short x;
        public short y;
        public short z;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public short3(short xs, short ys, short zs)
        {
            x = xs;
            y = ys;
            z = zs;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short3 operator -(short3 a, short3 b)
        {
            return new short3((short)(a.x - b.x), (short)(a.y - b.y), (short)(a.z - b.z));
        }
    }
}
