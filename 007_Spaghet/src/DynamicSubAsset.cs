/*
 * Holds a movable sub-asset's transform data and writes it into the fixed-layout Packed struct.
 * Pack copies the matrix, renderer index, position, rotation and scale. It then replaces the
 * RootTransform reference with an index into the given sub-asset array, or -1 when the sub-asset
 * is its own root.
 */
using System;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using Unity.Mathematics;
using UnityEngine;

public class DynamicSubAsset
{
    public NGuid      Id;
    public Transform  RootTransform;
    public int        RendererIndex;
    public float4x4   TRSFromParentToRoot;
    public float3     Position;
    public quaternion Rotation;
    public float3     Scale;

    public Transform Transform { get; set; }

    public void Pack<V>(ref BSR.Builder<V> builder, ref Packed root, DynamicSubAsset[] subAssets) where V : unmanaged
    {
        root.TransformFromParentToRoot = TRSFromParentToRoot;
        root.RendererIndex             = RendererIndex;
        root.Position                  = Position;
        root.Rotation                  = Rotation;
        root.Scale                     = Scale;

        if (RootTransform == Transform)
        {
            root.RootIndex = -1;
        }
        else
        {
            // Convert.ToInt16 throws an OverflowException for an index above 32767, so roots must
            // sit within short range of the array.
            root.RootIndex = Convert.ToInt16(subAssets.FindIndex(x => x.Transform == RootTransform));
        }
    }

    /// <summary>
    /// RootIndex is a short, so a packed root reference is limited to 32767.
    /// </summary>
    public struct Packed
    {
        public float4x4   TransformFromParentToRoot;
        public int        RendererIndex;
        public short      RootIndex;
        public float3     Position;
        public quaternion Rotation;
        public float3     Scale;
    }
}
