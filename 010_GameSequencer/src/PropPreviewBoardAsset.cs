/*
 * Builds a non-interactive preview of a placeable prop from the asset database. Spawn instantiates
 * the preview prefab, and Init starts one AssetLoader per sub-asset. Each loader reports back
 * through HandleLoadedAsset. When the last one arrives, the renderers get preview shader settings,
 * a box collider is added and the whole hierarchy moves to layer 2. Bounds come from the
 * placeable's collider bounds.
 */
using System;
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using UnityEngine;

public class PropPreviewBoardAsset : MonoBehaviour, IAssetContainer
{
    public bool HasLoaded => _assetsStillToLoad == 0;

    public Bounce.Unmanaged.NGuid AssetId;

    public Bounds ColliderBoundsBound;

    private Bounds _renderBounds;

    public Renderer[] Renderers = new Renderer[0];

    public Collider PlacementCollider;
    
    [SerializeField]
    protected GameObject _container;
    
    private AssetLoader[] _assetLoaders;
    /// <summary>
    /// Stays at -1 until Init runs, so HasLoaded is false for a preview that has not been
    /// initialized. Init sets it to the number of sub-assets, and each loaded asset lowers it by
    /// one.
    /// </summary>
    private int _assetsStillToLoad = -1;

    public static PropPreviewBoardAsset Spawn(Bounce.Unmanaged.NGuid boardAssetGuid, Vector3 position, Quaternion rotation)
    {
        var go = Instantiate(Resources.Load("PropPreview")) as GameObject;
        var boardAsset = go!.GetComponent<PropPreviewBoardAsset>();
        boardAsset.Init(boardAssetGuid, position, rotation);
        return boardAsset;
    }

    private void Init(Bounce.Unmanaged.NGuid assetId, Vector3 position, Quaternion rotation)
    {
        AssetId = assetId;

        ref var data = ref AssetDb.GetPlaceableData(assetId)!.Value;
        ColliderBoundsBound = data.ColliderBoundsBound;

        var countOfAssets = data.Assets.Length;

        _assetLoaders = new AssetLoader[countOfAssets];

        for (var i = 0; i < countOfAssets; i++)
        {
            var go = new GameObject("AssetLoader");
            _assetLoaders[i] = go.AddComponent<AssetLoader>();
        }

        // The counter is set before any loader is initialized, so a load reported during the loop
        // below still counts against the full total.
        _assetsStillToLoad = countOfAssets;

        for (var i = 0; i < countOfAssets; i++)
        {
            _assetLoaders[i].Init(this, _container.transform, data.Assets.TakeView(i));
        }
        // Taken before the transform moves to the requested pose, so the center is relative to the
        // prefab's spawn position. It later becomes the local center of the box collider.
        _renderBounds = new Bounds(ColliderBoundsBound.center - gameObject.transform.position, ColliderBoundsBound.size);
        
        transform.SetPositionAndRotation(position, rotation);
    }

    public void DeleteAsset()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    private static readonly int DisableBuildShader = Shader.PropertyToID("_DisableBuildShader");
    private static readonly int TsShaderStateId = Shader.PropertyToID("_TS_ShaderStateId");

    public void HandleLoadedAsset(AssetLoader loader, GameObject go)
    {
        _assetsStillToLoad--;

        // A count below zero means more loads were reported than sub-assets were requested.
        if (_assetsStillToLoad < 0) throw new Exception("More assets found in AssetLoader than expected by BoardAssetBase.");

        if (_assetsStillToLoad == 0)
        {
            var lights = GetComponentsInChildren<Light>(true);
            foreach (var light in lights)
            {
                light.enabled = true;
            }

            var mpb = new MaterialPropertyBlock();

            Renderers = GetComponentsInChildren<Renderer>(true);
            // The pose is parked at the origin while the property blocks are written, then
            // restored.
            var t = transform;
            var p = t.position;
            var r = t.rotation;
            t.SetPositionAndRotation(Vector3.zero, Quaternion.identity);

            for (var i = 0; i < Renderers.Length; i++)
            {
                Renderers[i].GetPropertyBlock(mpb);
                // Each renderer keeps its other block values; the build shader is disabled and the
                // shader state id is set to 0.
                mpb.SetFloat(DisableBuildShader, 1);
                mpb.SetInt(TsShaderStateId, 0);
                Renderers[i].SetPropertyBlock(mpb);
            }

            t.SetPositionAndRotation(p, r);

            var boxCollider = gameObject.AddComponent<BoxCollider>();
            boxCollider.center = _renderBounds.center;
            boxCollider.size = _renderBounds.size;
            PlacementCollider = boxCollider;

            // Layer 2 is Unity's built-in Ignore Raycast layer, so raycasts using the default mask
            // pass through the preview.
            foreach (var transform1 in gameObject.GetComponentsInChildren<Transform>()) transform1.gameObject.layer = 2;
            gameObject.layer = 2;
        }
    }

    public Bounds GetCollectiveWorldBounds()
    {
        // Transforms four corners of the local collider bounds (min, max and two mixed corners)
        // into world space and grows an axis-aligned box around them.
        var bounds = new Bounds(transform.TransformPoint(ColliderBoundsBound.min), Vector3.zero);
        bounds.Encapsulate(transform.TransformPoint(ColliderBoundsBound.max));
        bounds.Encapsulate(transform.TransformPoint(new Vector3(ColliderBoundsBound.min.x, ColliderBoundsBound.max.y, ColliderBoundsBound.max.z)));
        bounds.Encapsulate(transform.TransformPoint(new Vector3(ColliderBoundsBound.max.x, ColliderBoundsBound.max.y, ColliderBoundsBound.min.z)));
       
        return bounds;
    }

    private void OnDisable()
    {
        // A disabled preview is moved far off the board. DeleteAsset disables the object before
        // destroying it, so this also runs on deletion.
        transform.position = new Vector3(-10000,-10000,-10000);
    }
}
