/*
 * Defines the serialized placeable record and the decoded in-memory placeable, with one decoder
 * per placeable kind. Each decoder turns the zone-local encoded position into a world position and
 * keeps the low five bits of the stored rotation. It then builds selection bounds in a
 * kind-specific way and writes a Placeable through the ref argument. Placeable packs rotation and
 * an origin zone offset into one byte, and its equality looks only at rotation and selection
 * bounds.
 */
using System;
using System.Runtime.CompilerServices;
using Bounce;
using Bounce.BlobAssets;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using static BrSerialize;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace LegacyDataModel.V4
{
    [BurstCompile]
    public readonly struct SerializedPlaceable
    {
        private readonly short3 _encodedZoneLocalPosition;
        private readonly int _scriptIndex;
        private readonly byte _encodedRotation;

        [BurstCompile]
        public void ToUnknown(short3 zoneCoord, float3 zoneOrigin, ref Placeable dst)
        {
            float3 p = AssetMath.DecodeWorldPosFromSerializedZoneLocalPos(zoneOrigin, _encodedZoneLocalPosition);
            // Only bits 0..4 carry rotation, giving values 0..31; the higher bits of the stored
            // byte are dropped.
            byte r = (byte) (_encodedRotation & 0b00011111);

            // Unknown placeables get a 1x1x1 box resting on the position: its center is half a
            // unit up, so it spans p.y to p.y+1 and half a unit either side in x and z.
            Bounds b = new Bounds(p + new float3(0, 0.5f, 0), UnityEngine.Vector3.one);
            byte o = AssetMath.CalculatePropOriginZoneOffset(zoneCoord, b.min);
            
            dst = new Placeable(p, b, r, o, _scriptIndex, 0);
        }
        
        [BurstCompile]
        public void ToTile(float3 zoneOrigin, float3 tileSize, ref Placeable dst)
        {
            float3 p = AssetMath.DecodeWorldPosFromSerializedZoneLocalPos(zoneOrigin, _encodedZoneLocalPosition);
            byte r = (byte) (_encodedRotation & 0b00011111);
            
            Bounds b = new Bounds();
            // The box runs from the position to the position plus the rotated tile size, and tiles
            // store a zero origin zone offset.
            b.SetMinMax(p, p + AssetMath.RotateTileSize(tileSize, r));
            
            dst = new Placeable(p, b, r, 0, _scriptIndex, 0);
        }

        [BurstCompile]
        public void ToProp(short3 zoneCoord, float3 zoneOrigin, ref Bounds colliderBoundsBound, ref Placeable dst)
        {
            float3 p = AssetMath.DecodeWorldPosFromSerializedZoneLocalPos(zoneOrigin, _encodedZoneLocalPosition);
            byte r = (byte) (_encodedRotation & 0b00011111);

            Bounds b = AssetMath.RotatePropBoundsNoSnap(colliderBoundsBound, p, r);
            
            // The offset comes from the rotated bounds' minimum corner, not from the position.
            byte o = AssetMath.CalculatePropOriginZoneOffset(zoneCoord, b.min);
            dst = new Placeable(p, b, r, o, _scriptIndex, 0);
        }
    }

    [BurstCompile]
    public struct Placeable : IEquatable<Placeable>
    {
        public readonly float3 WorldOrigin;
        public readonly Bounds SelectionBounds;
        public int ScriptIndex;
        public int ShaderStateId;
        public ActionId DisabledBy;
        public readonly PackedRotAndOriginZoneOffset PackedRotationAndOriginZoneOffset;
        public byte Rotation => PackedRotationAndOriginZoneOffset.GetRotation();
        
        /// <summary>
        /// Runs once before the type is first used and stops on platforms where pointers or Entity
        /// are not 8 bytes.
        /// </summary>
        static unsafe Placeable()
        {
            int size = UnsafeUtility.AlignOf<Placeable>();
            BDebug.AssertHard(sizeof(Placeable*) == 8, "Pointer must be the same size as ulong. Instead was {0} bytes", size);

            int size2 = UnsafeUtility.SizeOf<Entity>();
            BDebug.AssertHard(size2 == 8, "Entity must be the same size as ulong. Instead was {0} bytes", size2);
        }

        public Placeable(
            float3 worldOrigin, Bounds selectionBounds, byte rotation, byte originZoneOffset,
            int scriptIndex, int shaderStateId)
        {
            WorldOrigin = worldOrigin;
            PackedRotationAndOriginZoneOffset = new PackedRotAndOriginZoneOffset(rotation, originZoneOffset);
            SelectionBounds = selectionBounds;
            ScriptIndex = scriptIndex;
            ShaderStateId = shaderStateId;
            DisabledBy = default;
        }

        /// <summary>
        /// World origin, script index, shader state and DisabledBy affect neither equality nor the
        /// hash.
        /// </summary>
        public bool Equals(Placeable other) => Rotation == other.Rotation && SelectionBounds == other.SelectionBounds;

        [BurstDiscard]
        public override bool Equals(object other)
        {
            if (other is Placeable placeable)
            {
                return Equals(placeable);
            }

            return false;
        }

        public override int GetHashCode() => Bounce.Unmanaged.HashCode.Combine(Rotation, SelectionBounds);

        public static bool operator ==(Placeable lhs, Placeable rhs) => lhs.Equals(rhs);

        public static bool operator !=(Placeable lhs, Placeable rhs) => !lhs.Equals(rhs);


        /// <summary>
        /// Byte layout: rotation in bits 0..4, origin zone offset in bits 5..7. Example: rotation 3
        /// and offset 5 give (5 &lt;&lt; 5) | 3 = 163; then 163 &amp; 31 = 3 and 163 &gt;&gt; 5 =
        /// 5.
        /// </summary>
        [BurstCompile]
        public readonly struct PackedRotAndOriginZoneOffset
        {
            readonly byte Value;

            public PackedRotAndOriginZoneOffset(byte rotation, byte originZoneOffset)
            {
                // Rotation must be below 32 and the offset below 8. A larger rotation would
                // overlap the offset bits, and the byte cast drops offset bits above bit 2.
                Value = (byte) ((originZoneOffset << 5) | rotation);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [BurstCompile]
            public byte GetRotation()
            {
                return (byte) (Value & 0b00011111);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [BurstCompile]
            public byte GetOriginZoneOffset()
            {
                return (byte) (Value >> 5);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [BurstCompile]
            public short3 UnpackOriginZoneOffset()
            {
                return AssetMath.UnpackOriginZoneOffset(GetOriginZoneOffset());
            }

            public override string ToString()
            {
                return $"PackedRotAndOriginZoneOffset{{ Rotation={GetRotation()}, OriginZoneOffset={UnpackOriginZoneOffset()} }}";
            }
        }
    }
}
