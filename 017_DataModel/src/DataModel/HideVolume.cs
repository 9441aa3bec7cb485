/*
 * Describes a box-shaped hidden region with a guid id, a version and a state byte, plus a check
 * for implausible data and a clamp for its size. Equality and hashing use the id, bounds and state
 * but ignore the version, so two versions of one volume compare equal when nothing else differs.
 */
using System;
using Bounce.Unmanaged;
using Unity.Entities;
using UnityEngine;
using Unity.Mathematics;
using static BrSerialize;


namespace DataModel
{
    public struct HideVolume : IEquatable<HideVolume>
    {
        public readonly NGuid Id;
        public readonly uint Version; 

        public const uint   SMALLEST_VALID_VERSION = 1; 
        private const float MIN_SIZE   = 0.1f;
        private const float MAX_SIZE   = 1000.0f;
        private const float MIN_EXTENT = 0.05f; // Keep small HideVolumes easier to select.
        private const float MAX_EXTENT = MAX_SIZE * 0.5f;

        public Bounds Bounds; 
        public readonly Byte State;

        public bool IsValid => Id != default(NGuid); 
        /// <summary>
        /// Any nonzero state counts as active.
        /// </summary>
        public bool IsActive => State != 0; 
            
        public HideVolume(NGuid id, Bounds bounds, byte stateMask, uint version)
        {
            Id = id; 
            Bounds = bounds;
            State = stateMask;
            Version = version; 
        }
        
        /// <summary>
        /// Creates a new volume with a fresh random guid at the smallest valid version.
        /// </summary>
        public HideVolume(Bounds bounds, byte stateMask)
        {
            Id = new NGuid(Guid.NewGuid());
            Bounds = bounds;
            State = stateMask; 
            Version = SMALLEST_VALID_VERSION; 
        }

        public HideVolume CloneIncrementingVersion()
        {
            return new HideVolume(Id, Bounds, State, Version + 1); 
        }

        public override bool Equals(object other)
        {
            if (other is HideVolume otherV)
            {
                return Equals(otherV);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return Bounce.Unmanaged.HashCode.Combine(Id, Bounds, State);
        }

        public bool Equals(HideVolume other)
        {
            return State == other.State && Bounds == other.Bounds && Id == other.Id;
        }

        public static bool operator==(HideVolume lhs, HideVolume rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator!=(HideVolume lhs, HideVolume rhs)
        {
            return !lhs.Equals(rhs);
        }

        /// <summary>
        /// Returns true unless every check passes: version at most one billion, state 0 or 1, each
        /// extent above 0.001 and at most 3000, and finite corners; e.g. extents (2, 0, 2) fail on
        /// the zero axis.
        /// </summary>
        public static bool HideVolumeLooksWrong(in HideVolume hideVolume)
        {
            bool boundsLooksWrong = true;
            if (hideVolume.Version <= 1_000_000_000 &&  // arbitrarily chosen.
                hideVolume.State   <= 1           &&  // if greater, probably someone dumped shape data instead.
                !math.any((float3)hideVolume.Bounds.extents <= 0.001f) &&
                !math.any((float3)hideVolume.Bounds.extents > 3000.0f) &&
                math.all(math.isfinite((float3)hideVolume.Bounds.min)) &&
                math.all(math.isfinite((float3)hideVolume.Bounds.max)))
            {
                boundsLooksWrong = false;
            }

            return boundsLooksWrong;
        }

        /// <summary>
        /// Clamps each extent axis separately to the range 0.05 to 500 (half of MAX_SIZE) and keeps
        /// the center; e.g. extents (0.01, 20, 900) become (0.05, 20, 500).
        /// </summary>
        public static Bounds ClampBounds(Bounds src)
        {
            return new Bounds
            {
                center = src.center,
                extents = math.clamp((float3)src.extents, MIN_EXTENT, MAX_EXTENT)
            };
        }

    }

}
