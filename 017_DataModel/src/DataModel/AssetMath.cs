/*
 * Angles are stored as a byte count of 15° steps, 24 per full turn. The methods encode degrees
 * into that byte and decode it to degrees, radians or a Y-axis quaternion. Positions are snapped
 * to hundredths or to the tile grid. Tile bounds rotate in whole quadrants by swapping X and Z
 * sizes, while prop bounds rotate by any step using sin and cos. Other helpers pack a prop's
 * bounds-min zone offset into three bits, and store zone-local positions as shorts in hundredths
 * of a unit.
 */
using System;
using System.Runtime.CompilerServices;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Mathematics;
using Unity.Burst;
using Unity.Mathematics;
using Bounce.Unmanaged;
using static Unity.Mathematics.math;
using quaternion = Unity.Mathematics.quaternion;
using static Bounce.Mathematics.Extensions;
using UnityEngine;

namespace DataModel
{
    public static class AssetMath
    {
	    // Rotations of Tiles/Props are based on this constant:
	    // ie. A tile with 90 degrees rotation is corresponding to 6 steps * step rotation of 15deg
	    // Props store the byte angle per asset, Tiles store the normalized rotation per layout
		public const float ROTATION_STEP_IN_DEGREES = 15;
		public const float ROTATION_STEP_IN_RADIANS = ROTATION_STEP_IN_DEGREES * Mathf.Deg2Rad;
		/// <summary>
		/// 24 steps of 15° make 360°, so a quadrant is 6 steps.
		/// </summary>
		public const int STEPS_IN_360_DEGREES = 24;
		public const int STEPS_IN_90_DEGREES = STEPS_IN_360_DEGREES / 4;
		public const int MAX_ASSET_SIZE_IN_UNITS = 8;
		public const int HALF_MAX_ASSET_SIZE_IN_UNITS = 4;
		
		public static byte EncodeAngleSnappingToRotationStep(float angleInDegrees)
		{
			// Example: 100° / 15 = 6.67, which rounds to 7 (105°); 370° rounds to 25, and the
			// modulo by 24 gives 1.
			return (byte)Mathfx.TrueMod(Mathf.RoundToInt(angleInDegrees / ROTATION_STEP_IN_DEGREES),
				STEPS_IN_360_DEGREES);
		}

		// Used for tiles
		public static byte EncodeAngleSnappingTo90(float degrees)
		{
			// Example: 200° / 90 = 2.22, which rounds to 2; times 6 gives step 12 (180°).
			return (byte)(Mathfx.TrueMod(Mathf.RoundToInt(degrees / 90f), 4) * STEPS_IN_90_DEGREES); // 6 is the number of stepped rotations in 90 degrees
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[BurstCompile]
		public static float DecodeAngleToRadians(byte angle)
		{
			// Example: byte 6 decodes to 6 × 15° = 90°, in radians.
			return angle * ROTATION_STEP_IN_RADIANS;
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[BurstCompile]
		public static float DecodeAngleToDegrees(byte angle)
		{
			return angle * ROTATION_STEP_IN_DEGREES;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[BurstCompile]
		public static quaternion DecodeAngleToQuaternion(byte encodedAngle)
		{
			return quaternion.RotateY(encodedAngle * ROTATION_STEP_IN_RADIANS);
		}

		public static float3 SnapPosToNearestHundredth(float3 pos)
		{
			// Example: 1.234 becomes 1.23, within float precision.
			return round(pos * 100) * 0.01f;
		}

		// Used in our collections as x index unit is at a 1 to currentZoneLength ratio
		// y index unit is at a 1 to currentZoneHeight ratio, z index unit is at a 1 to currentZoneLength ratio
		public static float3 SnapToTileGrid(float3 pos)
		{
			// X and Z snap to halves and Y to quarters. For example, (1.3, 0.6, 2.8) becomes (1.5,
			// 0.5, 3).
			return round(pos * new float3(2, 4, 2)) / new float3(2, 4, 2);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[BurstCompile]
		public static byte ConvertTileRotationFrom16Point(byte rotation16Point)
		{
			// Integer division drops the part within a quadrant. Value 5 gives quadrant 1 and so 6
			// steps (90°); values 0–3 all give 0.
			return (byte)((rotation16Point / 4) * STEPS_IN_90_DEGREES);
		}
		
		[BurstCompile]
		public static int3 TileRotateIndexOffset(int3 indexOffset, byte angle)
		{
			// Example: angle 18 is quadrant 3, which is odd, so (1, 2, 3) becomes (3, 2, 1). A
			// non-multiple such as 8 still counts as quadrant 1.
			var isOddAngle = angle / STEPS_IN_90_DEGREES % 2 != 0;
			if (isOddAngle) // is 90 or 270 degrees: MULTIPLY qL BY {{ 0, 0, 1 },		
				return new int3(indexOffset.z, indexOffset.y, indexOffset.x); // 	   { 0, 1, 0 },
			return indexOffset; // 		       { 1, 0, 0 }}; Inverts X and Z
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[BurstCompile]
		public static float3 RotateTileSize(float3 size, byte angle)
		{
			return RotateTileSizeForQuadrant(size, angle / STEPS_IN_90_DEGREES);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[BurstCompile]
		public static float3 RotateTileSizeForQuadrant(float3 size, int quadrant)
		{
			if (quadrant % 2 != 0) return new float3(size.z, size.y, size.x);

			return size;
		}

		public static float3 RoundTileSizeForStride(float3 size)
		{
			// Fractions under 0.1 round down and all others round up, so 2.05 becomes 2 and 2.3
			// becomes 3. Y is left as it is.
			var x = frac(size.x) < .1f ? floor(size.x) : ceil(size.x);
			var z = frac(size.z) < .1f ? floor(size.z) : ceil(size.z);
			return new float3(x, size.y, z);
		}

		public static Bounds RotateAssetBounds(in PlaceableData assetData, float3 origin, byte encodedAngle)
		{
			// Unknown and any value outside the enum throw instead of returning bounds.
			switch (assetData.Kind)
			{
				case PlaceableKind.Tile:
					return RotateTileBounds(assetData.ColliderBoundsBound, origin, encodedAngle);
				case PlaceableKind.Prop:
					return RotatePropBounds(assetData.ColliderBoundsBound, origin, encodedAngle);
				case PlaceableKind.Unknown:
					throw new Exception("CalculateAssetBounds: Invalid kind 'Unknown'");
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[BurstCompile]
		public static byte CalculatePropOriginZoneOffset(float3 originPos, float3 boundsMinPos)
		{
			return CalculatePropOriginZoneOffset(BoardMath.PosToZoneCoord(SnapPosToNearestHundredth(originPos)), boundsMinPos);	
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[BurstCompile]
		public static byte CalculatePropOriginZoneOffset(short3 zoneCoord, float3 boundsMinPos)
		{
			// Each axis keeps only the lowest bit of its zone difference, packed as x in bit 2, y
			// in bit 1 and z in bit 0. A difference of (1, 0, 1) packs to 5, and
			// UnpackOriginZoneOffset turns 5 back into (1, 0, 1).
			var (x, y, z) = BoardMath.PosToZoneCoord(SnapPosToNearestHundredth(boundsMinPos)) - zoneCoord;
			return (byte)(((x & 0x01) << 2) | ((y & 0x01) << 1) | (z & 0x01));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[BurstCompile]
		public static short3 UnpackOriginZoneOffset(int packed)
		{
			var z = (short)((packed) & 0x01);
			var y = (short)((packed >> 1) & 0x01);
			var x = (short)((packed >> 2) & 0x01);
			return new short3(x, y, z);
		}
		
		[BurstCompile]
		public static Bounds RotateTileBounds(Bounds colliderBoundsBound, float3 origin,  byte encodedAngle)
		{
			// We need to snap our min pos to the 1/100 unit for alignment checks
			// We also need to do this in the "rotation calculation"
			// because in general props are more irregularly centered than Tiles are
			var snappedOrigin = SnapPosToNearestHundredth(origin);
			var bounds = new Bounds();
			var size = colliderBoundsBound.size;
			// The snapped origin is the min corner, not the center; the box grows from it by the
			// quadrant-rotated size.
			bounds.SetMinMax(snappedOrigin, snappedOrigin + RotateTileSize(size, encodedAngle)); 
			return bounds;
		}

		[BurstCompile]
		public static Bounds RotatePropBounds(in Bounds colliderBoundsBound, float3 origin, byte encodedAngle)
		{
			return RotatePropBoundsNoSnap(in colliderBoundsBound, SnapPosToNearestHundredth(origin), encodedAngle);
		}
		
		[BurstCompile]
		public static Bounds RotatePropBoundsNoSnap(in Bounds colliderBoundsBound, float3 origin, byte encodedAngle)
		{
			// sincos of the stepped angle gives the yaw. The absolute values widen the extents
			// into an axis-aligned box that covers the rotated one.
			sincos(encodedAngle * ROTATION_STEP_IN_RADIANS, out float cos, out float sin);
		
			var absCos = abs(cos);
			var absSin = abs(sin);

			var center = colliderBoundsBound.center;
			var extents = colliderBoundsBound.extents;

			var bounds = new Bounds();
			// At angle 0 (cos 1, sin 0) this yields origin + (center.z, center.y, -center.x), so X
			// and Z of the local center are exchanged even without rotation.
			bounds.center = new Vector3(origin.x + (cos * center.z) + (sin * center.x), origin.y + center.y,
				origin.z + (sin * center.z) - (cos * center.x));
			// At angle 0 the new X extent is extents.z and the new Z extent is extents.x; at step
			// 3 (45°) both become about 0.71 × (x + z).
			bounds.extents = new Vector3(abs(absCos * extents.z + absSin * extents.x),
					extents.y,
					abs(absCos *  extents.x + absSin * extents.z)
			);

			return bounds;
		}
		
		[BurstCompile]
		public static void EncodeZoneLocalPosForSerialization(in float3 zoneOrigin, in float3 worldPos,  out short3 res)
		{
			// Stored in hundredths of a unit: an offset of 1.234 becomes 123. A short therefore
			// limits the offset to about ±327 units.
			res = bmath.roundToShort((worldPos - zoneOrigin) * 100);
		}

		[BurstCompile]
		public static float3 DecodeWorldPosFromSerializedZoneLocalPos(float3 zoneOrigin, short3 zoneLocalPos)
		{
			// Inverse of the encoding: 123 becomes 1.23 units from the zone origin.
			return zoneOrigin + ((float3)zoneLocalPos / 100);
		}

		[BurstCompile]
		public static bool PointInZoneBounds(Bounds zoneBounds, float3 point)
		{
			// Min is inclusive and max exclusive, so a point on a face between two adjacent zones
			// counts only for the zone whose min lies on that face.
			return point.x >= zoneBounds.min.x && point.y >= zoneBounds.min.y && point.z >= zoneBounds.min.z &&
			       point.x < zoneBounds.max.x && point.y < zoneBounds.max.y && point.z < zoneBounds.max.z;
		}

		[BurstCompile]
		public static unsafe float3 CalcTileOffsetFromBoundsMin(float3 assetSize, byte angle)
		{
			//					angle 0		angle 90	angle 180	angle 270
			var buf0 = stackalloc float[] {0, 			0, assetSize.x, assetSize.x};
			var buf1 = stackalloc float[] {0, assetSize.z, assetSize.z,			0};

			float* angleToOffsetX = buf0;
			float* angleToOffsetZ = buf1;
			
			// angle / 6 picks the column, so angle 12 (180°) gives (size.x, 0, size.z). The angle
			// is expected in 0..23 so the quadrant stays within the four entries.
			var quadrant = angle / STEPS_IN_90_DEGREES;
			return new float3(angleToOffsetX[quadrant], 0, angleToOffsetZ[quadrant]);
		}
		
		public static int3 ToTileIndex(float3 pos) => bmath.roundToInt(pos * Zone.IndexScale);
		public static short3 IndexedPositionToZoneCoords(int3 tileIndex) => bmath.floorToShort((float3)tileIndex / Zone.IndexSize);
		public static float3 IndexedPositionToOffset(int3 tileIndex) => math.float3(tileIndex) * Zone.ReciprocalIndexScale;
    }
}
