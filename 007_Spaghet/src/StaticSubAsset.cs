/*
 * Holds a fixed sub-asset's renderer index and transform from the asset root, and packs them into
 * a Packed struct whose RootIndex is always -1.
 */
using Unity.Mathematics;
using UnityEngine;

public class StaticSubAsset
{
    public Transform RootTransform;
    public int       RendererIndex;
    public float4x4  TRSFromRoot;

    public Transform Transform { get; set; }

    public void Pack<V>(ref BSR.Builder<V> builder, ref Packed root) where V : unmanaged
    {
        root.TransformFromRoot = TRSFromRoot;
        root.RendererIndex     = RendererIndex;
        // Static sub-assets are packed without a parent reference.
        root.RootIndex         = -1;
    }

    public struct Packed
    {
        public float4x4 TransformFromRoot;
        public int      RendererIndex;
        public short    RootIndex;
    }
}
