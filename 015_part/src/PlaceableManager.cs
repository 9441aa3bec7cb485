/*
 * Keeps the shared tables that turn a placeable id into per-asset render data and physics
 * colliders, and drives the asynchronous loading that fills them. LoadPlaceablePrototype reserves
 * one slot per sub-asset in the native asset-info list, processes sub-assets that are already
 * loaded, and hands the rest to a LoadingTilePrototype. That object collects asset-load callbacks
 * and, once the last asset arrives, registers the placeable and notifies waiting subscribers by
 * key. Processing an asset shifts the renderer and light indices in its packed blob onto the
 * global renderer list and light prototypes, moves its materials onto indirect shaders, and
 * records a view of the blob by fully qualified id. Registering then copies those views into the
 * reserved slots and runs a Burst job that appends the placeable's colliders to the shared
 * collider list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Bounce;
using Bounce.Collections;
using Bounce.ManagedCollections;
using Bounce.Singletons;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Bounce.BlobAssets;
using Bounce.TaleSpire.Physics;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Profiling;
using Unity.Physics;
using Material = UnityEngine.Material;
using Collider = Unity.Physics.Collider;
using BoxCollider = Unity.Physics.BoxCollider;
using MeshCollider = Unity.Physics.MeshCollider;

/// <summary>
/// Singleton behaviour whose instance fields track in-flight loads and subscribers, while the
/// asset, renderer, shader and collider tables are static. OnSetupInternals creates those tables
/// and DisposeImpl releases them.
/// </summary>
public class PlaceableManager : SimpleSingletonBehaviour<PlaceableManager>
{
    /// <summary>
    /// A party waiting on placeable loads. LoadKey is its identity in the waiting table, so two
    /// subscribers with the same key replace each other there, and Cancel removes by key.
    /// </summary>
    public interface IPlaceableLoadSubscriber
    {
        ulong LoadKey { get; }

        void OnPlaceableLoaded(NGuid placeableId);
    }

    /// <summary>
    /// Tracks one placeable whose sub-assets are still loading. It enters itself in
    /// _loadingPlaceablePrototypes when constructed, so later requests for the same id join it
    /// instead of starting a second load. It removes itself once the last asset has been delivered.
    /// </summary>
    private class LoadingTilePrototype : IAssetLoadSubscriber
    {
        /// <summary>
        /// Fully qualified ids of sub-assets not yet delivered. Each callback removes exactly one,
        /// and the placeable is registered when the set becomes empty.
        /// </summary>
        private readonly HashSet<string> _stillToLoad;
        private readonly NGuid _tileId;
        /// <summary>
        /// Only keys are kept. The live subscriber is looked up in _subscribersWaitingOnLoads at
        /// completion, so a subscriber removed by Cancel is skipped.
        /// </summary>
        private readonly HashList<ulong> _subscribedIPlaceablePrototypeLoadSubscribers = new HashList<ulong>();

        public LoadingTilePrototype(NGuid assetId, HashSet<string> stillToLoad, IPlaceableLoadSubscriber subscriber)
        {
            _tileId = assetId;
            _stillToLoad = stillToLoad;

            // Entered here, before LoadPlaceablePrototype requests any asset, so that concurrent
            // requests for the same id find this object.
            Instance._loadingPlaceablePrototypes[_tileId] = this;

            // A null subscriber still starts the load; the placeable is registered on completion
            // and nobody is notified.
            if (subscriber != null)
            {
                _subscribedIPlaceablePrototypeLoadSubscribers.Add(subscriber.LoadKey);
                Instance._subscribersWaitingOnLoads[subscriber.LoadKey] = subscriber;
            }
        }

        public void Subscribe(IPlaceableLoadSubscriber subscriber)
        {
            // Joining is only valid while loads are outstanding. Once the set empties, this object
            // has been removed from the loading table.
            Bounce.BDebug.AssertHard(_stillToLoad.Count > 0);
            _subscribedIPlaceablePrototypeLoadSubscribers.Add(subscriber.LoadKey);
            Instance._subscribersWaitingOnLoads[subscriber.LoadKey] = subscriber;
        }

        public void OnAssetLoaded(NGuid assetPackId, string assetId, GameObject asset)
        {
            // Another placeable sharing this asset may already have processed it. Processing it
            // again would append its renderers a second time, and the dictionary Add at the end of
            // ProcessAssetForPlaceable would throw on the duplicate id.
            if (!PlaceableManager.HasProcessedAsset(assetId))
            {
                // If the resources can't be read, the dummy asset is substituted but stored under
                // the requested id, so registration still finds render info for this sub-asset.
                PlaceableManager.ProcessAssetForPlaceable(assetPackId, assetId, AssetOrDummy(assetId, asset));
            }

            // Fails hard on a callback for an asset this object did not request or has already
            // heard about.
            Bounce.BDebug.AssertHard(_stillToLoad.Remove(assetId));
            if (_stillToLoad.Count == 0)
            {
                // Registration comes before notification, so a subscriber that checks
                // PlaceableIsRegistered in its callback sees true.
                PlaceableManager.RegisterPlaceable(_tileId);
                for (int i = 0; i < _subscribedIPlaceablePrototypeLoadSubscribers.Count; i++)
                {
                    ulong placeableSubscribeKey = _subscribedIPlaceablePrototypeLoadSubscribers[i];
                    if (Instance._subscribersWaitingOnLoads.TryGetValue(placeableSubscribeKey, out IPlaceableLoadSubscriber ipsl)) ipsl.OnPlaceableLoaded(_tileId);
                }

                Instance._loadingPlaceablePrototypes.Remove(_tileId);
            }

        }
    }

    /// <summary>
    /// Placeables with outstanding asset loads, keyed by id, holding at most one entry per id.
    /// </summary>
    private readonly DictionaryList<NGuid, LoadingTilePrototype> _loadingPlaceablePrototypes = new DictionaryList<NGuid, LoadingTilePrototype>();

    /// <summary>
    /// Subscribers by LoadKey. Removing an entry here, as Cancel does, is what stops a subscriber
    /// from being notified.
    /// </summary>
    private readonly Dictionary<ulong, IPlaceableLoadSubscriber> _subscribersWaitingOnLoads = new Dictionary<ulong, IPlaceableLoadSubscriber>();

    /// <summary>
    /// Lookup tables filled once in OnSetupInternals. The indirect map takes both each configured
    /// source name and its standard replacement's name to the indirect shader; the standard map
    /// takes the source name only.
    /// </summary>
    private static readonly Dictionary<string, Shader> _standardShaderReplacements = new Dictionary<string, Shader>(10);
    private static readonly Dictionary<string, Shader> _indirectShaderReplacements = new Dictionary<string, Shader>(10);
    /// <summary>
    /// Names of the replacement shaders themselves. The Replace methods leave these shaders in
    /// place instead of applying the fallback.
    /// </summary>
    private static readonly HashSet<string> _shaderReplacementTargetNames = new HashSet<string>();

    /// <summary>
    /// Per-asset caps used by BuildAssetColliders; 255 is the largest count a byte holds, and the
    /// collider counts are stored as bytes.
    /// </summary>
    public const int MAX_STATIC_COLLIDER_COUNT = 255;
    public const int MAX_DYNAMIC_COLLIDER_COUNT = 255;

    private static Shader _fallbackIndirectShader;
    private static Shader _fallbackStandardShader;

    /// <summary>
    /// Every packed resource blob taken from a processed asset, grouped by pack id, so DisposeImpl
    /// can dispose them. The render-info views and the rebased indices live inside these blobs.
    /// </summary>
    private static readonly Dictionary<NGuid, List<BlobAssetReference<TsAssetResources.Packed>>> _perPackBlobReferences = new Dictionary<NGuid, List<BlobAssetReference<TsAssetResources.Packed>>>();

    /// <summary>
    /// Global renderer list. Sub-asset RendererIndex values and mesh-set indices are shifted to
    /// index into it. It only grows during a session.
    /// </summary>
    private static readonly List<AssetMeshRenderer> _assetMeshRenderers = new List<AssetMeshRenderer>(1024);
    /// <summary>
    /// Fully qualified asset id to a view of its processed blob. An entry here is what marks an
    /// asset as processed.
    /// </summary>
    private static readonly Dictionary<string, BlobView<TsAssetResources.Packed>> _assetToRenderInfoMap = new Dictionary<string, BlobView<TsAssetResources.Packed>>();

    /// <summary>
    /// Colliders appended by BuildAssetColliders, contiguous per placeable.
    /// </summary>
    private static NativeList<PlaceableAssetCollider> _placeableAssetColliders;
    /// <summary>
    /// One slot per sub-asset of each reserved placeable, contiguous per placeable, in the order of
    /// the placeable's asset list.
    /// </summary>
    private static NativeList<PlaceableLocalAssetData> _placeablesAssetInfo;

    /// <summary>
    /// Placeable id to its slot range in _placeablesAssetInfo plus a registered flag. A reserved
    /// placeable that is still loading is present but not registered.
    /// </summary>
    private static NativeHashMap<NGuid, PlaceableLoadState> _placeableInfoMap;

    public static int AssetMeshRendererCount => _assetMeshRenderers.Count;

    /// <summary>
    /// Resolved by layer name once in setup. Each source collider is built twice, once with each
    /// filter.
    /// </summary>
    private static CollisionFilter _tileCollisionFilter;
    private static CollisionFilter _propCollisionFilter;

    [SerializeField]
    private PhysicMaterial TilePhysicsMaterial;

    /// <summary>
    /// Converted once in setup from the serialized material, or from BouncePhysics.DefaultMaterial
    /// when none is assigned.
    /// </summary>
    private static Unity.Physics.Material _defaultTilePhysicsMaterial;

    protected override void OnSetupInternals()
    {
        // Persistent allocations with an initial capacity of 512, released in DisposeImpl.
        _placeablesAssetInfo = new NativeList<PlaceableLocalAssetData>(512, Allocator.Persistent);
        _placeableInfoMap = new NativeHashMap<NGuid, PlaceableLoadState>(512, Allocator.Persistent);
        _placeableAssetColliders = new NativeList<PlaceableAssetCollider>(512, Allocator.Persistent);

        _tileCollisionFilter = BouncePhysicsLayers.GetCollisionFilterByLayerName("Tile");
        _propCollisionFilter = BouncePhysicsLayers.GetCollisionFilterByLayerName("Props");

        ShaderReplacementSettings replaceSettings = ShaderReplacementSettings.ReplacementSettings;
        // Entries are paired by index. The count is bounded by the name list and the indirect
        // list, and the standard list is read at the same index. For example, 3 names and 2
        // indirect shaders give 2 pairs.
        int shaderReplacementCount = math.min(replaceSettings.ShaderNames.Count, replaceSettings.ReplacementIndirectShaders.Count);
        for (int i = 0; i < shaderReplacementCount; i++)
        {
            Shader indirect = replaceSettings.ReplacementIndirectShaders[i];
            Shader standard = replaceSettings.ReplacementStandardShaders[i];

            _indirectShaderReplacements[replaceSettings.ShaderNames[i]] = indirect;
            // Mapping the standard replacement's name as well lets a material already on the
            // standard variant be switched to the indirect one.
            _indirectShaderReplacements[standard.name] = indirect;
            _standardShaderReplacements[replaceSettings.ShaderNames[i]] = standard;

            // Recording both replacements as targets keeps ReplaceShader* from sending an already
            // replaced shader to the fallback.
            _shaderReplacementTargetNames.Add(indirect.name);
            _shaderReplacementTargetNames.Add(standard.name);
        }

        _fallbackIndirectShader = replaceSettings.FallbackIndirectShader;
        _fallbackStandardShader = replaceSettings.FallbackStandardShader;

        // A null serialized material falls back to the physics default.
        _defaultTilePhysicsMaterial =
            BouncePhysics.ConvertMaterial(TilePhysicsMaterial == null ? BouncePhysics.DefaultMaterial : TilePhysicsMaterial,
                                          null, false);
    }

    protected override void OnInstanceSetup()
    {
        // Processes the dummy asset under its own id, using the shader tables filled in
        // OnSetupInternals, so its render info exists before any placeable is requested.
        GameObject dummyAsset = AssetLoadManager.Instance.GetDummyAsset();
        ProcessAssetForPlaceable(AssetLoadManager.DummyAssetPackId, AssetLoadManager.DummyAssetFullyQualifiedId, dummyAsset);
    }

    protected override void OnInstanceDestroy()
    {
        DisposeImpl();
    }

    /// <summary>
    /// Native containers are disposed only if created, and then reset to default so that IsCreated
    /// reads false and a repeat call skips them.
    /// </summary>
    private static void DisposeImpl()
    {
        if (_placeablesAssetInfo.IsCreated) _placeablesAssetInfo.Dispose();
        _placeablesAssetInfo = default;

        if (_placeableInfoMap.IsCreated) _placeableInfoMap.Dispose();
        _placeableInfoMap = default;

        if (_placeableAssetColliders.IsCreated) _placeableAssetColliders.Dispose();
        _placeableAssetColliders = default;

        // Each blob stashed by ProcessAssetForPlaceable is disposed here, one pack at a time.
        foreach (KeyValuePair<NGuid, List<BlobAssetReference<TsAssetResources.Packed>>> kvp in _perPackBlobReferences)
        {
            kvp.Deconstruct(out NGuid _, out List<BlobAssetReference<TsAssetResources.Packed>> list);
            List<BlobAssetReference<TsAssetResources.Packed>> assetRendererRefs = list;
            int assetRendererCount = assetRendererRefs.Count;
            for (int i = 0; i < assetRendererCount; i++) assetRendererRefs[i].Dispose();
        }
        _perPackBlobReferences.Clear();
        // The render infos are views into those blobs and the renderers are indexed from them: the next session
        // (a board scene loaded again) processes its assets anew.
        _assetToRenderInfoMap.Clear();
        _assetMeshRenderers.Clear();
    }

    /// <summary> IMPORTANT MAIN THREAD ONLY. </summary>
    public static bool PlaceableIsRegistered(NGuid id) => PlaceableIsRegistered(_placeableInfoMap, id);

    /// <summary>
    /// Overload taking the map explicitly, for Burst code that got the map from
    /// GetInternalPlaceableData. A placeable that is reserved but still loading is found in the map
    /// yet returns false.
    /// </summary>
    [BurstCompile]
    public static bool PlaceableIsRegistered(NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap, NGuid id)
    {
        return placeableInfoMap.TryGetValue(id, out PlaceableLoadState coordInfo) && coordInfo.IsRegistered;
    }

    /// <summary>
    /// Both overloads read a RendererIndex that ProcessAssetForPlaceable has already shifted.
    /// Callers must not pass a sub-asset whose index is -1 (no renderer), which list indexing
    /// rejects.
    /// </summary>
    public static AssetMeshRenderer GetAssetMeshRenderer(ref StaticSubAsset.Packed subAsset)
    {
        return GetAssetMeshRendererByIndex(subAsset.RendererIndex);
    }

    public static AssetMeshRenderer GetAssetMeshRenderer(ref DynamicSubAsset.Packed subAsset)
    {
        return GetAssetMeshRendererByIndex(subAsset.RendererIndex);
    }

    public static AssetMeshRenderer GetAssetMeshRendererByIndex(int assetMeshRendererIndex)
    {
        return _assetMeshRenderers[assetMeshRendererIndex];
    }

    /// <summary>
    /// Hands out the native containers themselves, struct handles over the same memory, so jobs
    /// read the live tables. The handles stop being usable after DisposeImpl.
    /// </summary>
    public static void GetInternalPlaceableData(out NativeList<PlaceableLocalAssetData> placeableAssetInfo, out NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap, out NativeList<PlaceableAssetCollider> placeableAssetColliders)
    {
        placeableAssetInfo = _placeablesAssetInfo;
        placeableInfoMap = _placeableInfoMap;
        placeableAssetColliders = _placeableAssetColliders;
    }

    /// <summary>
    /// Also succeeds for a placeable that is reserved but not yet registered, whose slots may still
    /// hold default values.
    /// </summary>
    public static bool TryGetAssetDataIndexForPlaceable(NGuid placeableId, out AssetsDataView.Index assetsData)
    {
        return TryGetAssetDataIndexForPlaceable(_placeableInfoMap, placeableId, out assetsData);
    }

    /// <summary>
    /// Copies the slot range out of the load state. On a miss, it returns a default index and
    /// false.
    /// </summary>
    [BurstCompile]
    public static bool TryGetAssetDataIndexForPlaceable(NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap, NGuid placeableId, out AssetsDataView.Index assetsData)
    {
        if (placeableInfoMap.TryGetValue(placeableId, out PlaceableLoadState loadState))
        {
            assetsData = loadState.Index;
            return true;
        }
        assetsData = default;
        return false;
    }

    /// <summary>
    /// Cancels the load for the specified subscriber.
    /// The subscriber will no longer be notified when the placeables it requested finish loading.
    /// Loading itself carries on.
    /// </summary>
    /// <param name="subscriber"></param>
    ///
    /// <returns>true if the subscriber was waiting on a load</returns>
    public bool Cancel(IPlaceableLoadSubscriber subscriber)
    {
        // The LoadingTilePrototype keeps the key, but completion looks each key up in this table,
        // so removing it here is enough.
        return _subscribersWaitingOnLoads.Remove(subscriber.LoadKey);
    }

    /// <summary>
    /// Ensures that the placeable is loaded and in a usable state.
    /// </summary>
    ///
    /// <param name="subscriber"></param>
    /// <param name="placeableId"></param>
    /// <returns>is placeable already loaded</returns>
    public bool LoadPlaceablePrototype(IPlaceableLoadSubscriber subscriber, NGuid placeableId)
    {
        // Returns true without subscribing. The subscriber gets no callback for a placeable that
        // is already registered.
        if (PlaceableIsRegistered(placeableId)) return true;

        // Joins a load already in progress. With a null subscriber, this only reports that loading
        // is under way.
        if (_loadingPlaceablePrototypes.TryGetValue(placeableId, out LoadingTilePrototype loadingTilePrototype))
        {
            if (subscriber != null) loadingTilePrototype.Subscribe(subscriber);
            return false;
        }

        if (AssetDb.TryGetPlaceableData(placeableId, out BlobView<PlaceableData> tileData))
        {
            // A placeable the info map doesn't know yet gets its slots now, as a dummy does below,
            // so registering it finds them.
            if (!_placeableInfoMap.ContainsKey(placeableId)) ReservePlaceable(ref tileData.Value);

            // Keyed by asset id, so a sub-asset listed twice in the placeable is requested once.
            // The id set becomes _stillToLoad.
            Dictionary<string, BlobView<AssetLoaderData.Packed>> toLoad = new Dictionary<string, BlobView<AssetLoaderData.Packed>>();
            ref BlobArray<AssetLoaderData.Packed> tileAssets = ref tileData.Value.Assets;
            int tileAssetsLength = tileAssets.Length;
            for (int i = 0; i < tileAssetsLength; i++)
            {
                string assetId = tileAssets[i].GenFullyQualifiedId();
                // Only the Loaded status counts. Any other status, including a load already in
                // progress, sends the asset to toLoad.
                if (AssetLoadManager.Instance.TryGetAsset(assetId, out GameObject result) == AssetLoadManager.AssetLoadStatus.Loaded)
                {
                    if (!HasProcessedAsset(assetId))
                    {
                        ProcessAssetForPlaceable(tileAssets[i].AssetPackId, assetId, AssetOrDummy(assetId, result));
                    }
                }
                else
                {
                    toLoad[assetId] = tileAssets.TakeView(i);
                }
            }

            // Every sub-asset was already available, so the placeable is registered on this call
            // and the subscriber gets no callback.
            if (toLoad.Count == 0)
            {
                RegisterPlaceable(placeableId);
                return true;
            }

            // The subscriber is attached here and notified from OnAssetLoaded when the last id has
            // left the set.
            loadingTilePrototype = new LoadingTilePrototype(placeableId, new HashSet<string>(toLoad.Keys), subscriber);
            foreach (KeyValuePair<string, BlobView<AssetLoaderData.Packed>> kvp in toLoad)
            {
                kvp.Deconstruct(out string assetId, out BlobView<AssetLoaderData.Packed> blobView);
                // Each missing asset is requested with the loading prototype as its callback
                // target.
                AssetLoadManager.Instance.LoadAssetPrototype(assetId, blobView, loadingTilePrototype);
            }

            return false;
        }

        // This is so bad, but this whole thing is so old it doesn't matter
        BlobView<PlaceableData> dummyBlobView = AssetDb.AddIdAsDummyPlaceable(placeableId);

        // Reservation must come before registration: RegisterPlaceable reads the slot range from
        // the info map and asserts it matches the asset count.
        ReservePlaceable(ref dummyBlobView.Value);
        RegisterPlaceable(placeableId);

        return true;
    }

    /// <summary>
    /// An asset whose resources can't be read (no TsAssetResources, or packed data that doesn't
    /// load) is set up as the dummy asset.
    /// </summary>
    private static GameObject AssetOrDummy(string assetId, GameObject asset)
    {
        // TryGetData serves only as a check here; ProcessAssetForPlaceable reads the data again
        // through GetData.
        TsAssetResources resources = asset.GetComponent<TsAssetResources>();
        if (resources != null && resources.TryGetData(out _)) return asset;

        Debug.LogWarning("Asset failed to load from bundle. AssetId=" + assetId);

        Debug.Log($"~ Setting up {assetId} as a dummy asset");
        GameObject dummyAsset = AssetLoadManager.Instance.GetDummyAsset();
        // If the dummy asset itself can't be read, swapping it in again would fail the same way,
        // so the load stops here with an exception.
        if (ReferenceEquals(dummyAsset, asset)) throw new Exception($"Recursive dummy asset failure");
        return dummyAsset;
    }

    private static bool HasProcessedAsset(string fullyQualifiedAssetId)
    {
        return _assetToRenderInfoMap.ContainsKey(fullyQualifiedAssetId);
    }

    /// <summary>
    /// Shifts the indices inside the asset's packed blob in place, so it must run once per blob; a
    /// second pass would add the offsets again. HasProcessedAsset is the guard callers use.
    /// </summary>
    private static void ProcessAssetForPlaceable(NGuid assetPackId, string fullyQualifiedAssetId, GameObject asset)
    {
        TsAssetResources assetResources = asset.GetComponent<TsAssetResources>();
        BDebug.AssertHard(assetResources != null, $"RegisterAsset: BUG - tsResources was null. Should have been caught earlier");

        BlobAssetReference<TsAssetResources.Packed> assetResourcesPacked = assetResources.GetData();
        // Stashed so DisposeImpl can dispose it. The view stored at the end points into this same
        // blob.
        StashBlobRefForPack(assetPackId, assetResourcesPacked);

        // RegisterLights returns where this asset's light prototypes start. Light indices are
        // shifted by it the same way renderer indices are shifted by the renderer offset.
        int lightProtoTypeIndexOffset = PlaceableLightManager.RegisterLights(assetResources.LightPrototypes);

        int tsResourcesSubAssetRenderIndexOffset;
        // Read before this asset's renderers are appended, so it is the global index of its first
        // renderer. With 40 renderers already listed, local index 2 becomes 42, while -1 (no
        // renderer) is left as is.
        int rendererListIndexOffset = _assetMeshRenderers.Count;
        ref BlobArray<StaticSubAsset.Packed> staticSubAssets = ref assetResourcesPacked.Value.StaticSubAssets;
        for (int i = 0; i < staticSubAssets.Length; i++)
        {
            if (staticSubAssets[i].RendererIndex != -1)
            {
                staticSubAssets[i].RendererIndex += rendererListIndexOffset;
            }
        }

        ref BlobArray<DynamicSubAsset.Packed> dynamicSubAssets = ref assetResourcesPacked.Value.DynamicSubAssets;
        for (int i = 0; i < dynamicSubAssets.Length; i++)
        {
            if (dynamicSubAssets[i].RendererIndex != -1)
            {
                dynamicSubAssets[i].RendererIndex += rendererListIndexOffset;
            }
        }

        // Light indices have no -1 case; every entry in all four light arrays is shifted.
        ref BlobArray<TsStaticLightInfo> staticLightInfos = ref assetResourcesPacked.Value.StaticLightsInfo;
        for (int i = 0; i < staticLightInfos.Length; i++)
        {
            staticLightInfos[i].LightPrototypeIndex += lightProtoTypeIndexOffset;
        }

        ref BlobArray<DynamicLightsInfo> dynamicLightInfos = ref assetResourcesPacked.Value.DynamicLightsInfo;
        for (int i = 0; i < dynamicLightInfos.Length; i++)
        {
            dynamicLightInfos[i].LightPrototypeIndex += lightProtoTypeIndexOffset;
        }

        ref BlobArray<TsLightCount> staticLightCounts = ref assetResourcesPacked.Value.StaticLightCounts;
        for (int i = 0; i < staticLightCounts.Length; i++)
        {
            staticLightCounts[i].LightPrototypeIndex += lightProtoTypeIndexOffset;
        }

        ref BlobArray<TsLightCount> dynamicLightCounts = ref assetResourcesPacked.Value.DynamicLightCounts;
        for (int i = 0; i < dynamicLightCounts.Length; i++)
        {
            dynamicLightCounts[i].LightPrototypeIndex += lightProtoTypeIndexOffset;
        }

        // Mesh sets list renderer indices too, and they are shifted with the same offset and the
        // same -1 exception.
        ref BlobArray<MultiMeshSet.Packed> meshSetsPacked = ref assetResourcesPacked.Value.MeshSets;
        for (int i = 0; i < meshSetsPacked.Length; i++)
        {
            ref BSR.Array<int> meshRendererIndices = ref meshSetsPacked[i].MeshRendererIndices;
            for (int j = 0; j < meshRendererIndices.Length; j++)
            {
                if (meshRendererIndices[j] != -1)
                    meshRendererIndices[j] += rendererListIndexOffset;
            }
        }

        {
            // Renderer entries are modified before being appended. The occluder defaults to the
            // render mesh, and each entry gets its own material copy, so the shader swap leaves
            // the asset's source material unchanged.
            tsResourcesSubAssetRenderIndexOffset = assetResources.SubAssetRenderInfo.Length;
            for (int i = 0; i < tsResourcesSubAssetRenderIndexOffset; i++)
            {
                AssetMeshRenderer mr = assetResources.SubAssetRenderInfo[i];
                if (mr.OccluderMesh == null) mr.OccluderMesh = mr.Mesh;

                Material mat = new Material(mr.Material);
                ReplaceShaderWithIndirectVariant(mat);
                mr.Material = mat;
            }
        }

        // Appended in local-index order, which keeps the shifted indices pointing at the right
        // entries.
        _assetMeshRenderers.AddRange(assetResources.SubAssetRenderInfo);
        // Caps the total at fewer than ushort.MaxValue (65535) renderers.
        Bounce.BDebug.AssertHard(_assetMeshRenderers.Count < ushort.MaxValue,
                           "Too many AssetMeshRenderers registered with system");

        // Dictionary Add throws if the id was already processed, which the HasProcessedAsset
        // checks at each call site rule out.
        _assetToRenderInfoMap.Add(fullyQualifiedAssetId, assetResourcesPacked.TakeView());
    }

    /// <summary>
    /// Configured source names and standard replacement names map to the indirect shader, and a
    /// shader that is already a replacement target is kept. Any other shader gets the indirect
    /// fallback. A null material or shader is left alone.
    /// </summary>
    private static void ReplaceShaderWithIndirectVariant(Material mat)
    {
        if (mat == null || mat.shader == null) return;

        string shaderName = mat.shader.name;
        if (_indirectShaderReplacements.TryGetValue(shaderName, out Shader replacementShader))
        {
            mat.shader = replacementShader;
        }
        else if (!_shaderReplacementTargetNames.Contains(shaderName))
        {
            mat.shader = _fallbackIndirectShader;
        }
    }

    /// <summary>
    /// Counterpart for the standard variant, where only configured source names map. A replacement
    /// target, whether indirect or standard, is left as is, and any other shader gets the standard
    /// fallback.
    /// </summary>
    public static void ReplaceShaderWithStandardVariant(Material mat)
    {
        if (mat == null || mat.shader == null) return;

        string shaderName = mat.shader.name;
        if (_standardShaderReplacements.TryGetValue(shaderName, out Shader replacementShader))
        {
            mat.shader = replacementShader;
        }
        else if (!_shaderReplacementTargetNames.Contains(shaderName))
        {
            mat.shader = _fallbackStandardShader;
        }
    }

    /// <summary>
    /// Creates the pack's list on first use. Blobs are appended without a duplicate check.
    /// </summary>
    private static void StashBlobRefForPack(NGuid assetPackId, BlobAssetReference<TsAssetResources.Packed> blobRef)
    {
        if (!_perPackBlobReferences.TryGetValue(assetPackId, out List<BlobAssetReference<TsAssetResources.Packed>> list))
        {
            list = new List<BlobAssetReference<TsAssetResources.Packed>>();
            _perPackBlobReferences.Add(assetPackId, list);
        }
        list.Add(blobRef);
    }

    private static void ReservePlaceable(ref PlaceableData placeableData)
    {
        ReservePlaceable(_placeablesAssetInfo, _placeableInfoMap, ref placeableData);
    }

    /// <summary>
    /// Appends one default slot per entry in the placeable's asset list and records the base index
    /// and count. For example, with 10 slots used, a placeable with 3 assets gets slots 10 to 12,
    /// stored as base 10 and count 3. Callers check the map first so each id is reserved once.
    /// </summary>
    [BurstCompile]
    public static void ReservePlaceable(NativeList<PlaceableLocalAssetData> placeableAssetInfo, NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap, ref PlaceableData placeableData)
    {
        int baseIndex = placeableAssetInfo.Length;

        ref BlobArray<AssetLoaderData.Packed> subAssets = ref placeableData.Assets;
        int subAssetLength = 0;
        for (int i = 0; i < subAssets.Length; i++)
        {
            PlaceableLocalAssetData emptySlot = default;
            placeableAssetInfo.Add(ref emptySlot);
            subAssetLength++;
        }

        placeableInfoMap.Add(placeableData.Id, new PlaceableLoadState(baseIndex, subAssetLength));
    }

    /// <summary>
    /// Expects a prior reservation whose non-zero count matches the placeable's asset list. It
    /// marks the state registered, fills each slot from the render-info map in asset-list order,
    /// then builds the colliders.
    /// </summary>
    private static void RegisterPlaceable(NGuid tileId)
    {
        PlaceableLoadState loadState = _placeableInfoMap[tileId];
        BDebug.AssertHard(loadState.Index.Count != 0, "Registered placeable with no assets");

        BlobView<PlaceableData> data = AssetDb.GetPlaceableData(tileId);
        ref BlobArray<AssetLoaderData.Packed> subAssets = ref data.Value.Assets;
        BDebug.AssertHard(subAssets.Length == loadState.Index.Count, "Mismatch in reserved and actual asset count");
        // The state is written back as the value returned by ToRegistered, which keeps the same
        // slot range.
        _placeableInfoMap[tileId] = loadState.ToRegistered();

        int dex = loadState.Index.BaseIndex;
        for (int i = 0; i < subAssets.Length; i++)
        {
            ref AssetLoaderData.Packed assetLoaderData = ref subAssets[i];
            string packedId = assetLoaderData.GenFullyQualifiedId();
            // A sub-asset that was never processed leaves its slot at its default value and only
            // logs a warning.
            if (_assetToRenderInfoMap.TryGetValue(packedId, out BlobView<TsAssetResources.Packed> subAssetRenderInfo))
            {
                _placeablesAssetInfo[dex] = new PlaceableLocalAssetData(assetLoaderData.Position,
                                                                        assetLoaderData.Rotation,
                                                                        assetLoaderData.Scale,
                                                                        subAssetRenderInfo);
            }
            else
            {
                Debug.LogWarning("Could not find subasset-render-info for " + packedId);
            }

            dex++;
        }

        // Scratch vertex buffer reused for every mesh collider in the job. Its disposal is chained
        // to the job handle, and the handle is completed at once, so the colliders exist when this
        // method returns.
        NativeList<float3> tempVerts = new NativeList<float3>(0, Allocator.TempJob);
        JobHandle jobHandle = BuildAssetColliders.Create(data,
                                                         loadState.Index,
                                                         _tileCollisionFilter,
                                                         _propCollisionFilter,
                                                         _placeablesAssetInfo,
                                                         _placeableAssetColliders,
                                                         tempVerts,
                                                         _defaultTilePhysicsMaterial).Schedule();
        tempVerts.Dispose(jobHandle);
        jobHandle.Complete();
    }

    /// <summary>
    /// Builds physics colliders for one placeable from the packed collider data of each of its
    /// sub-assets. Each source collider yields two colliders, one with the tile filter and one with
    /// the prop filter.
    /// </summary>
    [BurstCompile(CompileSynchronously = true)]
    private struct BuildAssetColliders : IJob
    {
        private BlobView<PlaceableData> _tileData;
        private AssetsDataView.Index _index;
        private NativeList<PlaceableLocalAssetData> _placeableAssetInfo;
        private NativeList<PlaceableAssetCollider> _colliders;
        private NativeList<float3> _tempVerts;
        private CollisionFilter _tile;
        private CollisionFilter _prop;
        private Unity.Physics.Material _material;

        public static BuildAssetColliders Create(BlobView<PlaceableData> tileData,
                                                 AssetsDataView.Index index,
                                                 CollisionFilter tile,
                                                 CollisionFilter prop,
                                                 NativeList<PlaceableLocalAssetData> placeableAssetInfo,
                                                 NativeList<PlaceableAssetCollider> colliders,
                                                 NativeList<float3> tempVerts,
                                                 Unity.Physics.Material material)
        {
            return new BuildAssetColliders
            {
                _tileData = tileData,
                _index = index,
                _placeableAssetInfo = placeableAssetInfo,
                _tile = tile,
                _prop = prop,
                _colliders = colliders,
                _tempVerts = tempVerts,
                _material = material
            };
        }

        public void Execute()
        {
            NativeList<PlaceableAssetCollider> staticTileColliders = new NativeList<PlaceableAssetCollider>(4, Allocator.Temp);
            NativeList<PlaceableAssetCollider> dynamicTileColliders = new NativeList<PlaceableAssetCollider>(4, Allocator.Temp);
            NativeList<PlaceableAssetCollider> staticPropColliders = new NativeList<PlaceableAssetCollider>(4, Allocator.Temp);
            NativeList<PlaceableAssetCollider> dynamicPropColliders = new NativeList<PlaceableAssetCollider>(4, Allocator.Temp);
            // Start of this placeable's range in the shared collider list, taken before anything
            // is appended.
            int readBase = _colliders.Length;

            AssetsDataView dataView = _index.GetView(_placeableAssetInfo);
            for (int i = 0; i < dataView.Length; i++)
            {
                PlaceableLocalAssetData baseData = dataView[i];
                ref TsAssetResources.Packed resources = ref baseData.Resources;
                float3 localPosWithinPlaceable = baseData.PlaceableLocalPosition;
                quaternion localRotWithinPlaceable = baseData.PlaceableLocalRotation;
                float3 localScaleWithinPlaceable = baseData.PlaceableLocalScale;

                AssetExecute(localPosWithinPlaceable,
                             localRotWithinPlaceable,
                             localScaleWithinPlaceable,
                             ref resources,
                             staticTileColliders,
                             dynamicTileColliders,
                             staticPropColliders,
                             dynamicPropColliders,
                             _tile,
                             _prop,
                             _tempVerts,
                             _material);
            }

            // Appended as static tile, static prop, dynamic tile, dynamic prop. The prop counts
            // equal the tile counts because each source collider makes one of each. With readBase
            // 100, 3 static and 2 dynamic: static tile 100–102, static prop 103–105, dynamic tile
            // 106–107, dynamic prop 108–109.
            int staticCount = staticTileColliders.Length;
            int dynamicCount = dynamicTileColliders.Length;
            _colliders.AddRange(staticTileColliders);
            _colliders.AddRange(staticPropColliders);
            _colliders.AddRange(dynamicTileColliders);
            _colliders.AddRange(dynamicPropColliders);
            // Written into the placeable's own blob data, where later readers find the range; the
            // two counts are stored as bytes.
            _tileData.Value.AssetCollidersIndex = new AssetCollidersIndex(readBase, (byte)staticCount, (byte)dynamicCount);
        }

        private static void AssetExecute(float3 localPosWithinPlaceable,
                                         quaternion localRotWithinPlaceable,
                                         float3 localScaleWithinPlaceable,
                                         ref TsAssetResources.Packed resources,
                                         NativeList<PlaceableAssetCollider> staticTileColliders,
                                         NativeList<PlaceableAssetCollider> dynamicTileColliders,
                                         NativeList<PlaceableAssetCollider> staticPropColliders,
                                         NativeList<PlaceableAssetCollider> dynamicPropColliders,
                                         CollisionFilter tileFilter,
                                         CollisionFilter propFilter,
                                         NativeList<float3> tmpVerts,
                                         Unity.Physics.Material material)
        {
            // Smallest scale axis, used to scale bevel radii.
            float minScale = math.cmin(localScaleWithinPlaceable);
            // Per-asset budgets. Box colliders use them first and mesh colliders take what
            // remains; for example, 250 static boxes leave room for 5 static meshes.
            int staticColliderCount = MAX_STATIC_COLLIDER_COUNT;
            int dynamicColliderCount = MAX_DYNAMIC_COLLIDER_COUNT;

            {
                ref BlobArray<StaticBoxCollider.Packed> staticBoxColliders = ref resources.StaticBoxColliders;
                int staticBoxCount = math.min(staticBoxColliders.Length, staticColliderCount);
                staticColliderCount -= (byte)staticBoxCount;

                for (int i = 0; i < staticBoxCount; i++)
                {
                    StaticBoxCollider.Packed boxCol = staticBoxColliders[i];
                    float3 scaledSize = boxCol.Size * localScaleWithinPlaceable;
                    // A quarter of the smallest scaled side, used as the bevel's upper bound; size
                    // (2, 1, 4) gives 0.25.
                    float halfExtent = math.cmin(scaledSize / 4);
                    // Static boxes are placed in placeable space: the center is scaled, rotated
                    // and offset, and the orientation is composed with the placeable rotation.
                    BoxGeometry geo = new BoxGeometry
                    {
                        Center = math.mul(localRotWithinPlaceable, boxCol.Center * localScaleWithinPlaceable) + localPosWithinPlaceable,
                        Orientation = math.mul(localRotWithinPlaceable, boxCol.Orientation),
                        Size = scaledSize,
                        BevelRadius = ProcessBevelRadius(boxCol.BevelRadius, minScale, halfExtent)
                    };

                    PhysicsBlobReference<Collider> tileCol = BoxCollider.Create(geo, tileFilter, material);
                    PlaceableAssetCollider tileCollider = new PlaceableAssetCollider(tileCol);
                    staticTileColliders.Add(ref tileCollider);

                    PhysicsBlobReference<Collider> propCol = BoxCollider.Create(geo, propFilter, material);
                    PlaceableAssetCollider propCollider = new PlaceableAssetCollider(propCol);
                    staticPropColliders.Add(ref propCollider);
                }
            }

            {
                ref BlobArray<StaticMeshCollider.Packed> staticMeshColliders = ref resources.StaticMeshColliders;
                int staticMeshCount = math.min(staticMeshColliders.Length, staticColliderCount);

                for (int i = 0; i < staticMeshCount; i++)
                {
                    ref StaticMeshCollider.Packed meshColData = ref staticMeshColliders[i];
                    // The scratch list is refilled for each mesh, because TransformMeshVerts
                    // rewrites the vertices in place.
                    tmpVerts.Clear();
                    tmpVerts.AddRange(meshColData.MeshData.Vertices.AsTempArray());
                    TransformMeshVerts(tmpVerts, localPosWithinPlaceable, localRotWithinPlaceable, localScaleWithinPlaceable);

                    // Convex data becomes a generated hull. Otherwise the vertices and the stored
                    // triangles form a triangle mesh collider.
                    if (meshColData.MeshData.Convex)
                    {
                        ConvexHullGenerationParameters genParams = ConvexHullGenerationParameters.Default;
                        PhysicsBlobReference<Collider> tileCol = ConvexCollider.Create(tmpVerts, genParams, tileFilter, material);
                        PlaceableAssetCollider tileCollider = new PlaceableAssetCollider(tileCol);
                        staticTileColliders.Add(ref tileCollider);

                        PhysicsBlobReference<Collider> propCol = ConvexCollider.Create(tmpVerts, genParams, propFilter, material);
                        PlaceableAssetCollider propCollider = new PlaceableAssetCollider(propCol);
                        staticPropColliders.Add(ref propCollider);
                    }
                    else
                    {
                        NativeArray<int3> tris = meshColData.MeshData.Triangles.AsTempArray();
                        PhysicsBlobReference<Collider> tileCol = MeshCollider.Create(tmpVerts, tris, tileFilter, material);
                        PlaceableAssetCollider tileCollider = new PlaceableAssetCollider(tileCol);
                        staticTileColliders.Add(ref tileCollider);

                        PhysicsBlobReference<Collider> propCol = MeshCollider.Create(tmpVerts, tris, propFilter, material);
                        PlaceableAssetCollider propCollider = new PlaceableAssetCollider(propCol);
                        staticPropColliders.Add(ref propCollider);
                    }
                }
            }

            {
                ref BlobArray<DynamicBoxCollider.Packed> dynamicBoxColliders = ref resources.DynamicBoxColliders;
                int dynamicBoxCount = math.min(dynamicBoxColliders.Length, dynamicColliderCount);
                dynamicColliderCount -= (byte)dynamicBoxCount;

                for (int i = 0; i < dynamicBoxCount; i++)
                {
                    DynamicBoxCollider.Packed boxCol = dynamicBoxColliders[i];
                    float3 scaledSize = boxCol.Size * localScaleWithinPlaceable;
                    float halfExtent = math.cmin(scaledSize / 4);
                    // Dynamic boxes are only scaled, at identity orientation, without the
                    // placeable position or rotation that static boxes receive.
                    BoxGeometry geo = new BoxGeometry
                    {
                        Center = boxCol.Center * localScaleWithinPlaceable,
                        Orientation = quaternion.identity,
                        Size = scaledSize,
                        BevelRadius = ProcessBevelRadius(boxCol.BevelRadius, minScale, halfExtent)
                    };

                    PhysicsBlobReference<Collider> tileCol = BoxCollider.Create(geo, tileFilter, material);
                    PlaceableAssetCollider tileCollider = new PlaceableAssetCollider(tileCol);
                    dynamicTileColliders.Add(ref tileCollider);

                    PhysicsBlobReference<Collider> propCol = BoxCollider.Create(geo, propFilter, material);
                    PlaceableAssetCollider propCollider = new PlaceableAssetCollider(propCol);
                    dynamicPropColliders.Add(ref propCollider);
                }
            }

            {
                ref BlobArray<DynamicMeshCollider.Packed> dynamicMeshColliders = ref resources.DynamicMeshColliders;
                int dynamicMeshCount = math.min(dynamicMeshColliders.Length, dynamicColliderCount);

                for (int i = 0; i < dynamicMeshCount; i++)
                {
                    ref DynamicMeshCollider.Packed meshColData = ref dynamicMeshColliders[i];
                    tmpVerts.Clear();
                    tmpVerts.AddRange(meshColData.MeshData.Vertices.AsTempArray());
                    // Dynamic mesh vertices are only scaled, matching the dynamic boxes.
                    ScaleMeshVerts(tmpVerts, localScaleWithinPlaceable);

                    if (meshColData.MeshData.Convex)
                    {
                        ConvexHullGenerationParameters genParams = ConvexHullGenerationParameters.Default;
                        PhysicsBlobReference<Collider> tileCol = ConvexCollider.Create(tmpVerts, genParams, tileFilter, material);
                        PlaceableAssetCollider tileCollider = new PlaceableAssetCollider(tileCol);
                        dynamicTileColliders.Add(ref tileCollider);

                        PhysicsBlobReference<Collider> propCol = ConvexCollider.Create(tmpVerts, genParams, propFilter, material);
                        PlaceableAssetCollider propCollider = new PlaceableAssetCollider(propCol);
                        dynamicPropColliders.Add(ref propCollider);
                    }
                    else
                    {
                        NativeArray<int3> tris = meshColData.MeshData.Triangles.AsTempArray();
                        PhysicsBlobReference<Collider> tileCol = MeshCollider.Create(tmpVerts, tris, tileFilter, material);
                        PlaceableAssetCollider tileCollider = new PlaceableAssetCollider(tileCol);
                        dynamicTileColliders.Add(ref tileCollider);

                        PhysicsBlobReference<Collider> propCol = MeshCollider.Create(tmpVerts, tris, propFilter, material);
                        PlaceableAssetCollider propCollider = new PlaceableAssetCollider(propCol);
                        dynamicPropColliders.Add(ref propCollider);
                    }
                }
            }
        }

        /// <summary>
        /// Scales the bevel by the smallest scale axis, then clamps it between min(0.05,
        /// halfExtent) and halfExtent. Bevel 0.1 at scale 0.5 gives 0.05, which halfExtent 0.25
        /// leaves at 0.05; with halfExtent 0.02 both bounds are 0.02, so the result is 0.02.
        /// </summary>
        [BurstCompile]
        private static float ProcessBevelRadius(float bevelRadius, float scaleMinAxisVal, float halfExtent)
            => math.clamp(bevelRadius * scaleMinAxisVal, math.min(0.05f, halfExtent), halfExtent);

        /// <summary>
        /// Same transform as the static box centers: each vertex is scaled, then rotated, then
        /// offset, in place.
        /// </summary>
        private static void TransformMeshVerts(NativeArray<float3> verts, float3 localPosWithinPlaceable, quaternion localRotWithinPlaceable, float3 localScaleWithinPlaceable)
        {
            for (int j = 0; j < verts.Length; j++)
            {
                verts[j] = math.mul(localRotWithinPlaceable, verts[j] * localScaleWithinPlaceable) + localPosWithinPlaceable;
            }
        }

        /// <summary>
        /// Component-wise scale in place; for example, (1, 2, 3) scaled by (2, 2, 0.5) becomes (2,
        /// 4, 1.5).
        /// </summary>
        private static void ScaleMeshVerts(NativeArray<float3> verts, float3 scale)
        {
            for (int j = 0; j < verts.Length; j++)
            {
                verts[j] = verts[j] * scale;
            }
        }
    }
}
