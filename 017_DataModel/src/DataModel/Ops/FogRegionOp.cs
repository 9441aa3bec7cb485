/*
 * Immutable op value pairing a Unity Bounds box with a one-byte action, Add or Remove, for that
 * region.
 */
using UnityEngine;

namespace DataModel
{
    public readonly struct FogRegionOp
    {
        public enum FogAction : byte
        {
            Add,
            Remove
        }

        public readonly Bounds Bounds;
        public readonly FogAction Action;

        public FogRegionOp(Bounds bounds, FogAction action)
        {
            Bounds = bounds;
            Action = action;
        }
    }
}
