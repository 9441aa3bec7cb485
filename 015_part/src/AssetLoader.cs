/*
 * Places this object under a parent using the position, rotation and scale from blob loader data,
 * and asks the manager for the matching prototype. When the callback arrives, it instantiates the
 * prototype as a child. The interface is the callback through which every load request completes.
 */
using UnityEngine;
using Bounce.TaleSpire.AssetManagement;
using Bounce.BlobAssets;

public interface IAssetLoadSubscriber
{
	void OnAssetLoaded(Bounce.Unmanaged.NGuid assetPackId, string assetId, GameObject prototype);
}

public class AssetLoader : MonoBehaviour, IAssetLoadSubscriber
{
	public bool HasLoaded
	{
		get { return LoadedAsset != null; }
	}
	public GameObject LoadedAsset { get; private set; }

	private IAssetContainer _assetContainer = null;
	private BlobView<AssetLoaderData.Packed> _data;
	private Transform _transform = null;

	public void Init(IAssetContainer boardAsset, Transform parent, BlobView<AssetLoaderData.Packed> data)
	{
		 _data = data;
		 _assetContainer = boardAsset;
		_transform = this.transform;
		_transform.SetParent(parent, false);

		_transform.localPosition = _data.Value.Position;
		_transform.localRotation = data.Value.Rotation;
		_transform.localScale = data.Value.Scale;

		if (_assetContainer == null)
		{
			return;
		}
		// An empty bundle id means there is nothing to load; the object keeps only its transform.
		if (_data.Value.BundleId.Length == 0)
		{
			return;
		}
		AssetLoadManager.Instance.LoadAssetPrototype(this, _data);
	}

	public void OnAssetLoaded(Bounce.Unmanaged.NGuid assetPackId, string assetId, GameObject prototype)
	{
		// Unity's overloaded equality treats a destroyed component as null, so a load finishing
		// after destruction is ignored.
		if (this == null)
		{
			return;
		}
		if (this.gameObject == null)
		{
			return;
		}
		if (_assetContainer == null)
		{
			return;
		}
		// The clone keeps the prototype's local transform relative to this object.
		LoadedAsset = Instantiate(prototype, _transform, worldPositionStays: false);
		_assetContainer.HandleLoadedAsset(this, LoadedAsset);
	}
}
