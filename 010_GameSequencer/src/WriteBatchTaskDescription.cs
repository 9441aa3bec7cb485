/*
 * Holds the inputs for one batch write: a dataset index, placeable id, layout subsection, integer
 * indices and offsets, and native arrays of identifiers, bounds and volume masks.
 */
using Bounce.Unmanaged;
using DataModel;
using Unity.Collections;
using UnityEngine;

public struct WriteBatchTaskDescription
{
    public DataSetIndex DataSetIndex;
    
    public NGuid PlaceableId;

    public LayoutSubsection LayoutsContainingPlaceable;
    
    public int MeshRendererIndex;
    
    public int StaticSubAssetCount;

    public int OutputStartOffset;
    
    public int TsBatchInfoIndex;

    public NativeArray<PlaceableGpuIdentifier> Identifiers;

    public NativeArray<Bounds> Bounds;

    public NativeArray<ushort> VolumeMasks;
}
