using System;
using System.Collections.Generic;
using Bounce.Animation;
using Bounce.BlobAssets;
using Bounce.TaleSpire.Physics;
using Spaghet;
using Spaghet.Compiler;
using Spaghet.Runtime;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Loaded asset bundle for an Asset Pack. There should be one TsAssetResources that's the loaded
/// version of the pack included in each pack. It exists as a prefab, not a scriptable object, because
/// we can't load scriptable objects in asset bundles so we have to store it some way we can load.
/// </summary>
public class TsAssetResources : ScriptRoot
{
    // Make sure the fields here are sorted so that items that rely on others (e.x. animation sets rely on
    // the clips) come latter!
    [SerializeField] public List<TsAssetScript> Scripts;
    [SerializeField] public AssetMeshRenderer[] SubAssetRenderInfo;
    [SerializeField] public TsLight[] LightPrototypes;

    [SerializeField] private ClassicallySerializableBlobAsset _data;

    /// <summary>
    /// Returns false when the serialized blob cannot be turned into a reference; callers that can
    /// cope with missing data should use this instead of GetData.
    /// </summary>
    public bool TryGetData(out BlobAssetReference<Packed> data)
    {
        return _data.TryGetBlobAssetReference(out data);
    }

    /// <summary>
    /// Throws when the blob is unavailable, so only call this where a pack without data is an
    /// error.
    /// </summary>
    public BlobAssetReference<Packed> GetData()
    {
        if (TryGetData(out var compiledData))
        {
            return compiledData;
        }

        throw new Exception("TsAssetResources: Failed to get data");
    }

    /// <summary>
    /// Blob layout of the pack. Field order follows the dependency rule above: scripts and meshes
    /// come before the sub-assets and colliders that refer to them.
    /// </summary>
    public unsafe struct Packed : Spaghet.VM.IScriptResources
    {
        public BlobArray<CompileResults.Packed> Scripts;
        public BlobArray<MultiMeshSet.Packed> MeshSets;

        public BlobArray<TsAnimationClip.Packed> AnimationClips;
        public BlobArray<TsAnimationSequenceSet.Packed> InlineCurves;
        public BlobArray<StaticSubAsset.Packed> StaticSubAssets;
        public BlobArray<DynamicSubAsset.Packed> DynamicSubAssets;

        public BlobArray<StaticBoxCollider.Packed> StaticBoxColliders;
        public BlobArray<StaticMeshCollider.Packed> StaticMeshColliders;
        public BlobArray<DynamicBoxCollider.Packed> DynamicBoxColliders;
        public BlobArray<DynamicMeshCollider.Packed> DynamicMeshColliders;

        /// <summary>
        /// Light counts are kept per static and dynamic group, next to the arrays holding the light
        /// info itself.
        /// </summary>
        public BlobArray<TsLightCount> StaticLightCounts;
        public BlobArray<TsLightCount> DynamicLightCounts;
        public BlobArray<TsStaticLightInfo> StaticLightsInfo;
        public BlobArray<DynamicLightsInfo> DynamicLightsInfo;

        Bounce.Unmanaged.NativeRefView<TsAnimationClip.Packed> Spaghet.VM.IScriptResources.AnimationClips =>
            new Bounce.Unmanaged.NativeRefView<TsAnimationClip.Packed>((TsAnimationClip.Packed*)AnimationClips.GetUnsafePtr(), AnimationClips.Length);
        Bounce.Unmanaged.NativeRefView<TsAnimationSequenceSet.Packed> Spaghet.VM.IScriptResources.InlineCurves =>
            new Bounce.Unmanaged.NativeRefView<TsAnimationSequenceSet.Packed>((TsAnimationSequenceSet.Packed*)InlineCurves.GetUnsafePtr(), InlineCurves.Length);
        Bounce.Unmanaged.NativeRefView<MultiMeshSet.Packed> Spaghet.VM.IScriptResources.MeshSets =>
            new Bounce.Unmanaged.NativeRefView<MultiMeshSet.Packed>((MultiMeshSet.Packed*)MeshSets.GetUnsafePtr(), MeshSets.Length);
    }
}
