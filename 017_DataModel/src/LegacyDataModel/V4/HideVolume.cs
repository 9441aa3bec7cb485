/*
 * A hideable box region on the board, identified by a guid, with a state byte that marks it active
 * when nonzero. Equality and hashing compare the id, the bounds and the state together.
 */
using Unity.Collections;
using System;
using Bounce.Unmanaged;
using static BrSerializeHelpers;
using static BrSerialize;
using Unity.Entities;
using UnityEngine;
using static Bounce.ManagedCollections.ManagedCollectionExtensions;
using Unity.Mathematics;
using Bounce;



namespace LegacyDataModel.V4
{
    public struct HideVolume : System.IEquatable<HideVolume>
    {
        public NGuid Id;
        /// <summary>
        /// A default (zero) id counts as invalid, so default-constructed volumes report IsValid
        /// false.
        /// </summary>
        public bool IsValid => Id != default;
        public Bounds Bounds;
        public byte State;
        /// <summary>
        /// Any nonzero state value counts as active.
        /// </summary>
        public bool IsActive => State != 0;

        public HideVolume(NGuid id, Bounds bounds, byte stateMask)
        {
            Id = id;
            Bounds = bounds;
            State = stateMask;
        }

        /// <summary>
        /// Generates a fresh guid, so each call yields a distinct, valid volume.
        /// </summary>
        public HideVolume(Bounds bounds, byte stateMask)
        {
            Id = new NGuid(System.Guid.NewGuid());
            Bounds = bounds;
            State = stateMask;
        }


        #region --- Equatable implementation ---


        public override bool Equals(object other) { return other is HideVolume volume && Equals(volume); }

        /// <summary>
        /// Two volumes are equal only when the state, bounds and id all match; the same id with
        /// different bounds is not equal.
        /// </summary>
        public bool Equals(HideVolume other) { return State == other.State && Bounds == other.Bounds && Id == other.Id; }

        public override int GetHashCode() => Bounce.Unmanaged.HashCode.Combine(Id, Bounds, State);

        public static bool operator ==(HideVolume lhs, HideVolume rhs) { return lhs.Equals(rhs); }

        public static bool operator !=(HideVolume lhs, HideVolume rhs) { return !lhs.Equals(rhs); }


        #endregion
    }
}
