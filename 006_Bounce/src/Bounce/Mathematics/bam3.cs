/*
 * Stores an Euler rotation as three wrapped binary angles, one per axis. Each component is wrapped
 * into [-180, 180] degrees on entry, components add with wrap-around, and equality and hashing
 * compare the raw encodings.
 */
using Unity.Mathematics;
using System;
using System.Numerics;
using System.Xml.Schema;
using UnityEditor.Animations;
using System.Runtime.CompilerServices;
using Unity.Burst.CompilerServices;

using static Unity.Mathematics.math;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Burst;

namespace Bounce.Mathematics
{
    /// <summary>
    /// A variant of <see cref="bam"/> holding three <see cref="bam"/> components.
    /// Euler angle wrap around is enforced, so expect it to be bound -π and π radians (or -180 and 180 degrees)
    /// </summary>
    [BurstCompile]
    public struct bam3 : IEquatable<bam3>
    {
        public bam x;
        public bam y;
        public bam z;
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bam3(bam xs, bam ys, bam zs) { x = xs; y = ys; z = zs; }

        /// <summary>
        /// Each axis wraps on its own, so 190° on x becomes about -170° while y and z are
        /// unaffected.
        /// </summary>
        public static bam3 FromEulerDegrees(float3 rotation) => new bam3(bam.FromDegrees(rotation.x),
            bam.FromDegrees(rotation.y), 
            bam.FromDegrees(rotation.z));
        
        public readonly float3 ToEulerDegrees() => float3(x.ToDegrees(), y.ToDegrees(), z.ToDegrees());

        public readonly float3 ToEulerRadians() => float3(x.ToRadians(), y.ToRadians(), z.ToRadians());

        #region Bitwise Methods

        [BurstDiscard]
        public override readonly bool Equals(object other) => other is bam3 a && Equals(a);

        /// <summary>
        /// Compares raw shorts, so two angles are equal only when they rounded to the same
        /// encoding.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Equals(bam3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);

        /// <summary>
        /// Because the hashes are combined with XOR, swapped components hash the same.
        /// </summary>
        public override readonly int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();

        public override readonly string ToString() => $"bam3(xDeg={x.ToDegrees()}, yDeg={y.ToDegrees()}, zDeg={z.ToDegrees()})";
        
        /// <summary>
        /// Addition wraps per component in the short encoding: about 170° plus 20° overflows past
        /// 32767 and decodes near -170°.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bam3 operator +(bam3 a, bam3 b) => new bam3(a.x + b.x, a.y + b.y, a.z + b.z);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(bam3 a, bam3 b) => a.Equals(b);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(bam3 a, bam3 b) => !a.Equals(b);

        /// <summary>
        /// Each bam holds a single short, so three of them make this 48.
        /// </summary>
        public static unsafe int BITSIZE = sizeof(bam3) * 8;
        
        #endregion
    }
}
