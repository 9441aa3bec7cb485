using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Burst;
using Unity.Mathematics;
using static Unity.Mathematics.math;

namespace Bounce.Mathematics
{
    /// <summary>
    /// A 3x byte vector.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 3)]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public struct byte3 : IComparable, IComparable<byte3>, IEquatable<byte3>
    {
        /// <summary>
        /// The x component.
        /// </summary>
        public byte x;
        /// <summary>
        /// The y component.
        /// </summary>
        public byte y;
        /// <summary>
        /// The z component.
        /// </summary>
        public byte z;
        /// <summary>
        /// byte3 constructor.
        /// </summary>
        /// <param name="xs">byte x component.</param>
        /// <param name="ys">byte y component.</param>
        /// <param name="zs">byte z component.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte3(byte xs, byte ys, byte zs)
        {
            // Every arithmetic and bitwise operator in this struct narrows its int result with a
            // (byte) cast before calling this constructor. In the default unchecked context that
            // wraps modulo 256: 200 + 100 gives 44, 3 - 5 gives 254 and 16 * 16 gives 0. The
            // explicit int3 and short3 casts work the same way, keeping only the low 8 bits, so
            // 300 becomes 44 and -1 becomes 255. A zero divisor component in / or % throws
            // DivideByZeroException.
            x = xs;
            y = ys;
            z = zs;
        }
        /// <summary>
        /// byte3 constructor.
        /// </summary>
        /// <param name="xy">xy byte2 vector.</param>
        /// <param name="zz">byte z component.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte3(byte2 xy, byte zz)
        {
            // Sequential layout with Size = 3 puts x, y and z in declaration order in exactly
            // three bytes with no padding, so reordering or adding fields changes the binary
            // layout of the type.
            x = xy.x;
            y = xy.y;
            z = zz;
        }
        /// <summary>
        /// byte3 constructor.
        /// </summary>
        /// <param name="xx">byte x component.</param>
        /// <param name="yz">yz byte2 vector.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte3(byte xx, byte2 yz)
        {
            // The byte2 supplies the last two components in order: its x becomes y and its y
            // becomes z. For xx = 1 and yz = (7, 9) the result is (1, 7, 9), which is the layout
            // the yz swizzle reads back.
            x = xx;
            y = yz.x;
            z = yz.y;
        }
        /// <summary>
        /// Initializes and returns an instance of byte3 type, whose component x, y and z are set to the value of v.
        /// </summary>
        /// <param name="v">Value to set x, y and z components to.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte3(byte v)
        {
            // Broadcasting one value gives the same results as the byte-scalar operator overloads,
            // so a + new byte3(b) equals a + b, wraparound included.
            x = v;
            y = v;
            z = v;
        }
        /// <summary>
        /// Converts a float3 vector to an byte3 vector by rounding each component of the original vector to the nearest byte value.
        /// </summary>
        /// <param name="v">Vector used to create the new byte3 type.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte3(float3 v)
        {
            // Convert.ToByte rounds to the nearest integer with ties to even, so 2.5f becomes 2
            // and 3.5f becomes 4. A component that rounds outside 0..255, or a NaN, throws
            // OverflowException instead of wrapping. This differs from the int3 and short3 casts,
            // which never throw. The implicit conversions back to float3, int3 and short3 are
            // lossless, because 0..255 fits in all three.
            x = Convert.ToByte(v.x);
            y = Convert.ToByte(v.y);
            z = Convert.ToByte(v.z);
        }
        /// <summary>
        /// Returns true if the given object is a byte3 equal to this one, false otherwise.
        /// </summary>
        /// <param name="other">Object to compare with.</param>
        /// <returns>True if the object is an equal byte3.</returns>
        [BurstDiscard]
        public override readonly bool Equals(object other)
        {
            // This is value equality for boxed use. Null, or any type other than byte3, returns
            // false. A boxed byte3 is unboxed to a copy and compared field by field. The == and !=
            // operators return a bool3 per component rather than a bool, so code that needs a
            // single answer has to use Equals.
            if (other is byte3 value)
                return Equals(value);
            return false;
        }
        /// <summary>
        /// Returns true if all components of this byte3 equal those of the given byte3.
        /// </summary>
        /// <param name="other">byte3 to compare with.</param>
        /// <returns>True if the vectors are equal.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Equals(byte3 other) => x == other.x && y == other.y && z == other.z;

        /// <summary>
        /// Returns a hash code packing the three components.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override readonly int GetHashCode() => x | y << 8 | z << 16;

        /// <summary>
        /// Compares this byte3 with another, component by component in x, y, z order.
        /// </summary>
        /// <param name="other">byte3 to compare with.</param>
        /// <returns>-1, 0 or 1.</returns>
        public readonly int CompareTo(byte3 other)
        {
            // Ordering is lexicographic with x most significant: (1, 255, 255) sorts before (2, 0,
            // 0), and (1, 2, 3) against (1, 2, 4) is decided by z alone. Only -1, 0 or 1 is ever
            // returned. This is the reverse of the hash layout, where x is the low byte, so hash
            // order is not sort order.
            if (x != other.x)
                return x < other.x ? -1 : 1;
            if (y != other.y)
                return y < other.y ? -1 : 1;
            if (z != other.z)
                return z < other.z ? -1 : 1;
            // Zero is returned exactly when all three components match, which is also when Equals
            // returns true. GetHashCode then agrees as well: it places x in bits 0-7, y in bits
            // 8-15 and z in bits 16-23. Distinct vectors therefore never share a hash, and the
            // hash is never negative. For example, (1, 2, 3) hashes to 0x030201 = 197121.
            return 0;
        }
        /// <summary>
        /// Compares this byte3 with an object that must be a byte3.
        /// </summary>
        /// <param name="obj">Object to compare with.</param>
        /// <returns>1 if obj is null, otherwise the result of comparing with the byte3.</returns>
        public readonly int CompareTo(object obj)
        {
            // Following the IComparable convention, null sorts before every byte3, so this returns
            // 1.
            if (obj == null)
                return 1;
            // Other vector types such as int3 or byte2 are rejected with ArgumentException,
            // because no conversion is attempted on a boxed object.
            if (!(obj is byte3))
                throw new ArgumentException("object has to be a byte3");
            // The cast unboxes a copy, so the comparison cannot change the boxed value.
            return CompareTo((byte3)obj);
        }
        /// <summary>
        /// Returns a string representation of the byte3.
        /// </summary>
        /// <returns>The string representation.</returns>
        public override readonly string ToString() => string.Format("{{{0}, {1}, {2}}}", x, y, z);

        /// <summary>
        /// Deconstructs the byte3 into its components.
        /// </summary>
        /// <param name="xx">The x component.</param>
        /// <param name="yy">The y component.</param>
        /// <param name="zz">The z component.</param>
        public readonly void Deconstruct(out byte xx, out byte yy, out byte zz)
        {
            // This lets var (a, b, c) = v unpack the components in x, y, z order.
            xx = x;
            yy = y;
            zz = z;
        }
        /// <summary>Returns the result of a componentwise equality operation on two byte3 vector types.</summary>
        /// <remarks>
        /// The equality operation compares each <see cref="byte"/> component of x with the corresponding <see cref="byte"/> component of y.
        /// An individual component comparison evaluates to false if the two operands are not equal.
        /// </remarks>
        /// <param name="lhs">Left hand side argument to the equality operator.</param>
        /// <param name="rhs">Right hand side argument to the equality operator.</param>
        /// <returns>The result of a componentwise equality operation on the two input vectors.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool3 operator ==(byte3 lhs, byte3 rhs) => new bool3(lhs.x == rhs.x, lhs.y == rhs.y, lhs.z == rhs.z);

        /// <summary>Returns the result of a componentwise not equal operation on two byte3 vector types.</summary>
        /// <remarks>
        /// The not equal operation compares each <see cref="byte"/> component of x with the corresponding <see cref="byte"/> component of y.
        /// An individual component comparison evaluates to true if the two operands are not equal.
        /// </remarks>
        /// <param name="lhs">Left hand side argument to the not equal operator.</param>
        /// <param name="rhs">Right hand side argument to the not equal operator.</param>
        /// <returns>The result of a componentwise not equal operation on the two input vectors.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool3 operator !=(byte3 lhs, byte3 rhs) => new bool3(lhs.x != rhs.x, lhs.y != rhs.y, lhs.z != rhs.z);

        /// <summary>Explicitly converts an int3 vector to a byte3 vector by truncating each component of the original vector.</summary>
        /// <param name="v">Value to convert to byte3.</param>
        /// <returns>byte3 result of the conversion by truncation.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator byte3(int3 v) => new byte3((byte)v.x, (byte)v.y, (byte)v.z);

        /// <summary>Explicitly converts a short3 vector to a byte3 vector by truncating each component of the original vector.</summary>
        /// <param name="v">Value to convert to byte3.</param>
        /// <returns>byte3 result of the conversion by truncation.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static explicit operator byte3(short3 v) => new byte3((byte)v.x, (byte)v.y, (byte)v.z);

        /// <summary>Converts a byte3 vector to a float3 vector by componentwise conversion.</summary>
        /// <param name="v">Value to convert to float3.</param>
        /// <returns>float3 result of the componentwise conversion.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator float3(byte3 v) => float3(v.x, v.y, v.z);

        /// <summary>
        /// Converts an byte3 vector to a int3 vector by componentwise conversion.
        /// </summary>
        /// <param name="a">A byte3 value to convert to int3.</param>
        /// <returns>The int3 result of the componentwise conversion.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator int3(byte3 a) => new int3(a.x, a.y, a.z);

        /// <summary>
        /// Converts an byte3 vector to a short3 vector by componentwise conversion.
        /// </summary>
        /// <param name="a">A byte3 value to convert to short3.</param>
        /// <returns>The short3 result of the componentwise conversion.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator short3(byte3 a) => new short3(a.x, a.y, a.z);

        /// <summary>Component-wise byte3 addition operator. Returns the result of adding a to b componentwise.</summary>
        /// <param name="a">Left hand side argument to the addition operator.</param>
        /// <param name="b">Right hand side argument to the addition operator.</param>
        /// <returns>The result of adding every component of a to the corresponding component of b.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator +(byte3 a, byte3 b) => new byte3((byte)(a.x + b.x), (byte)(a.y + b.y), (byte)(a.z + b.z));

        /// <summary>Component-wise byte3 subtraction operator. Returns the result of subtracting b from a componentwise.</summary>
        /// <param name="a">Left hand side argument to the subtraction operator.</param>
        /// <param name="b">Right hand side argument to the subtraction operator.</param>
        /// <returns>The result of subtracting every component of b from the corresponding component of a.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator -(byte3 a, byte3 b) => new byte3((byte)(a.x - b.x), (byte)(a.y - b.y), (byte)(a.z - b.z));

        /// <summary>Component-wise byte3 addition operator. Returns the result of adding a to b.</summary>
        /// <param name="a">Left hand side argument to the addition operator.</param>
        /// <param name="b">Right hand side argument to the addition operator.</param>
        /// <returns>The result of adding every component of a to b.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator +(byte3 a, byte b) => new byte3((byte)(a.x + b), (byte)(a.y + b), (byte)(a.z + b));

        /// <summary>Component-wise byte3 subtraction operator. Returns the result of subtracting b from a.</summary>
        /// <param name="a">Left hand side argument to the subtraction operator.</param>
        /// <param name="b">Right hand side argument to the subtraction operator.</param>
        /// <returns>The result of subtracting b from every component of a.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator -(byte3 a, byte b) => new byte3((byte)(a.x - b), (byte)(a.y - b), (byte)(a.z - b));

        /// <summary>Component-wise byte3 addition operator. Returns the result of adding a to b.</summary>
        /// <param name="a">Left hand side argument to the addition operator.</param>
        /// <param name="b">Right hand side argument to the addition operator.</param>
        /// <returns>The result of adding a to every component of b.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator +(byte a, byte3 b) => new byte3((byte)(a + b.x), (byte)(a + b.y), (byte)(a + b.z));

        /// <summary>Component-wise byte3 subtraction operator. Returns the result of subtracting b from a.</summary>
        /// <param name="a">Left hand side argument to the subtraction operator.</param>
        /// <param name="b">Right hand side argument to the subtraction operator.</param>
        /// <returns>The result of subtracting every component of b from a.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator -(byte a, byte3 b) => new byte3((byte)(a - b.x), (byte)(a - b.y), (byte)(a - b.z));

        /// <summary>Multiplies an byte3 vector by an byte value.</summary>
        /// <param name="a">The left value to multiply.</param>
        /// <param name="b">The right value to multiply.</param>
        /// <returns>The result of the multiplication.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator *(byte3 a, byte b) => new byte3((byte)(a.x * b), (byte)(a.y * b), (byte)(a.z * b));

        /// <summary>Returns the result of component-wise multiplying a byte3 vector by an byte3 vector.</summary>
        /// <param name="a">byte3 to be multiplied on its components with b.</param>
        /// <param name="b">byte3 to be multiplied on its components with a.</param>
        /// <returns>Result of the component-wise multiplication.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator *(byte3 a, byte3 b) => new byte3((byte)(a.x * b.x), (byte)(a.y * b.y), (byte)(a.z * b.z));

        /// <summary>Returns the result of component-wise dividing a byte3 vector by a byte value.</summary>
        /// <param name="a">The left value to divide.</param>
        /// <param name="b">The right value to divide.</param>
        /// <returns>The result of the dividing.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator /(byte3 a, byte b) => new byte3((byte)(a.x / b), (byte)(a.y / b), (byte)(a.z / b));

        /// <summary>Returns the result of component-wise dividing a byte3 vector by an byte3 vector.</summary>
        /// <param name="a">byte3 to be divided component-wise by b.</param>
        /// <param name="b">byte3 to be divided component-wise by a.</param>
        /// <returns>Result of the component-wise division.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator /(byte3 a, byte3 b) => new byte3((byte)(a.x / b.x), (byte)(a.y / b.y), (byte)(a.z / b.z));

        /// <summary>Returns the result of a componentwise modulus operation on two vectors (a.x % b.x, a.y % b.y, a.z % b.z).</summary>
        /// <param name="a">The dividend in the modulus operation.</param>
        /// <param name="b">The divisor in the modulus operation.</param>
        /// <returns>The componentwise remainder after division of a by b.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator %(byte3 a, byte3 b) => new byte3((byte)(a.x % b.x), (byte)(a.y % b.y), (byte)(a.z % b.z));

        /// <summary>Component-wise byte3 bitwise OR (x y) operator.</summary>
        /// <param name="a">Left hand side argument to the bitwise OR operator.</param>
        /// <param name="b">Right hand side argument to the bitwise OR operator.</param>
        /// <returns>The result of ORing every component of a with the corresponding component of b.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator |(byte3 a, byte3 b) => new byte3((byte)(a.x | b.x), (byte)(a.y | b.y), (byte)(a.z | b.z));

        /// <summary>Component-wise byte3 bitwise AND (x & y) operator.</summary>
        /// <param name="a">Left hand side argument to the bitwise AND operator.</param>
        /// <param name="b">Right hand side argument to the bitwise AND operator.</param>
        /// <returns>The result of ANDing every component of a with the corresponding component of b.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator &(byte3 a, byte3 b) => new byte3((byte)(a.x & b.x), (byte)(a.y & b.y), (byte)(a.z & b.z));

        /// <summary>Component-wise byte3 bitwise XOR (x ^ y) operator.</summary>
        /// <param name="a">Left hand side argument to the bitwise XOR operator.</param>
        /// <param name="b">Right hand side argument to the bitwise XOR operator.</param>
        /// <returns>The result of XORing every component of a with the corresponding component of b.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator ^(byte3 a, byte3 b) => new byte3((byte)(a.x ^ b.x), (byte)(a.y ^ b.y), (byte)(a.z ^ b.z));

        /// <summary>Component-wise byte3 bitwise OR (x y) operator.</summary>
        /// <param name="a">Left hand side argument to the bitwise OR operator.</param>
        /// <param name="b">Right hand side argument to the bitwise OR operator.</param>
        /// <returns>The result of ORing every component of a with b.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator |(byte3 a, byte b) => new byte3((byte)(a.x | b), (byte)(a.y | b), (byte)(a.z | b));

        /// <summary>Component-wise byte3 bitwise AND (x & y) operator.</summary>
        /// <param name="a">Left hand side argument to the bitwise AND operator.</param>
        /// <param name="b">Right hand side argument to the bitwise AND operator.</param>
        /// <returns>The result of ANDing every component of a with b.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator &(byte3 a, byte b) => new byte3((byte)(a.x & b), (byte)(a.y & b), (byte)(a.z & b));

        /// <summary>Component-wise byte3 bitwise XOR (x ^ y) operator.</summary>
        /// <param name="a">Left hand side argument to the bitwise XOR operator.</param>
        /// <param name="b">Right hand side argument to the bitwise XOR operator.</param>
        /// <returns>The result of XORing every component of a with b.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte3 operator ^(byte3 a, byte b) => new byte3((byte)(a.x ^ b), (byte)(a.y ^ b), (byte)(a.z ^ b));

        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xxxx => new byte4(x, x, x, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xxxy => new byte4(x, x, x, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xxxz => new byte4(x, x, x, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xxyx => new byte4(x, x, y, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xxyy => new byte4(x, x, y, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xxyz => new byte4(x, x, y, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xxzx => new byte4(x, x, z, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xxzy => new byte4(x, x, z, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xxzz => new byte4(x, x, z, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xyxx => new byte4(x, y, x, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xyxy => new byte4(x, y, x, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xyxz => new byte4(x, y, x, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xyyx => new byte4(x, y, y, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xyyy => new byte4(x, y, y, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xyyz => new byte4(x, y, y, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xyzx => new byte4(x, y, z, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xyzy => new byte4(x, y, z, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xyzz => new byte4(x, y, z, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xzxx => new byte4(x, z, x, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xzxy => new byte4(x, z, x, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xzxz => new byte4(x, z, x, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xzyx => new byte4(x, z, y, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xzyy => new byte4(x, z, y, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xzyz => new byte4(x, z, y, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xzzx => new byte4(x, z, z, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xzzy => new byte4(x, z, z, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 xzzz => new byte4(x, z, z, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yxxx => new byte4(y, x, x, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yxxy => new byte4(y, x, x, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yxxz => new byte4(y, x, x, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yxyx => new byte4(y, x, y, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yxyy => new byte4(y, x, y, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yxyz => new byte4(y, x, y, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yxzx => new byte4(y, x, z, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yxzy => new byte4(y, x, z, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yxzz => new byte4(y, x, z, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yyxx => new byte4(y, y, x, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yyxy => new byte4(y, y, x, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yyxz => new byte4(y, y, x, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yyyx => new byte4(y, y, y, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yyyy => new byte4(y, y, y, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yyyz => new byte4(y, y, y, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yyzx => new byte4(y, y, z, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yyzy => new byte4(y, y, z, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yyzz => new byte4(y, y, z, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yzxx => new byte4(y, z, x, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yzxy => new byte4(y, z, x, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yzxz => new byte4(y, z, x, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yzyx => new byte4(y, z, y, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yzyy => new byte4(y, z, y, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yzyz => new byte4(y, z, y, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yzzx => new byte4(y, z, z, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yzzy => new byte4(y, z, z, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 yzzz => new byte4(y, z, z, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zxxx => new byte4(z, x, x, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zxxy => new byte4(z, x, x, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zxxz => new byte4(z, x, x, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zxyx => new byte4(z, x, y, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zxyy => new byte4(z, x, y, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zxyz => new byte4(z, x, y, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zxzx => new byte4(z, x, z, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zxzy => new byte4(z, x, z, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zxzz => new byte4(z, x, z, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zyxx => new byte4(z, y, x, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zyxy => new byte4(z, y, x, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zyxz => new byte4(z, y, x, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zyyx => new byte4(z, y, y, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zyyy => new byte4(z, y, y, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zyyz => new byte4(z, y, y, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zyzx => new byte4(z, y, z, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zyzy => new byte4(z, y, z, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zyzz => new byte4(z, y, z, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zzxx => new byte4(z, z, x, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zzxy => new byte4(z, z, x, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zzxz => new byte4(z, z, x, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zzyx => new byte4(z, z, y, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zzyy => new byte4(z, z, y, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zzyz => new byte4(z, z, y, z);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zzzx => new byte4(z, z, z, x);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zzzy => new byte4(z, z, z, y);
        /// <summary>
        /// Returns a byte4 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte4 zzzz => new byte4(z, z, z, z);
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 xxx => new byte3(x, x, x);
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 xxy => new byte3(x, x, y);
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 xxz => new byte3(x, x, z);
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 xyx => new byte3(x, y, x);
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 xyy => new byte3(x, y, y);
        /// <summary>
        /// "Swizzle" this vector
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 xyz
        {
            // xyz reads and writes the whole vector, so its setter is the same as assigning value
            // to this.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new byte3(x, y, z);
            // Only swizzles that name each component at most once get a setter. Swizzles with a
            // repeat, such as xxy or zz, are read-only because one field would receive two values.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // A swizzle setter mutates this struct, so it needs a variable to act on. On a
                // byte3 returned by a property or method, the compiler rejects the assignment.
                x = value.x;
                y = value.y;
                z = value.z;
            }
        }
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 xzx => new byte3(x, z, x);
        /// <summary>
        /// "Swizzle" this vector
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 xzy
        {
            // The getter swaps y and z, so reading xzy of (1, 2, 3) gives (1, 3, 2), and applying
            // it twice gives back the original.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new byte3(x, z, y);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // value.x goes to x, value.y to z and value.z to y, so v.xzy = (1, 2, 3) leaves x
                // = 1, y = 3 and z = 2.
                x = value.x;
                z = value.y;
                y = value.z;
            }
        }
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 xzz => new byte3(x, z, z);
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 yxx => new byte3(y, x, x);
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 yxy => new byte3(y, x, y);
        /// <summary>
        /// "Swizzle" this vector
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 yxz
        {
            // The getter swaps x and y, so reading yxz of (1, 2, 3) gives (2, 1, 3).
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new byte3(y, x, z);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // The first component of value lands in y and the second in x, so v.yxz = (1, 2,
                // 3) leaves x = 2, y = 1 and z = 3.
                y = value.x;
                x = value.y;
                z = value.z;
            }
        }
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 yyx => new byte3(y, y, x);
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 yyy => new byte3(y, y, y);
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 yyz => new byte3(y, y, z);
        /// <summary>
        /// "Swizzle" this vector
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 yzx
        {
            // The getter rotates left: reading yzx of (1, 2, 3) gives (2, 3, 1). zxy rotates the
            // other way, so v.zxy.yzx equals v.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new byte3(y, z, x);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // value.x goes to y, value.y to z and value.z to x, so v.yzx = (1, 2, 3) leaves x
                // = 3, y = 1 and z = 2.
                y = value.x;
                z = value.y;
                x = value.z;
            }
        }
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 yzy => new byte3(y, z, y);
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 yzz => new byte3(y, z, z);
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 zxx => new byte3(z, x, x);
        /// <summary>
        /// "Swizzle" this vector
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 zxy
        {
            // The getter rotates right: reading zxy of (1, 2, 3) gives (3, 1, 2).
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new byte3(z, x, y);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // value.x goes to z, value.y to x and value.z to y, so v.zxy = (1, 2, 3) leaves x
                // = 2, y = 3 and z = 1.
                z = value.x;
                x = value.y;
                y = value.z;
            }
        }
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 zxz => new byte3(z, x, z);
        /// <summary>
        /// "Swizzle" this vector
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 zyx
        {
            // The getter reverses the components, so reading zyx of (1, 2, 3) gives (3, 2, 1).
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new byte3(z, y, x);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // value is a separate copy, taken before the setter runs. So v.zyx = v reverses v
                // in place with no temporary, and the order of these three assignments does not
                // matter. The same holds for every swizzle setter here.
                z = value.x;
                y = value.y;
                x = value.z;
            }
        }
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 zyy => new byte3(z, y, y);
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 zyz => new byte3(z, y, z);
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 zzx => new byte3(z, z, x);
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 zzy => new byte3(z, z, y);
        /// <summary>
        /// Returns a byte3 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte3 zzz => new byte3(z, z, z);
        /// <summary>
        /// Returns a byte2 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte2 xx => new byte2(x, x);
        /// <summary>
        /// "Swizzle" this vector
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte2 xy
        {
            // xy covers the first two fields in memory order, matching the byte2 half of the
            // byte3(byte2, byte) constructor.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new byte2(x, y);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // Only x and y are written; z keeps its value.
                x = value.x;
                y = value.y;
            }
        }
        /// <summary>
        /// "Swizzle" this vector
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte2 xz
        {
            // The getter skips y, so reading xz of (1, 2, 3) gives (1, 3).
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new byte2(x, z);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // value.x goes to x and value.y to z; y is left unchanged.
                x = value.x;
                z = value.y;
            }
        }
        /// <summary>
        /// "Swizzle" this vector
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte2 yx
        {
            // The getter swaps the first two components, so reading yx of (1, 2, 3) gives (2, 1).
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new byte2(y, x);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // value.x goes to y and value.y to x, so v.yx = v.xy swaps x and y and leaves z
                // unchanged.
                y = value.x;
                x = value.y;
            }
        }
        /// <summary>
        /// Returns a byte2 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte2 yy => new byte2(y, y);
        /// <summary>
        /// "Swizzle" this vector
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte2 yz
        {
            // yz reads the last two components, the same pair the byte3(byte, byte2) constructor
            // takes.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new byte2(y, z);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // Only y and z are written; x keeps its value. For example, v.yz = (7, 9) on (1,
                // 2, 3) gives (1, 7, 9).
                y = value.x;
                z = value.y;
            }
        }
        /// <summary>
        /// "Swizzle" this vector
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte2 zx
        {
            // The getter pairs the last and first components, so reading zx of (1, 2, 3) gives (3,
            // 1).
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new byte2(z, x);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // value.x goes to z and value.y to x; y is left unchanged.
                z = value.x;
                x = value.y;
            }
        }
        /// <summary>
        /// "Swizzle" this vector
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte2 zy
        {
            // The getter reverses the last two components, so reading zy of (1, 2, 3) gives (3,
            // 2).
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => new byte2(z, y);
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                // value.x goes to z and value.y to y, so v.zy = v.yz swaps y and z and leaves x
                // unchanged.
                z = value.x;
                y = value.y;
            }
        }
        /// <summary>
        /// Returns a byte2 swizzle vector derived from this type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public byte2 zz => new byte2(z, z);
    }
}
