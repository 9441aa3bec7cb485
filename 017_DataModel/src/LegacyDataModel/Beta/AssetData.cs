/*
 * Holds one placed asset's selection bounds, rotation, base script id and shader state ids as a
 * Burst-compiled value type. Two values are equal when their rotation and selection bounds match.
 * The script and shader ids play no part in equality or hashing, so assets that differ only in
 * those ids count as the same key.
 */
using System;
using Bounce.Unmanaged;
using Spaghet.Legacy.Beta;
using Unity.Burst;
using UnityEngine;

namespace LegacyDataModel.Beta
{
    [BurstCompile]
    public struct AssetData : IEquatable<AssetData>
    {
        private const byte UnsetShaderStateId = 0;

        public readonly Bounds SelectionBounds;
        public UniqueScriptId BaseScriptId;
        public int ShaderStateId;
        public int ParentShaderStateId;
        public readonly byte Rotation;

        public AssetData(Bounds selectionBounds, byte rotation, UniqueScriptId baseScriptId, int shaderStateId)
        {
            Rotation = rotation;
            SelectionBounds = selectionBounds;
            BaseScriptId = baseScriptId;
            ShaderStateId = shaderStateId;
            // The parent shader state always starts unset (0); only the asset's own shader state
            // comes from the caller.
            ParentShaderStateId = UnsetShaderStateId;
        }

        public bool Equals(AssetData other) => Rotation == other.Rotation && SelectionBounds == other.SelectionBounds;

        /// <summary>
        /// BurstDiscard strips calls to this boxed-object overload from Burst-compiled code, so
        /// Burst code must use the typed Equals.
        /// </summary>
        [BurstDiscard]
        public override bool Equals(object other) => other is AssetData data && Equals(data);

        public override int GetHashCode() => Bounce.Unmanaged.HashCode.Combine(Rotation, SelectionBounds);

        public static bool operator ==(AssetData lhs, AssetData rhs) => lhs.Equals(rhs);

        public static bool operator !=(AssetData lhs, AssetData rhs) => !lhs.Equals(rhs);
    }
}
