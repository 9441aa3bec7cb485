using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using DataModel;
using System;
using System.Numerics;
using Unity.Mathematics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// Represents a preview instance of a Creature.
/// </summary>
public class CreaturePreviewBoardAsset : MovableBoardAsset, IAssetContainer
{
	public AssetDb.DbEntry DbEntry
	{
		get
		{
			// The entry is cached but refreshed whenever the active board asset id of CreatureData
			// changes, so a morph switch never returns stale data.
			if (_dbEntry == null || _dbEntry.Id != CreatureData.GetActiveBoardAssetId())
            {
				_dbEntry = AssetDb.GetIndexData(CreatureData.GetActiveBoardAssetId());
			}
			return _dbEntry;
		}
	}
	private AssetDb.DbEntry _dbEntry;

	// Loader to handle the base from the data model.
	[SerializeField]
	private AssetLoader _baseLoader;
	/// <summary>
	/// All loader used by the creature.
	/// </summary>
	private AssetLoader[] _creatureLoaders;

	/// <summary>
	/// Root of the loaders.
	/// </summary>
	[SerializeField, UnityEngine.Serialization.FormerlySerializedAs("_assetLoaderRoot")]
	private Transform _creatureLoaderRoot;
	public CreatureDataV2 CreatureData;
	public float BaseRadius = 1.0f;

	private int _assetsStillToLoad = 2; // One for the character and one for the base.
	public float Scale = 1.0f;

	public static CreaturePreviewBoardAsset Spawn(
		CreatureDataV2 creatureData,
		float3 position,
		quaternion rotation)
	{
		var go = UnityEngine.Object.Instantiate(Resources.Load("CharacterPreview")) as GameObject;
		var creature = go.GetComponent<CreaturePreviewBoardAsset>();
		creature.Init(creatureData, position, rotation);

		return creature;
	}

	public void DeleteAsset()
	{
		// The object is deactivated first so it stops showing and updating right away, since
		// Destroy only takes effect at the end of the frame.
		this.gameObject.SetActive(false);
		UnityEngine.Object.Destroy(this.gameObject);
	}

	/// <summary>
	/// Init the creature data, looking up its asset data.
	/// </summary>
	private void Init(CreatureDataV2 creatureData, float3 position, quaternion rotation)
	{
		var id = creatureData.GetActiveBoardAssetId();

		// Creature data is tried first, then placeable data. If the id matches neither, the object
		// is destroyed instead of throwing.
		BlobView<Bounce.TaleSpire.AssetManagement.CreatureData> creatureAsset = default;
		if (AssetDb.TryGetCreatureData(id, ref creatureAsset))
		{
			Init(creatureData, ref creatureAsset.Value, position, rotation);
			return;
		}

		BlobView<PlaceableData> placeableAsset = default;
		if (AssetDb.TryGetPlaceableData(id, out placeableAsset))
		{
			Init(creatureData, ref placeableAsset.Value, position, rotation);
			return;
		}
		// Some asset corruption, don't crash the game.
		Debug.LogError("Could not Create CreatureBoardAsset from : " + id.ToString() + " | Deleting GameObject");
		UnityEngine.Object.Destroy(this.gameObject);
	}

	/// <summary>
	/// Init the creature data using blob data format.
	/// </summary>
	private void Init(CreatureDataV2 creatureData, ref Bounce.TaleSpire.AssetManagement.CreatureData data, float3 position, quaternion rotation)
	{
		// A stored scale of zero counts as unset, so the asset's default scale, snapped, is used
		// instead. An explicit scale stays as it is.
		if (creatureData.GetScaleForMorph(0) == 0)
		{
			creatureData.SetScaleForMorph(0, CreatureDataV2.SnapScale(data.DefaultScale, 1f));
		}

		CreatureData = creatureData;
		// BaseRadius holds the scaled radius, e.g. a base radius of 0.5 at default scale 2 gives
		// 1.0, while InitMovable receives the unscaled radius together with the morph scale.
		BaseRadius = data.BaseRadius * data.DefaultScale;
		Scale = data.DefaultScale;

		InitMovable(
			position,
			rotation,
			height: data.Height,
			radius: data.BaseRadius,
			headPos: data.HeadPos,
			scale: creatureData.GetScaleForMorph(0));

		// Load base.
		_baseLoader.Init(this, _baseLoader.transform.parent, data.BaseAsset.TakeView());

		// Load model
		_creatureLoaders = new AssetLoader[1];
		var go = new GameObject("AssetLoader");
		var t = go.transform;

		t.SetParent(_creatureLoaderRoot);
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		_creatureLoaders[0] = go.AddComponent<AssetLoader>();
		_creatureLoaders[0].Init(this, _creatureLoaderRoot, data.ModelAsset.TakeView());
	}

	/// <summary>
	/// Init the creature data using placeable data.
	/// </summary>
	private void Init(CreatureDataV2 creatureData, ref PlaceableData placeableData, float3 position, quaternion rotation)
	{
		CreatureDataFromPlaceableHelpers.DeriveDimensionsFromPlaceable(ref placeableData, out float defaultScale, out float boardAssetBaseRadius, out float boardAssetHeight, out var temp_bounds, out var temp_bounds2);
        CreatureDataFromPlaceableHelpers.CalcKeyPositionsForPlaceable(boardAssetHeight, out float3 boardAssetHeadPos, out float3 uiHeadPos, out float3 uiPassengerPos, out float3 boardAssetPassengerPos);
		if (creatureData.GetScaleForMorph(0) == 0)
        {
			creatureData.SetScaleForMorph(0, defaultScale);
		}

		CreatureData = creatureData;
		BaseRadius = boardAssetBaseRadius * defaultScale;
		Scale = defaultScale;

        InitMovable(
            position,
            rotation,
            height: boardAssetHeight,
            radius: boardAssetBaseRadius,
            headPos: boardAssetHeadPos,
            scale: creatureData.GetScaleForMorph(0));

        // The count is set before the base loader starts, in case a loader reports back right away.
        int numAssets = placeableData.Assets.Length;
        _assetsStillToLoad = numAssets + 1; // All model assets plus the base.

        // Load base.
        _baseLoader.Init(this, _baseLoader.transform.parent, CreatureManager.GetAssetLoaderDataForDefaultCreatureBase());

        // Loaders are created in a first pass and started in a second, so every slot of
        // _creatureLoaders exists before any Init call runs.
        _creatureLoaders = new AssetLoader[numAssets];
        for (int i=0; i<numAssets; ++i)
        {
            var loaderGo = new GameObject("AssetLoader");
            _creatureLoaders[i] = loaderGo.AddComponent<AssetLoader>();
        }

        // start loading stuff :)
        for (int i=0; i<numAssets; ++i)
        {
            _creatureLoaders[i].Init(this, _creatureLoaderRoot, placeableData.Assets.TakeView(i));
        }

        // The root transform is set from the placeable data after the loaders are started.
        CreatureDataFromPlaceableHelpers.ApplyTransform(_creatureLoaderRoot.transform, in placeableData, defaultScale);
    }

    public void HandleLoadedAsset(AssetLoader loader, GameObject go)
	{
		// Each loader reports here once per loaded asset; the setup below runs only when the count
		// reaches exactly zero. A negative count means more reports arrived than loaders were
		// started.
		--_assetsStillToLoad;
		if (_assetsStillToLoad < 0)
		{
			throw new System.Exception("More assets found in AssetLoader than expected by BoardAssetBase.");
		}

		if (_assetsStillToLoad == 0)
		{
			// Allow display of light after loading all assets.
			var lights = GetComponentsInChildren<Light>(true);
			for (int i = 0; i < lights.Length; ++i)
			{
				lights[i].enabled = true;
			}

			var renderers = GetComponentsInChildren<Renderer>(true);
			// The block starts from the unset shader state id. Each renderer's own block is read
			// into it before _PlacableData is written, so other properties it already has are
			// kept.
			var mpb = new MaterialPropertyBlock();
			ShaderStateRef.ApplyUnsetIdToMaterialPropertyBlock(mpb);

			for (int i = 0; i < renderers.Length; ++i)
			{
				// Renderers may have been destroyed while assets were loading, so null entries are
				// skipped.
				if (renderers[i] == null)
				{
					continue;
				}

				renderers[i].GetPropertyBlock(mpb);
				mpb.SetVector("_PlacableData", new UnityEngine.Vector4(GlobalShaderData.ShaderTime, 0.0f, 1.0f, 0.0f));
				renderers[i].SetPropertyBlock(mpb);
			}

			// Change the layer of the whole hierarchy for preview mode.
			var transform = gameObject.GetComponentsInChildren<Transform>();
			// Layer 2 is applied to every child transform, and then to the root again.
			for (int t = 0; t < transform.Length; t += 1)
			{
				transform[t].gameObject.layer = 2;
			}
			gameObject.layer = 2;
		}
	}
}
