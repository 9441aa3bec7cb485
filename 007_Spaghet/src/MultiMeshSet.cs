/*
 * Links one MeshRenderer's transform to a list of renderer indices and writes both into a BSR
 * structure. Pack finds the dynamic sub-asset that shares that transform and stores the index
 * array through the builder.
 */
using Bounce.ManagedCollections;
using UnityEngine;

public sealed class MultiMeshSet
{
    public Transform MeshRendererTransform;
    public int[]     MeshRendererIndices;

    public MultiMeshSet(MeshRenderer meshRenderer, int[] indices)
    {
        MeshRendererTransform = meshRenderer.transform;
        MeshRendererIndices   = indices;
    }

    public void Pack<V>(ref BSR.Builder<V> builder, ref Packed root, DynamicSubAsset[] dynamicSubAssets) where V : unmanaged
    {
        root.DynamicSubAssetIndex = dynamicSubAssets.FindIndex(x => x.Transform == MeshRendererTransform);
        // The builder stores the array and fills root.MeshRendererIndices with the handle that
        // refers to it.
        builder.Pack<int>(ref root.MeshRendererIndices, MeshRendererIndices);
    }

    public struct Packed
    {
        public int            DynamicSubAssetIndex;
        public BSR.Array<int> MeshRendererIndices;
    }
}
