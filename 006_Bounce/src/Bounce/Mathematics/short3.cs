/*
 * A three-component short vector with subtraction, scalar add and subtract, component-wise
 * equality and hashing, and conversions to int3 and float3. C# promotes short operands to int, so
 * each result is computed in int and narrowed back by a cast. In the default unchecked context
 * that cast keeps the low 16 bits.
 */
namespace Bounce.Mathematics
{
    using System;
    using System.Runtime.CompilerServices;
    using Unity.Mathematics;

    /// <summary>
    /// A 3x short vector. Like ushort3, arithmetic casts each result back to short, so differences
    /// wrap modulo 65536 instead of throwing.
    /// </summary>
    public struct short3 : IEquatable<short3>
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
            // Example: a.x = -32768 and b.x = 1 give -32769 in int, and the cast wraps it to
            // 32767.
            return new short3((short)(a.x - b.x), (short)(a.y - b.y), (short)(a.z - b.z));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short3 operator +(short3 a, short b)
        {
            // The scalar goes to all three components, so (1, 2, 3) + 2 is (3, 4, 5).
            return new short3((short)(a.x + b), (short)(a.y + b), (short)(a.z + b));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short3 operator -(short3 a, short b)
        {
            return new short3((short)(a.x - b), (short)(a.y - b), (short)(a.z - b));
        }

        public override bool Equals(object other)
        {
            // Null or any other type compares unequal rather than throwing.
            if (other is short3 t)
                return Equals(t);
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Equals(short3 other)
        {
            return x == other.x && y == other.y && z == other.z;
        }

        public static bool operator ==(short3 a, short3 b) => a.Equals(b);

        public static bool operator !=(short3 a, short3 b) => !a.Equals(b);

        public override readonly int GetHashCode()
        {
            // Int overflow wraps in the default unchecked context; (1, 2, 3) hashes to ((713 + 1)
            // * 31 + 2) * 31 + 3 = 686219.
            return (((23 * 31) + x) * 31 + y) * 31 + z;
        }

        public override readonly string ToString()
        {
            return "{" + x.ToString() + ", "
                + y.ToString() + ", "
                + z.ToString() + "}";
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator int3(short3 a)
        {
            return new int3(a.x, a.y, a.z);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator float3(short3 a)
        {
            return new float3(a.x, a.y, a.z);
        }
    }
}
