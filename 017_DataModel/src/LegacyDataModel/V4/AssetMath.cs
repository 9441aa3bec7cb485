/*
 * Converts encoded tile and prop rotations, zone offsets and zone-local positions into sizes,
 * bounds and world positions. Rotations are counted in 15-degree steps, so 6 steps make a quarter
 * turn and 24 a full turn. Tile sizes only swap x and z on odd quarter turns. Prop bounds are
 * rotated by any step count.
 */
using System.Runtime.CompilerServices;
using Bounce.Unmanaged;
using Bounce.Mathematics;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Mathematics;
using UnityEngine;
using static Bounce.Mathematics.Extensions;
using static Unity.Mathematics.math;

namespace LegacyDataModel.V4
{
    public static class AssetMath
    {
        private const float RotationStepInDegrees = 15f;
        
        private const float RotationStepInRadians = math.TORADIANS * RotationStepInDegrees;

        /// <summary>
        /// 90 / 15 = 6 steps per quarter turn, used by both tile conversions.
        /// </summary>
        private const int StepsIn90Degrees = 90 / (int)RotationStepInDegrees;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public static byte ConvertTileRotationFrom16Point(byte rotation16Point)
        {
            const int scale = 16 / 4;
            // Collapses 16 directions into 4 quarters, then into 15-degree steps: input 5 gives 5
            // / 4 = 1, times 6 = 6 (90 degrees). Integer division makes inputs 4 to 7 all give 6.
            return (byte)(rotation16Point / scale * StepsIn90Degrees);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public static float3 RotateTileSize(float3 size, byte angle)
        {
            // Angle 6 or 18 gives an odd quadrant and swaps x and z; 0 or 12 leaves the size as
            // is. An angle between quarters, such as 8, rounds down to quadrant 1.
            return RotateTileSizeForQuadrant(size, angle / StepsIn90Degrees);
        }
       
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        private static float3 RotateTileSizeForQuadrant(float3 size, int quadrant)
        {
            // 1,3 are CW or CCW by 90-degrees, which necessitates swapping X/Z dimensions.
            bool isUodd = (quadrant % 2) != 0;
            if (isUodd)
                // swizzle (x, y, z) -> (z, y, x)
                return size.zyx;
            // 0,2 are 180-degrees apart, no need for any changes to the dimensions.
            // swizzle (x, y, z) -> (x, y, z)
            return size;
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public static byte CalculatePropOriginZoneOffset(short3 zoneCoord, float3 boundsMinPos)
        {
            var bmin = Board.PosToZoneCoord(boundsMinPos);

            var (x, y, z) = bmin - zoneCoord;
            // Keeps only the low bit of each axis difference, with x in bit 2, y in bit 1 and z in
            // bit 0. A difference of (1, 0, 1) packs to 5, and a difference of -1 also packs as 1.
            return (byte)((x & 1) << 2 | (y & 1) << 1 | (z & 1) << 0);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public static short3 UnpackOriginZoneOffset(int packed)
        {
            // Reverses the packing above: 5 unpacks to (1, 0, 1). Bits above bit 2 are ignored.
            var result = new short3(
                (short)((packed >> 2) & 1),
                (short)((packed >> 1) & 1),
                (short)((packed >> 0) & 1)
            );
            return result;
        }


        [BurstCompile]
        public static Bounds RotatePropBoundsNoSnap(in Bounds colliderBoundsBound, float3 origin, byte encodedAngle)
        {
            // The step count is scaled to radians, so encodedAngle 6 gives cos 0 and sin 1.
            sincos(encodedAngle * RotationStepInRadians, out var dcos, out var dsin);
            
            var abscos = abs(dcos);
            var abssin = abs(dsin);
            
            var oc = (float3)colliderBoundsBound.center;
            var he = (float3)colliderBoundsBound.extents;

            // At angle 0 this gives x = origin.x + oc.z and z = origin.z - oc.x. The collider
            // centre's y is dropped, so y = origin.y + he.y places the box bottom at the origin
            // height.
            var center = new Vector3(
                origin.x + dcos * oc.z + dsin * oc.x,
                origin.y      + he.y,
                origin.z + dsin * oc.z - dcos * oc.x);
            
            // Builds the axis-aligned half sizes of the rotated box from |cos| and |sin|. At angle
            // 0 the result is (he.z, he.y, he.x); at 45 degrees both x and z become 0.707 times
            // (he.x + he.z).
            var extents = new Vector3(
                abs(abscos * he.z + abssin * he.x),
                he.y,
                abs(abscos * he.x + abssin * he.z));

            return new Bounds { center = center, extents = extents };
        }
        
        [BurstCompile]
        public static float3 DecodeWorldPosFromSerializedZoneLocalPos(
            float3 zoneOrigin, short3 zoneLocalPos)
        {
            // Stored offsets are in hundredths of a unit, so zoneLocalPos (150, 0, -25) adds (1.5,
            // 0, -0.25) to the zone origin.
            var relOffset = (float3)zoneLocalPos / 100f;

            return zoneOrigin + relOffset;
        }
    }
}
