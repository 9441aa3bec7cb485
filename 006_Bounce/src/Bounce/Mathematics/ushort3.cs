/*
 * Defines a three-component vector of 16-bit unsigned integers for use alongside Unity.Mathematics
 * types, with componentwise arithmetic, comparisons and conversions to and from uint3 and int3.
 * Arithmetic widens operands to int and casts back to ushort, so results wrap modulo 65536 rather
 * than throwing. Equals and CompareTo give one answer for the whole vector. The ==, !=, <, >, <=
 * and >= operators give one bool per component, so whole-vector tests must call Equals or reduce
 * the bool3, for example with math.all.
 */
namespace Bounce.Mathematics
{
    using System;
    using System.Runtime.CompilerServices;
    using Unity.Burst;
    using Unity.Mathematics;
    using UnityEngine;

    public struct ushort3
        : IComparable, IComparable<ushort3>, IEquatable<ushort3>
    {
        /// <summary>
        /// The three fields are the whole state and none is a reference, so the struct is
        /// blittable.
        /// </summary>
        public ushort x;
        public ushort y;
        public ushort z;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort3(ushort xs, ushort ys, ushort zs)
        {
            x = xs;
            y = ys;
            z = zs;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort3(ushort v)
        {
            x = v;
            y = v;
            z = v;
        }

        /// <summary>
        /// Each component keeps only its low 16 bits, so 70000 becomes 4464.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort3(uint3 v)
        {
            x = (ushort)v.x;
            y = (ushort)v.y;
            z = (ushort)v.z;
        }

        /// <summary>
        /// The ushort components are widened to long before multiplying, as three squares of up to
        /// 65535 overflow an int. For example, (3, 4, 0) gives 25, and magnitude gives 5.
        /// </summary>
        public readonly long sqrMagnitude => (long)x * x + (long)y * y + (long)z * z;
        public readonly float magnitude => Mathf.Sqrt(sqrMagnitude);

        /// <summary>
        /// Calls to this method are removed from Burst-compiled code, so the type test on a boxed
        /// object only runs in managed code.
        /// </summary>
        [BurstDiscard]
        public override bool Equals(object other)
        {
            if (other is ushort3 t)
                return Equals(t);
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Equals(ushort3 other)
        {
            return x == other.x && y == other.y && z == other.z;
        }

        /// <summary>
        /// Starts from 23 * 31 = 713 and folds in each component with a factor of 31, so (1, 2, 3)
        /// gives 686219. With every component at 65535 the result is about 66 million, well inside
        /// int.
        /// </summary>
        public override readonly int GetHashCode()
        {
            return (((23 * 31) + x) * 31 + y) * 31 + z;
        }

        /// <summary>
        /// Orders lexicographically: x decides first, then y, then z, so (1, 9, 9) sorts before (2,
        /// 0, 0). The result is only ever -1, 0 or 1.
        /// </summary>
        public readonly int CompareTo(ushort3 other)
        {
            var xx = x;
            var yy = y;
            var zz = z;
            var otherx = other.x;
            var othery = other.y;
            var otherz = other.z;
            if (xx != otherx)
                return xx < otherx ? -1 : 1;
            if (yy != othery)
                return yy < othery ? -1 : 1;
            if (zz != otherz)
                return zz < otherz ? -1 : 1;
            return 0;
        }

        /// <summary>
        /// A null argument counts as smaller than any ushort3, and any other non-ushort3 throws
        /// ArgumentException.
        /// </summary>
        public readonly int CompareTo(object obj)
        {
            if (obj == null) return 1;
            if (!(obj is ushort3)) throw new ArgumentException("object has to be a ushort3");

            ushort3 other = (ushort3)(obj);

            return CompareTo(other);
        }

        /// <summary>
        /// Multiplies in place, unlike operator *, which returns a new value. Each product is
        /// truncated to 16 bits, so 300 * 300 leaves 24464.
        /// </summary>
        public void Scale(ushort3 scale)
        {
            x *= scale.x;
            y *= scale.y;
            z *= scale.z;
        }

        public void Set(ushort xs, ushort ys, ushort zs)
        {
            x = xs;
            y = ys;
            z = zs;
        }

        /// <summary>
        /// Formats as {x, y, z}, for example {1, 2, 3}.
        /// </summary>
        public override readonly string ToString()
        {
            return "{" + x.ToString() + ", "
                + y.ToString() + ", "
                + z.ToString() + "}";
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort3 operator +(ushort3 a, ushort3 b)
        {
            return new ushort3((ushort)(a.x + b.x), (ushort)(a.y + b.y), (ushort)(a.z + b.z));
        }

        /// <summary>
        /// Subtraction wraps below zero, so (0, 5, 5) - (1, 1, 1) gives (65535, 4, 4).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort3 operator -(ushort3 a, ushort3 b)
        {
            return new ushort3((ushort)(a.x - b.x), (ushort)(a.y - b.y), (ushort)(a.z - b.z));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort3 operator +(ushort3 a, ushort b)
        {
            return new ushort3((ushort)(a.x + b), (ushort)(a.y + b), (ushort)(a.z + b));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort3 operator -(ushort3 a, ushort b)
        {
            return new ushort3((ushort)(a.x - b), (ushort)(a.y - b), (ushort)(a.z - b));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort3 operator *(ushort3 a, ushort b)
        {
            return new ushort3((ushort)(a.x * b), (ushort)(a.y * b), (ushort)(a.z * b));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort3 operator *(ushort3 a, ushort3 b)
        {
            return new ushort3((ushort)(a.x * b.x), (ushort)(a.y * b.y), (ushort)(a.z * b.z));
        }

        /// <summary>
        /// Integer division truncates toward zero, and a zero divisor in any component throws
        /// DivideByZeroException.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort3 operator /(ushort3 a, ushort b)
        {
            return new ushort3((ushort)(a.x / b), (ushort)(a.y / b), (ushort)(a.z / b));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort3 operator /(ushort3 a, ushort3 b)
        {
            return new ushort3((ushort)(a.x / b.x), (ushort)(a.y / b.y), (ushort)(a.z / b.z));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort3 operator %(ushort3 a, ushort3 b)
        {
            return new ushort3((ushort)(a.x % b.x), (ushort)(a.y % b.y), (ushort)(a.z % b.z));
        }

        /// <summary>
        /// The remainder is computed in int. Each component is non-negative, so the result is
        /// non-negative even for a negative b: 7 % -3 gives 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ushort3 operator %(ushort3 a, int b)
        {
            return new ushort3((ushort)(a.x % b), (ushort)(a.y % b), (ushort)(a.z % b));
        }

        /// <summary>
        /// Compares per component and returns bool3, so (1, 2, 3) == (1, 0, 3) gives (true, false,
        /// true) rather than a single false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool3 operator ==(ushort3 a, ushort3 b)
        {
            return new bool3(a.x == b.x, a.y == b.y, a.z == b.z);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool3 operator !=(ushort3 a, ushort3 b)
        {
            return new bool3(a.x != b.x, a.y != b.y, a.z != b.z);
        }

        /// <summary>
        /// Explicit because it keeps only the low 16 bits of each component, as the uint3
        /// constructor does.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator ushort3(uint3 v)
        {
            return new ushort3((ushort)v.x, (ushort)v.y, (ushort)v.z);
        }

        /// <summary>
        /// Implicit because every ushort value fits in both int and uint, so widening loses
        /// nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator int3(ushort3 a)
        {
            return new int3(a.x, a.y, a.z);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator uint3(ushort3 a)
        {
            return new uint3(a.x, a.y, a.z);
        }

        /// <summary>
        /// These are per component like ==, so a &gt;= b is all true only when every component of a
        /// is at least that of b. This is a partial order, unlike CompareTo.
        /// </summary>
        public static bool3 operator >=(ushort3 a, ushort3 b)
        {
            return new bool3(a.x >= b.x, a.y >= b.y, a.z >= b.z);
        }

        public static bool3 operator <=(ushort3 a, ushort3 b)
        {
            return new bool3(a.x <= b.x, a.y <= b.y, a.z <= b.z);
        }

        public static bool3 operator >(ushort3 a, ushort3 b)
        {
            return new bool3(a.x > b.x, a.y > b.y, a.z > b.z);
        }

        public static bool3 operator <(ushort3 a, ushort3 b)
        {
            return new bool3(a.x < b.x, a.y < b.y, a.z < b.z);
        }

        /// <summary>
        /// Computed once when the type is initialized. With three 2-byte fields the struct is 6
        /// bytes, which gives 48. Using sizeof on a struct type needs an unsafe context.
        /// </summary>
        public readonly static unsafe int BITSIZE = sizeof(ushort3) * 8;
    }
}
