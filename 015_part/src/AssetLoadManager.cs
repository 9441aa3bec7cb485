/*
 * Loads asset prototypes from asset bundles on disk, caches them by fully qualified id and
 * notifies subscribers when each one is ready. A request goes from LoadAssetPrototype to a
 * LoadingAsset. That object either starts an async load from an already cached bundle or waits on
 * a LoadingBundle, and Update polls both kinds of pending work each frame. Bundles and prototypes
 * that fail to load are replaced by a single dummy prototype. Game objects can also be injected
 * directly with generated loader data, whose blobs are freed when the instance is destroyed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bounce.Singletons;
using UnityEngine;
using Bounce;
using Bounce.Unmanaged;
using Bounce.TaleSpire.AssetManagement;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Bounce.BlobAssets;

public class AssetLoadManager : SimpleSingletonBehaviour<AssetLoadManager>
{
	public static readonly NGuid DummyAssetPackId = new NGuid();
	public static readonly string DummyAssetFullyQualifiedId = AssetLoaderData.Packed.CreateFullyQualifiedId(DummyAssetPackId, "", "");

	/// <summary>
	/// Pack id shared by every injected object. Each injected asset id puts the counter in its
	/// first part and uint.MaxValue in the other three, so the first injection gets (1, max, max,
	/// max).
	/// </summary>
	private static readonly NGuid _injectedAssetPackId = new NGuid(new uint4(0, uint.MaxValue, uint.MaxValue, 0));
	/// <summary>
	/// The counter is static and only increases, so injected ids stay distinct across instances
	/// during a run.
	/// </summary>
	private static uint _nextInjectedId = 1;

	public enum AssetLoadStatus
	{
		Unknown,
		Loading,
		Loaded,
	}

	public int LoadingAssetCount { get { return _loadingAssets.Count; } }

	[SerializeField] private bool _hidePrototypesInHierarchy = false;
	[SerializeField] private GameObject _dummyAssetPrototype = null;
	private Transform _assetPrototypesRoot;

	/// <summary>
	/// Finished bundles by bundle key. A null value records a bundle that could not be loaded, and
	/// later requests for that key go straight to the dummy asset.
	/// </summary>
	private readonly Dictionary<string, AssetBundle> _assetBundles = new Dictionary<string, AssetBundle>();
	/// <summary>
	/// Bundles whose async load from file is in progress; entries are added only when the file
	/// exists and are removed on completion.
	/// </summary>
	private readonly DictionaryList<string, LoadingBundle> _loadingBundles = new DictionaryList<string, LoadingBundle>();

	/// <summary>
	/// Finished prototypes by fully qualified asset id, including injected objects and ids that
	/// fell back to the dummy asset.
	/// </summary>
	private readonly Dictionary<string, GameObject> _assets = new Dictionary<string, GameObject>();
	/// <summary>
	/// Assets waiting on a bundle or an asset request; each entry moves to _assets when its load
	/// completes.
	/// </summary>
	private readonly DictionaryList<string, LoadingAsset> _loadingAssets = new DictionaryList<string, LoadingAsset>();

	private GameObject _dummyAsset = null;

	/// <summary>
	/// Static native list of every blob created by InjectGameObjectAsAsset, kept so
	/// OnInstanceDestroy can dispose them.
	/// </summary>
	private static NativeList<BlobAssetReference<AssetLoaderData.Packed>> _injectedBlobData;

	protected override void OnSetupInternals()
	{
		// The packs' placeables, creatures and music are in the asset table before anything asks
		// for them; packs read before are kept.
		AssetDb.LoadContentPacks();
		_injectedBlobData = new NativeList<BlobAssetReference<AssetLoaderData.Packed>>(4, Allocator.Persistent);
		// Creating the dummy here makes its hard asserts run at setup rather than at the first
		// failed load.
		GetDummyAsset();
	}

	protected override void OnInstanceSetup()
	{
		var prototypesRoot = new GameObject("AssetLoadManager Root");
		// Prototypes are parented under this inactive root, so cached assets stay out of the
		// rendered scene while remaining available for Instantiate.
		prototypesRoot.SetActive(false);
		prototypesRoot.transform.SetParent(gameObject.transform);
		prototypesRoot.hideFlags = _hidePrototypesInHierarchy ? HideFlags.HideInHierarchy : HideFlags.None;
		_assetPrototypesRoot = prototypesRoot.transform;
	}

	protected override void OnInstanceDestroy()
	{
		// Each blob is disposed before the list itself. The list is then reset to default so
		// IsCreated is false and a second destroy does nothing.
		if (_injectedBlobData.IsCreated)
		{
			var len = _injectedBlobData.Length;
			for (var i = 0; i < len; ++i)
			{
				_injectedBlobData[i].Dispose();
			}
			_injectedBlobData.Dispose();
			_injectedBlobData = new NativeList<BlobAssetReference<AssetLoaderData.Packed>>();
		}
	}

	/// <summary>
	/// Only inspects the caches and starts no load; asset is set only in the Loaded case.
	/// </summary>
	public AssetLoadStatus TryGetAsset(string fullyQualifiedAssetId, out GameObject asset)
	{
		if (_assets.TryGetValue(fullyQualifiedAssetId, out asset))
		{
			return AssetLoadStatus.Loaded;
		}
		if (_loadingAssets.ContainsKey(fullyQualifiedAssetId))
		{
			return AssetLoadStatus.Loading;
		}
		return AssetLoadStatus.Unknown;
	}

	/// <summary>
	/// There are three cases. A cached prototype is delivered synchronously before this returns, an
	/// in-flight load gains another subscriber, and otherwise a new LoadingAsset starts the load
	/// and registers itself.
	/// </summary>
	public void LoadAssetPrototype(IAssetLoadSubscriber subscriber, BlobView<AssetLoaderData.Packed> loaderData)
	{
		var fullyQualifiedAssetId = loaderData.Value.GenFullyQualifiedId();

		if (_assets.TryGetValue(fullyQualifiedAssetId, out var prototype))
		{
			subscriber.OnAssetLoaded(loaderData.Value.AssetPackId, fullyQualifiedAssetId, prototype);
		}
		else if (_loadingAssets.TryGetValue(fullyQualifiedAssetId, out var loading))
		{
			loading.Subscribe(subscriber);
		}
		else
		{
			LoadingAsset.Create(loaderData, subscriber);
		}
	}

	/// <summary>
	/// Unlike the public overload, this skips the _assets check and looks up the pending load by
	/// the id passed in, while a new LoadingAsset still derives its own id from loaderData.
	/// </summary>
	internal void LoadAssetPrototype(string fullyQualifiedAssetId, BlobView<AssetLoaderData.Packed> loaderData, IAssetLoadSubscriber subscriber)
	{
		if (_loadingAssets.TryGetValue(fullyQualifiedAssetId, out var loading))
		{
			loading.Subscribe(subscriber);
		}
		else
		{
			LoadingAsset.Create(loaderData, subscriber);
		}
	}

	/// <summary>
	/// Polls bundles before assets, so a bundle finishing this frame starts its assets' requests,
	/// which the asset loop then polls in the same pass.
	/// </summary>
	private void Update()
	{
		var loadingBundles = _loadingBundles.Values;
		for (var i = 0; i < loadingBundles.Count; ++i)
		{
			loadingBundles[i].Update();
		}
		var loadingAssets = _loadingAssets.Values;
		for (var i = 0; i < loadingAssets.Count; ++i)
		{
			loadingAssets[i].Update();
		}
	}

	/// <summary>
	/// Lazily clones the serialized dummy prototype under this object, at the origin and inactive.
	/// It then hard-asserts that the clone carries TsAssetResources with readable data, so a broken
	/// dummy fails loudly when requested.
	/// </summary>
	public GameObject GetDummyAsset()
	{
		if (_dummyAsset == null)
		{
			_dummyAsset = Instantiate(_dummyAssetPrototype, transform, worldPositionStays: true);
			_dummyAsset.transform.position = Vector3.zero;
			_dummyAsset.SetActive(false);
		}
		BDebug.AssertHard(_dummyAsset != null, "DummyAsset is null");
		var assetReceiver = _dummyAsset.GetComponent<TsAssetResources>();
		BDebug.AssertHard(assetReceiver != null, "Dummy asset resources missing");
		BlobAssetReference<TsAssetResources.Packed> unused = default;
		BDebug.AssertHard(assetReceiver.TryGetData(out unused), "Dummy asset resource binary data not loading");
		return _dummyAsset;
	}

	// InjectGameObjectAsAsset facilitates injecting unmanaged game objects as managed assets
	// => Takes in a managed game object and creates a blob asset to serve as its 'data token' for the engine to operate on
	// What it does is take in a game object and return an asset loader view of that object's data
	public BlobView<AssetLoaderData.Packed> InjectGameObjectAsAsset(GameObject src, float3 position, quaternion rotation, float3 scale)
	{
		// The TempJob builder is disposed at the end of the using block; only the Persistent blob
		// reference created from it survives.
		using (var blobBuilder = new BlobBuilder(Allocator.TempJob))
		{
			ref var asset = ref blobBuilder.ConstructRoot<AssetLoaderData.Packed>();

			var id = new NGuid(new uint4(_nextInjectedId, uint.MaxValue, uint.MaxValue, uint.MaxValue));
			++_nextInjectedId;

			// Gen data
			var data = new AssetLoaderData
			{
				path = "_injected_",
				assetName = id.ToString(),
				position = position,
				rotation = rotation,
				scale = scale,
			};
			data.Pack(blobBuilder, _injectedAssetPackId, ref asset);

			// Create blob ref
			var blobRef = blobBuilder.CreateBlobAssetReference<AssetLoaderData.Packed>(Allocator.Persistent);
			// Cache blob data so we can clean it up later
			_injectedBlobData.Add(blobRef);

			{ // Inject asset

				_assets.Add(blobRef.Value.GenFullyQualifiedId(), src);
			}

			// The returned view points into the blob kept in _injectedBlobData, so it stays valid
			// until OnInstanceDestroy disposes it.
			return blobRef.TakeView();
		}
	}

	/// <summary>
	/// Tracks one asset from request to completion. It waits for its bundle, issues LoadAssetAsync,
	/// and on completion writes the prototype into the cache and calls each subscriber once.
	/// </summary>
	private class LoadingAsset
	{
		public readonly BlobView<AssetLoaderData.Packed> LoaderData;
		private readonly string _assetId;
		private readonly NGuid _assetPackId;
		private AssetBundleRequest _request;
		private readonly string _profilerName;
		private readonly string _profilerUpdateName;
		/// <summary>
		/// Set once the result is delivered. Subscribe asserts against it because subscribers added
		/// afterwards would never be called.
		/// </summary>
		private bool _hasLoaded;
		private readonly List<IAssetLoadSubscriber> _subscribers = new List<IAssetLoadSubscriber>();

		public static LoadingAsset Create(BlobView<AssetLoaderData.Packed> loaderData, IAssetLoadSubscriber subscriber = null)
		{
			return new LoadingAsset(loaderData, subscriber);
		}

		private LoadingAsset(BlobView<AssetLoaderData.Packed> loaderData, IAssetLoadSubscriber subscriber)
		{
			LoaderData = loaderData;
			_assetPackId = loaderData.Value.AssetPackId;
			_assetId = LoaderData.Value.GenFullyQualifiedId();
			_profilerName = "LoadingAsset." + _assetId;
			_profilerUpdateName = _profilerName + ".Update";
			if (subscriber != null)
			{
				Subscribe(subscriber);
			}

			// The bundle lookup mirrors the asset lookup. A cached bundle starts the asset request
			// now, a cached null bundle completes with the dummy immediately, an in-flight bundle
			// gets this as a subscriber, and otherwise a new LoadingBundle is created.
			var manager = AssetLoadManager.Instance;
			var bundleKey = LoaderData.Value.GenBundleKey();
			if (manager._assetBundles.TryGetValue(bundleKey, out var bundle))
			{
				if (bundle == null)
				{
					OnNullBundle();
					return;
				}
				_request = bundle.LoadAssetAsync(LoaderData.Value.AssetId.ToString());
			}
			else if (manager._loadingBundles.TryGetValue(bundleKey, out var loadingBundle))
			{
				loadingBundle.Subscribe(this);
			}
			else
			{
				LoadingBundle.Create(this);
			}

			// The load can already be complete here: with a cached null bundle, or with a missing
			// bundle file whose LoadingBundle notifies synchronously. Its removal from
			// _loadingAssets has then already happened, so registering now would leave an entry
			// nothing removes.
			if (!_hasLoaded)
			{
				manager._loadingAssets[_assetId] = this;
			}
		}

		public void Subscribe(IAssetLoadSubscriber subscriber)
		{
			BDebug.AssertHard(!_hasLoaded);
			_subscribers.Add(subscriber);
		}

		public void OnBundleLoaded(AssetBundle bundle)
		{
			// Each asset is notified by one bundle, so no request may exist yet.
			BDebug.AssertHard(_request == null);
			if (bundle == null)
			{
				OnNullBundle();
				return;
			}
			var assetName = LoaderData.Value.AssetId.ToString();
			_request = bundle.LoadAssetAsync(assetName);
		}

		private void OnNullBundle()
		{
			var dummyAsset = AssetLoadManager.Instance.GetDummyAsset();
			CompleteAndNotifySubscribers(dummyAsset);
		}

		/// <summary>
		/// Does nothing until the request issued by the constructor or OnBundleLoaded finishes.
		/// </summary>
		public void Update()
		{
			if (_request != null && _request.isDone)
			{
				var asset = (GameObject)_request.asset;
				// A finished request with no GameObject falls back to the dummy prototype, so
				// subscribers still receive an object.
				if (asset == null)
				{
					Debug.LogWarning("Asset failed to load from bundle. AssetId=" + _assetId + ". Setting up as a dummy asset.");
					var dummyAsset = AssetLoadManager.Instance.GetDummyAsset();
					if (ReferenceEquals(dummyAsset, asset))
					{
						throw new Exception("Recursive dummy asset failure");
					}
					asset = dummyAsset;
				}
				CompleteAndNotifySubscribers(asset);
			}
		}

		/// <summary>
		/// _hasLoaded and the cache update come before the callbacks. A subscriber that requests
		/// the same id during OnAssetLoaded therefore gets the cached prototype synchronously.
		/// </summary>
		private void CompleteAndNotifySubscribers(GameObject asset)
		{
			var manager = AssetLoadManager.Instance;
			_hasLoaded = true;
			_request = null;
			manager._loadingAssets.Remove(_assetId);
			manager._assets[_assetId] = asset;
			// Moving the prototype under the inactive root keeps it from rendering; this also
			// applies to the shared dummy.
			asset.transform.SetParent(manager._assetPrototypesRoot);
			// Each renderer's shared material, not a per-renderer copy, is passed to the shader
			// replacement.
			foreach (var meshRenderer in asset.GetComponentsInChildren<MeshRenderer>())
			{
				PlaceableManager.ReplaceShaderWithStandardVariant(meshRenderer.sharedMaterial);
			}
			for (var i = 0; i < _subscribers.Count; ++i)
			{
				_subscribers[i].OnAssetLoaded(_assetPackId, _assetId, asset);
			}
			_subscribers.Clear();
		}
	}

	/// <summary>
	/// Loads one bundle file asynchronously and hands the result, possibly null, to every
	/// LoadingAsset waiting on it.
	/// </summary>
	private class LoadingBundle
	{
		private readonly AssetBundleCreateRequest _request;
		private readonly string _bundleKey;
		private bool _loaded;
		private readonly string _profilerName;
		private readonly string _profilerUpdateName;
		private readonly List<LoadingAsset> _subscribedAssets = new List<LoadingAsset>();

		public static LoadingBundle Create(LoadingAsset loadingAsset)
		{
			return new LoadingBundle(loadingAsset);
		}

		private LoadingBundle(LoadingAsset loadingAsset)
		{
			var loaderData = loadingAsset.LoaderData;
			Subscribe(loadingAsset);
			_bundleKey = loaderData.Value.GenBundleKey();
			_profilerName = "LoadingAsset[" + _bundleKey + "]";
			_profilerUpdateName = _profilerName + ".Update";

			// The bundle key is combined with the TaleWeaver data directory. A missing file
			// completes at once with a null bundle, which makes each waiting asset fall back to
			// the dummy.
			var bundlePath = Path.Combine(AssetDb.GetTaleWeaverDataDir(), _bundleKey);
			if (File.Exists(bundlePath))
			{
				_request = AssetBundle.LoadFromFileAsync(bundlePath);
				AssetLoadManager.Instance._loadingBundles[_bundleKey] = this;
				return;
			}
			CompleteAndNotifySubscribers(null);
		}

		public void Subscribe(LoadingAsset loadingAsset)
		{
			BDebug.AssertHard(!_loaded);
			_subscribedAssets.Add(loadingAsset);
		}

		/// <summary>
		/// Only registered loads are polled, and registration happens only after LoadFromFileAsync
		/// set the request.
		/// </summary>
		public void Update()
		{
			if (!_loaded && _request.isDone)
			{
				CompleteAndNotifySubscribers(_request.assetBundle);
			}
		}

		private void CompleteAndNotifySubscribers(AssetBundle bundle)
		{
			_loaded = true;
			// Storing the bundle, even null, before removal lets later requests for this key skip
			// loading.
			AssetLoadManager.Instance._assetBundles[_bundleKey] = bundle;
			AssetLoadManager.Instance._loadingBundles.Remove(_bundleKey);
			for (var i = 0; i < _subscribedAssets.Count; ++i)
			{
				_subscribedAssets[i].OnBundleLoaded(bundle);
			}
			_subscribedAssets.Clear();
		}
	}
}
