/*
 * Builds a non-interactive preview of a tile from the asset database. It starts one AssetLoader
 * per sub-asset and counts down the pending loads. When the last load arrives, it applies preview
 * shader settings and moves the hierarchy to layer 2. It also keeps the tile's orientation offset,
 * caches its database index entry, reports the ground height under it, and rotates in place around
 * the center of its world bounds. Deletion waits for two end-of-frame points.
 */
using System;
using System.Collections;
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using UnityEngine;

public class TilePreviewBoardAsset : MonoBehaviour, IAssetContainer
{
    public bool HasLoaded => _assetsStillToLoad == 0;

    public Bounce.Unmanaged.NGuid AssetId;
    public Bounds ColliderBoundsBound;

    public Renderer[] Renderers = new Renderer[0];

    [SerializeField]
    protected GameObject _container;
    
    public int OrientationOffset;
    
    private AssetLoader[] _assetLoaders;
    /// <summary>
    /// Stays at -1 until Init sets it to the sub-asset count, so HasLoaded is false before
    /// initialization.
    /// </summary>
    private int _assetsStillToLoad = -1;

    private static readonly int _tsShaderStateIdProperty = Shader.PropertyToID("_TS_ShaderStateId");
    private static readonly int _disableBuildShaderProperty = Shader.PropertyToID("_DisableBuildShader");

    public AssetDb.DbEntry DbEntry
    {
        get
        {
            // The cached entry is fetched again whenever AssetId no longer matches it, so changing
            // AssetId needs no manual cache reset.
            if (_dbEntry == null || _dbEntry.Id != AssetId) _dbEntry = AssetDb.GetIndexData(AssetId);

            return _dbEntry;
        }
    }

    private AssetDb.DbEntry _dbEntry;

    public static TilePreviewBoardAsset Spawn(Bounce.Unmanaged.NGuid boardAssetGuid, Vector3 position, Quaternion rotation)
    {
        var go = Instantiate(Resources.Load("TilePreview")) as GameObject;
        var boardAsset = go!.GetComponent<TilePreviewBoardAsset>();
        boardAsset.Init(boardAssetGuid, position, rotation);
        return boardAsset;
    }

    private void Init(Bounce.Unmanaged.NGuid boardAssetId, Vector3 position, Quaternion rotation)
    {
        AssetId = boardAssetId;

        ref var data = ref AssetDb.GetPlaceableData(boardAssetId)!.Value;
        OrientationOffset = data.OrientationOffset;
        ColliderBoundsBound = data.ColliderBoundsBound;

        var countOfAssets = data.Assets.Length;

        _assetLoaders = new AssetLoader[countOfAssets];

        for (var i = 0; i < countOfAssets; i++)
        {
            var go = new GameObject("AssetLoader");
            _assetLoaders[i] = go.AddComponent<AssetLoader>();
        }

        // Set before the loaders are initialized, so loads reported during the loop still count
        // against the full total.
        _assetsStillToLoad = countOfAssets;

        for (var i = 0; i < countOfAssets; i++)
        {
            _assetLoaders[i].Init(this, _container.transform, data.Assets.TakeView(i));
        }

        transform.SetPositionAndRotation(position, rotation);
    }

    public void DeleteAsset()
    {
        StartCoroutine(DestroyAfterOneFrame());
    }

    private IEnumerator DestroyAfterOneFrame()
    {
        // Two end-of-frame waits keep the object alive until the end of the following frame, after
        // which it is disabled and destroyed.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public void HandleLoadedAsset(AssetLoader loader, GameObject go)
    {
        _assetsStillToLoad--;

        // A count below zero means more loads were reported than sub-assets were requested.
        if (_assetsStillToLoad < 0) throw new Exception("More assets found in AssetLoader than expected by BoardAssetBase.");

        if (_assetsStillToLoad == 0)
        {
            //All lights are disabled when the preview is grabbed, so enable them.
            var lights = GetComponentsInChildren<Light>(true);
            foreach (var light in lights)
            {
                light.enabled = true;
            }

            var mpb = new MaterialPropertyBlock();
            
            Renderers = GetComponentsInChildren<Renderer>(true);
            for (var i = 0; i < Renderers.Length; i++)
            {
                Renderers[i].GetPropertyBlock(mpb);
                // Each renderer keeps its other block values; the shader state id becomes 0 and
                // the build shader is disabled.
                mpb.SetInt(_tsShaderStateIdProperty, 0);
                mpb.SetFloat(_disableBuildShaderProperty, 1);
                Renderers[i].SetPropertyBlock(mpb);
            }

            // Everything moves to layer 2, Unity's Ignore Raycast layer, so the preview does not
            // catch raycasts that use the default mask.
            foreach (var transform1 in gameObject.GetComponentsInChildren<Transform>())
                transform1.gameObject.layer = 2;
            gameObject.layer = 2;
        }
    }
    

    public float GetHeightUnderAsset(Bounds bound)
    {
        return Explorer.GetHeightUnderGameObject(bound, gameObject, 0);
    }

    public Bounds GetColletiveWorldBounds()
    {
        // World bounds here come only from the transformed min and max corners of the collider
        // bounds.
        var bounds = new Bounds(transform.TransformPoint(ColliderBoundsBound.min), Vector3.zero);
        bounds.Encapsulate(transform.TransformPoint(ColliderBoundsBound.max));
       
        return bounds;
    }
    
    /// <summary>
    /// Rotate should only go in 90 degree snapping increments (cardinal directions)
    /// </summary>
    public void Rotate(float angle)
    {
        // Get difference Between Angles
        var startup = Quaternion.Angle(transform.rotation, Quaternion.Euler(0, angle, 0));
        
        // Get whether we want to spin around clock-wise or counter-clock-wise
        startup = 
            Quaternion.Angle(transform.rotation * Quaternion.Euler(0, 90, 0), Quaternion.Euler(0, angle, 0)) 
            < 90 ? startup: -startup;
        // The signed angle sets the turn direction. Example: at yaw 0 with angle 90, the
        // difference is 90 and the yaw-plus-90 check gives 0, below 90, so it turns +90. With
        // angle 270 the check gives 180, so it turns -90. Turning about the bounds center keeps
        // the tile in place rather than swinging it about its pivot.
        var bounds = GetColletiveWorldBounds();
        var boundsCenter = bounds.center;
        transform.RotateAround(boundsCenter,Vector3.up,startup);
    }

    private void OnDisable()
    {
        // A disabled preview is moved far off the board; DestroyAfterOneFrame disables the object
        // before destroying it, so this also runs on deletion.
        transform.position = new Vector3(-10000,-10000,-10000);
    }
}
