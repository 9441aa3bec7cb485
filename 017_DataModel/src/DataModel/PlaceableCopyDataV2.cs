/*
 * Packs a copied placeable's origin and rotation into one encoded value. PlaceableCopyRotation
 * keeps a 5-bit rotation in a byte, and PlaceableCopyDataV2 stores an origin made relative to an
 * offset together with that byte in a Pos54Bits10.
 */
using System.Runtime.CompilerServices;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;

namespace DataModel
{
    [BurstCompile]
    public readonly struct PlaceableCopyRotation
    {
        public readonly byte AsByte;

        public PlaceableCopyRotation(byte rotation)
        {
            // Only the low five bits are kept, so values run 0 to 31; for example 229 (0b11100101)
            // becomes 5.
            AsByte = (byte)(rotation & 0b11111);
        }

        public PlaceableCopyRotation(Placeable.PackedRotAndSpareBits packed) : this(packed.GetRotation()){}

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public byte GetRotation() => (byte)(AsByte & 0b11111);
        
        /// <summary>
        /// The top three bits, which the constructor always clears.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [BurstCompile]
        public byte GetReserved() => (byte)(AsByte >> 5);

        public override string ToString()
        {
            return $"PackedRotAndOriginZoneOffset{{ " +
                   $"Rotation={GetRotation()} " +
                   $"}}";
        }
    }

    public readonly struct PlaceableCopyDataV2
    {
        private readonly Pos54Bits10 _encoded;

        public float3 Origin => _encoded.UnpackPos();
        /// <summary>
        /// The extra bits are cut to one byte and then masked to five bits again by the
        /// constructor.
        /// </summary>
        public PlaceableCopyRotation PackedRotationAndReserved => new PlaceableCopyRotation(unchecked((byte)_encoded.AdditionBits));

        public byte Rotation => PackedRotationAndReserved.GetRotation();

        private PlaceableCopyDataV2(Pos54Bits10 encoded)
        {
            _encoded = encoded;
        }

        public static PlaceableCopyDataV2 Create(in PlaceableDataExtractedForCopy wip,  float3 offset)
        {
            // The origin is stored relative to offset, so an origin of (10, 2, 5) with offset (8,
            // 0, 5) is encoded as (2, 2, 0), and Origin later decodes that relative position
            // rather than the world one.
            return new PlaceableCopyDataV2(Pos54Bits10.Create(wip.Origin - offset, wip.PackedRotAndOriginZoneOffset.AsByte));
        }
    }
}
