using System.Collections.Generic;
using System.IO;
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

/// <summary>
/// The runtime table of placeables, keyed by placeable id. Jobs read Placeables directly, so the
/// map lives in Persistent native memory for the whole session; the blobs the views point into are
/// kept here too and are never freed while the map can still hand them out.
/// </summary>
public static partial class AssetDb
{
    private const string TALE_WEAVER_DATA_DIR_NAME = "Taleweaver";

    private static readonly List<BlobAssetReference<PlaceableData>> _dummyPlaceableBlobs = new List<BlobAssetReference<PlaceableData>>();

    public static NativeHashMap<NGuid, BlobView<PlaceableData>> Placeables = new NativeHashMap<NGuid, BlobView<PlaceableData>>(512, Allocator.Persistent);

    /// <summary>
    /// The colliders of the loaded placeables' assets, which their collider index ranges point into.
    /// </summary>
    public static NativeList<Unity.Physics.PhysicsBlobReference<Unity.Physics.Collider>> PlaceableColliders = new NativeList<Unity.Physics.PhysicsBlobReference<Unity.Physics.Collider>>(512, Allocator.Persistent);

    /// <summary>
    /// The runtime table of creatures, keyed by creature asset id, beside Placeables.
    /// </summary>
    public static NativeHashMap<NGuid, BlobView<CreatureData>> Creatures = new NativeHashMap<NGuid, BlobView<CreatureData>>(512, Allocator.Persistent);

    /// <summary>
    /// The music and ambience tracks, keyed by track id, as Placeables holds the placeables.
    /// </summary>
    public static NativeHashMap<NGuid, BlobView<MusicData>> Music = new NativeHashMap<NGuid, BlobView<MusicData>>(64, Allocator.Persistent);

    /// <summary>
    /// The folder the content packs live in: each pack's bundles sit under
    /// "&lt;packId&gt;/Assets/&lt;bundleId&gt;" inside it (see AssetLoaderData.Packed.GenBundleKey).
    /// </summary>
    public static string GetTaleWeaverDataDir()
    {
        return Path.Combine(Application.dataPath, TALE_WEAVER_DATA_DIR_NAME);
    }

    /// <summary>
    /// The id must be known; an unknown id throws, as the map's indexer does.
    /// </summary>
    public static BlobView<PlaceableData> GetPlaceableData(NGuid id)
    {
        return Placeables[id];
    }

    public static bool TryGetPlaceableData(NGuid id, out BlobView<PlaceableData> data)
    {
        return Placeables.TryGetValue(id, out data);
    }

    public static bool TryGetCreatureData(NGuid id, ref BlobView<CreatureData> data)
    {
        return Creatures.TryGetValue(id, out data);
    }

    /// <summary>
    /// Enters a dummy placeable (one dummy asset, unit bounds) under the given id, so boards that
    /// name a placeable no loaded pack has can still show and handle it.
    /// </summary>
    public static BlobView<PlaceableData> AddIdAsDummyPlaceable(NGuid id)
    {
        using (var builder = new BlobBuilder(Allocator.Temp))
        {
            ref var placeable = ref builder.ConstructRoot<PlaceableData>();
            PlaceableData.ConstructDummyPlaceable(builder, ref placeable, id);
            var blobRef = builder.CreateBlobAssetReference<PlaceableData>(Allocator.Persistent);
            _dummyPlaceableBlobs.Add(blobRef);

            var view = blobRef.TakeView();
            Placeables[id] = view;
            return view;
        }
    }
}
