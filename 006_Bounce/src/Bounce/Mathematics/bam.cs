using Unity.Mathematics;
using UnityEditor.Animations;
using System.Runtime.CompilerServices;

using static Unity.Mathematics.math;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Burst;

namespace Bounce.Mathematics
{
    // BAM - "binary angle measurement" - an angle value encoded with wrap-around behaviour
    // We have a 2 byte resolution on an angle in [-π, π] (radians) or [-180, 180] (degrees)
    //
    // The downside of this structure is that you need to
    // provide the correct form of conversion routines to get our value
    // back in the desired form.
    //
    // The upside is that our math routines get much simpler, as the bam
    // behaviour of the struct gives us local wrap around for free.
    

    /// <summary>
    /// <see cref="bam"/> is a <see cref="short"/> backed encoding of angular values.
    /// Overflow of an angle which has encoded to 32767 will result in -32768 being decoded, and vice-versa
    /// </summary>
    [BurstCompile]
    public readonly struct bam : System.IEquatable<bam>
    {
        /// <summary>
        /// 180° encodes to 32767 and -180° to -32767. For example, 45° × 182.04 = 8191.75 rounds to
        /// 8192, which decodes back to about 45.0055°.
        /// </summary>
        private const float DEG_ENC_FACTOR = short.MaxValue / 180f;
        private const float RAD_ENC_FACTOR = short.MaxValue / PI;
        private const float DEG_DEC_FACTOR = 180f / short.MaxValue;
        private const float RAD_DEC_FACTOR = PI / short.MaxValue;

        private readonly short _encoded;
        
        /// <summary>
        /// Raw-encoding constructor
        /// </summary>
        private bam(short encoded) => _encoded = encoded;

        /// <summary>
        /// The angle is shifted by 180, wrapped, then shifted back. For example, 190° gives 370 mod
        /// 360 = 10, and 10 - 180 = -170°. Because fmod keeps the dividend's sign, 360 is added and
        /// the result wrapped again, so inputs below -180 wrap as well.
        /// </summary>
        public static bam FromDegrees(float degrees) => FromDegrees_0_360(math.fmod(math.fmod(degrees + 180, 360f) + 360f, 360f));

        public static bam FromRadians(float degrees) => FromRadians_0_2PI(math.fmod(math.fmod(degrees + PI, PI2) + PI2, PI2));

        public static bam FromDegrees_0_360(float degAng) => FromDegrees_n180_180(degAng - 180f);

        public static bam FromRadians_0_2PI(float radAng) => FromRadians_nPI_PI(radAng - PI);

        /// <summary>
        /// The input must stay within [-180, 180] so the scaled value fits a short.
        /// </summary>
        public static bam FromDegrees_n180_180(float degAng) => new bam((short) math.round(degAng * DEG_ENC_FACTOR));

        public static bam FromRadians_nPI_PI(float degAng) => new bam((short) math.round(degAng * RAD_ENC_FACTOR));

        /// <summary>
        /// -32768 decodes to about -180.0055°, just past -180.
        /// </summary>
        public float ToDegrees() => _encoded * DEG_DEC_FACTOR;

        public float ToRadians() => _encoded * RAD_DEC_FACTOR;
        
        
        #region Bitwise Methods
        
        [BurstDiscard]
        public override bool Equals(object other) => other is bam a && Equals(a);

        /// <summary>
        /// Raw encodings are compared, so two angles that round to the same short are equal.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(bam other) => _encoded == other._encoded;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bam operator +(bam a, bam b) => new bam((short)(a._encoded + b._encoded));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(bam a, bam b) => a.Equals(b);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(bam a, bam b) => !a.Equals(b);

        // Summary:
        //     Explicit cast to underlying (raw encoded) storage type.
        //
        // Parameters:
        //   a:
        //     The bam
        //
        // Returns:
        //     _encoded value.
        public static explicit operator short(bam a) => a._encoded;

        public static unsafe explicit operator ushort(bam a)
        {
            // The same bits are reinterpreted, so -1 becomes 65535 and -32768 becomes 32768.
            return unchecked((ushort) a._encoded);
        }

        public override string ToString() => $"bam(deg={ToDegrees()})";
        #endregion

        public override int GetHashCode() => _encoded.GetHashCode();
    }
}
