/*
 * Packs a reference to a placeable into a 12-byte identifier, and decodes 64-bit packed values
 * back into one of three target kinds. Create puts the shader state id in the first int and writes
 * a 64-bit word across the other two: the low 48 bits of the placeable's address, tagged with the
 * Placeable kind in bits 48 and 49. Unpack picks its case from those kind bits and, for
 * placeables, sign-extends the 48-bit address back to a pointer. That pointer refers to the
 * caller's Placeable storage and is valid only while that storage is not moved or freed.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Bounce.Mathematics;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;


namespace DataModel
{
    /// <summary>
    /// Twelve bytes hold exactly one int3: shader state id in x, and the tagged address spread over
    /// y and z.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 12)]
    public readonly struct PlaceableGpuIdentifier
    {
        [FieldOffset(0)]
        private readonly int3 _data;

        public int ShaderStateId => _data.x;

        public PlaceableGpuIdentifier(int3 data)
        {
            _data = data;
        }
    }

    public static class PlaceableGpuIdentifiers
    {
        private const int Y_COMPONENT_FOR_ADDITIONAL_RENDERER_AS_INT = 0x20000;
        
        public enum TargetKind : ulong
        {
            /// <summary>
            /// Each tag is a two-bit value placed at bit 48, above the 48 address bits.
            /// </summary>
            ShaderStateOwner            = 0x00UL << 48,
            Placeable                   = 0x01UL << 48,
            AdditionalRenderer          = 0x02UL << 48,
            RESERVED_1                  = 0x03UL << 48,
        }

        /// <summary>
        /// Bits 48 and 49 select the kind; bits 0 to 47 carry the address or id.
        /// </summary>
        private const ulong ENTITY_KIND_MASK    = 0x0003_0000_0000_0000UL;
        private const ulong ENTITY_POINTER_MASK = 0x0000_FFFF_FFFF_FFFFUL;

        static PlaceableGpuIdentifiers()
        {
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe PlaceableGpuIdentifier Create(ref readonly Placeable placeable)
        {
            var address = (ulong)UnsafeUtility.AddressOf(ref Unsafe.AsRef(in placeable));
            address &= ENTITY_POINTER_MASK;
            address |= (ulong)TargetKind.Placeable;
            var identifier = new int3(placeable.ShaderStateId, 0, 0);
            *(long*)&identifier.y = (long)address;
            return new PlaceableGpuIdentifier(identifier);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe TargetKind Unpack(ulong packed, out Placeable* placeablePtr, out int shaderStateId, out int additionalRendererId)
        {
            var kind = (TargetKind)(packed & ENTITY_KIND_MASK);
            switch (kind)
            {
                case TargetKind.ShaderStateOwner:
                    placeablePtr = default;
                    // For this kind the low 31 bits carry the shader state id.
                    shaderStateId = (int)(packed & 0x7fffffff);
                    additionalRendererId = 0;
                    return kind;

                case TargetKind.Placeable:
                    // Shifting left 16 and then arithmetically right 16 copies bit 47 into bits 48
                    // to 63, removing the tag. Example: 0x0001_7FFF_0000_1000 becomes
                    // 0x0000_7FFF_0000_1000.
                    long signExtended = (long)(packed << 16) >> 16;
                    
                    placeablePtr = (Placeable*)signExtended;
                    shaderStateId = 0;
                    additionalRendererId = 0;
                    return kind;
                case TargetKind.AdditionalRenderer:
                    placeablePtr = default;
                    shaderStateId = 0;
                    // For this kind the low 31 bits carry the additional renderer id.
                    additionalRendererId = (int)(packed & 0x7fffffff);
                    return kind;
                    
                case TargetKind.RESERVED_1:
                // The reserved tag decodes as ShaderStateOwner with every output zeroed.
                default:
                    kind = TargetKind.ShaderStateOwner;
                    placeablePtr = default;
                    shaderStateId = 0;
                    additionalRendererId = 0;
                    return kind;
                    
            }
        }
    }
    
        
}
