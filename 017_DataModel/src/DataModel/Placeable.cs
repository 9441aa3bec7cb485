/*
 * Holds a placed asset's runtime state: world origin, selection bounds, a packed rotation byte,
 * script index, shader state id and the action that disabled it. Rotation lives in the low five
 * bits of a nested packed byte whose top three bits are spare, and the constructor always zeroes
 * those spare bits. Equality and hashing look only at rotation and selection bounds, so placeables
 * with equal bounds and rotation but different script indices compare equal. A static constructor
 * checks at type load that pointers and Entity are both eight bytes.
 */
using System;
using System.Runtime.CompilerServices;
using Bounce;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace DataModel
{
    [BurstCompile]
    public struct Placeable : IEquatable<Placeable>
    {
        public Placeable(float3 worldOrigin, Bounds selectionBounds, byte rotation, int scriptIndex, int shaderStateId)
        {
            WorldOrigin = worldOrigin;
            PackedRotationAndSpareBits = new PackedRotAndSpareBits(rotation, 0);
            SelectionBounds = selectionBounds;
            ScriptIndex = scriptIndex;
            ShaderStateId = shaderStateId;
            DisabledBy = default(ActionId);
        }
        
        public readonly float3 WorldOrigin;
        public byte Rotation => PackedRotationAndSpareBits.GetRotation();
        public readonly Bounds SelectionBounds;
        public int ScriptIndex;
        public int ShaderStateId;
        public ActionId DisabledBy;
        public readonly PackedRotAndSpareBits PackedRotationAndSpareBits;

       
        /// <summary>
        /// Runs once before the type is first used; AssertHard fails if either size is not eight
        /// bytes.
        /// </summary>
        static unsafe Placeable()
        {
            int alignment = UnsafeUtility.AlignOf<Placeable>();
            BDebug.AssertHard(sizeof(Placeable*) == 8, "Pointer must be the same size as ulong. Instead was {0} bytes", alignment);
            
            int byteCount = UnsafeUtility.SizeOf<Entity>();
            BDebug.AssertHard(byteCount == 8, "Entity must be the same size as ulong. Instead was {0} bytes", byteCount);
        }
        
        
        public bool Equals(Placeable other)
        {
            // ScriptIndex, ShaderStateId, WorldOrigin and DisabledBy are ignored, which keeps
            // Equals consistent with GetHashCode.
            return Rotation == other.Rotation
                   && SelectionBounds == other.SelectionBounds;
        }


        /// <summary>
        /// BurstDiscard strips this overload from Burst-compiled code, since type tests on object
        /// are managed-only.
        /// </summary>
        [BurstDiscard]
        public override bool Equals(object other)
        {
            if (other is Placeable h)
            {
                return Equals(h);
            }

            return false;
        }
    
    
        public override int GetHashCode()
        {
            return Bounce.Unmanaged.HashCode.Combine(Rotation, SelectionBounds);
        }
        
        public static bool operator ==(Placeable lhs, Placeable rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Placeable lhs, Placeable rhs)
        {
            return !lhs.Equals(rhs);
        }
        

        [BurstCompile]
        public readonly struct PackedRotAndSpareBits
        {
            public PackedRotAndSpareBits(byte rotation, byte spareThreeBits)
            {
                // Rotation must fit in five bits (0 to 31) and the spare value in three, or
                // rotation spills into the spare bits. Example: rotation 3 with spare 2 gives 2 <<
                // 5 | 3 = 67.
                AsByte = (byte)(spareThreeBits << 5 | rotation);
            }

            internal PackedRotAndSpareBits(byte encoded)
            {
                AsByte = encoded;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [BurstCompile]
            public byte GetRotation()
            {
                // Keeps the low five bits; for 67 this returns 3.
                return (byte)(AsByte & 0b11111);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [BurstCompile]
            public byte GetSpareThreeBits()
            {
                // Drops the five rotation bits; for 67 this returns 2.
                return (byte)(AsByte >> 5);
            }
            
            public readonly byte AsByte;


            public override string ToString()
            {
                return $"PackedRotAndOriginZoneOffset{{ Rotation={GetRotation()}, SpareBits={GetSpareThreeBits()} }}";
            }
        }
    }
}
