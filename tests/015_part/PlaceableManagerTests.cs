/*
 * Tests for loading placeable prototypes through the placeable manager. AddPlaceable builds a
 * one-asset placeable blob, stores it in AssetDb and reserves it, and then LoadPlaceablePrototype
 * is called with a subscriber. When the asset is already in memory the call returns true and
 * registers at once. Otherwise it returns false, and registration waits for PlayerLoop.RunFrame,
 * which then notifies the subscribers still waiting. Unknown ids and assets whose packed data
 * fails to load end up with dummy data. AssetDb and the manager's arrays are shared by every test,
 * so each test uses its own ids and measures collider counts against what was there before.
 */
using System.Collections.Generic;
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.LowLevel;
using Xunit;

namespace Tests015
{
    [Collection("015_part")]
    public class PlaceableManagerTests
    {
        /// <summary>
        /// Records each id it is notified of, in arrival order. LoadKey is the key given at
        /// construction, and each test gives its subscribers distinct keys.
        /// </summary>
        private class Subscriber : PlaceableManager.IPlaceableLoadSubscriber
        {
            public readonly List<NGuid> Loaded = new List<NGuid>();

            public Subscriber(ulong key) => LoadKey = key;

            public ulong LoadKey { get; }

            public void OnPlaceableLoaded(NGuid placeableId) => Loaded.Add(placeableId);
        }

        /// <summary>A placeable of one asset, entered in the asset table and reserved with the placeable
        /// manager, as loading a pack's index would.</summary>
        private static void AddPlaceable(NGuid id, ref AssetLoaderData.Packed asset)
        {
            // The builder lives in Temp memory and is disposed when the using block ends. The blob
            // is created with the Persistent allocator, so the view kept in AssetDb outlives the
            // builder.
            using (var builder = new BlobBuilder(Allocator.Temp))
            {
                ref var placeable = ref builder.ConstructRoot<PlaceableData>();
                placeable.Id = id;
                builder.AllocateString(ref placeable.Name, "Test placeable");
                var assets = builder.Allocate(ref placeable.Assets, 1);
                assets[0].AssetPackId = asset.AssetPackId;
                // Bundle and asset ids are stored as the strings the packed ids' ToString
                // produces.
                builder.AllocateString(ref assets[0].BundleId, asset.BundleId.ToString());
                builder.AllocateString(ref assets[0].AssetId, asset.AssetId.ToString());
                assets[0].Position = asset.Position;
                assets[0].Rotation = asset.Rotation;
                assets[0].Scale = asset.Scale;
                var blob = builder.CreateBlobAssetReference<PlaceableData>(Allocator.Persistent);
                // Indexed by id, so a second AddPlaceable with the same id replaces the first
                // entry in AssetDb.
                AssetDb.Placeables[id] = blob.TakeView();
                // ReservePlaceable is handed the manager's own asset info array and map, fetched
                // here, together with the placeable's data.
                PlaceableManager.GetInternalPlaceableData(out var assetInfo, out var infoMap, out _);
                PlaceableManager.ReservePlaceable(assetInfo, infoMap, ref blob.Value);
            }
        }

        [Fact]
        public void APlaceableWhoseAssetIsLoadedRegistersAtOnceWithItsColliders()
        {
            AssetFixture.Ensure();
            var prefab = AssetFixture.MakeAssetPrefab("Pillar", withBox: true);
            // The position (2, 0, 0) is carried through AddPlaceable and comes back below as the
            // asset's PlaceableLocalPosition.
            var asset = AssetLoadManager.Instance.InjectGameObjectAsAsset(prefab, new float3(2, 0, 0), quaternion.identity, new float3(1));
            // Tests in this class use ids (15, 10..13, …), so entries in the shared tables never
            // collide.
            var id = new NGuid(new uint4(15, 10, 0, 1));
            AddPlaceable(id, ref asset.Value);
            PlaceableManager.GetInternalPlaceableData(out _, out _, out var collidersBefore);
            // Taken before loading because the collider array is shared and already holds entries
            // from earlier tests.
            int colliderCountBefore = collidersBefore.Length;

            // True means the load finished synchronously, since the asset was injected into memory
            // above.
            Assert.True(PlaceableManager.Instance.LoadPlaceablePrototype(new Subscriber(1), id));

            Assert.True(PlaceableManager.PlaceableIsRegistered(id));
            Assert.True(PlaceableManager.TryGetAssetDataIndexForPlaceable(id, out var index));
            Assert.Equal(1, index.Count);
            PlaceableManager.GetInternalPlaceableData(out var assetInfo, out _, out var colliders);
            // BaseIndex is the first of index.Count consecutive entries for this placeable in
            // assetInfo.
            var local = assetInfo[index.BaseIndex];
            Assert.True(local.IsCreated);
            Assert.Equal(new float3(2, 0, 0), local.PlaceableLocalPosition);
            Assert.Equal(1, local.Resources.StaticBoxColliders.Length);

            // One box gives a tile collider and a prop collider, static ones first.
            Assert.Equal(colliderCountBefore + 2, colliders.Length);
            // StaticBaseIndex equals the old count, so the new colliders were appended at the end
            // of the shared array.
            ref var collidersIndex = ref AssetDb.GetPlaceableData(id).Value.AssetCollidersIndex;
            Assert.Equal(colliderCountBefore, collidersIndex.StaticBaseIndex);
            Assert.Equal(1, collidersIndex.StaticCount);
            Assert.Equal(0, collidersIndex.DynamicCount);
        }

        [Fact]
        public void AMaterialOnAShaderWithoutReplacementGetsTheFallbackShader()
        {
            AssetFixture.Ensure();
            // A material whose shader the replacement settings have no entry for.
            var material = new Material(Shader.Find("Legacy/Diffuse"));

            PlaceableManager.ReplaceShaderWithStandardVariant(material);
            // A null material is accepted, and the test goes on without an exception.
            PlaceableManager.ReplaceShaderWithStandardVariant(null);

            Assert.NotNull(material.shader);
            Assert.Same(ShaderReplacementSettings.ReplacementSettings.FallbackStandardShader, material.shader);
        }

        [Fact]
        public void AnUnknownPlaceableBecomesTheDummyPlaceable()
        {
            AssetFixture.Ensure();
            var id = new NGuid(new uint4(15, 11, 0, 1));
            // Precondition: the id is in no table yet, so the manager cannot find real data for
            // it.
            Assert.False(AssetDb.TryGetPlaceableData(id, out _));

            // No subscriber is needed, and the call returns true because the dummy data is
            // substituted synchronously.
            Assert.True(PlaceableManager.Instance.LoadPlaceablePrototype(null, id));

            Assert.True(PlaceableManager.PlaceableIsRegistered(id));
            Assert.True(AssetDb.TryGetPlaceableData(id, out var data));
            Assert.Equal("Dummy Object", data.Value.Name.ToString());
            Assert.True(PlaceableManager.TryGetAssetDataIndexForPlaceable(id, out var index));
            Assert.Equal(1, index.Count);
        }

        [Fact]
        public void AnAssetWhosePackedDataDoesNotLoadIsSetUpAsTheDummyAsset()
        {
            AssetFixture.Ensure();
            var packId = new NGuid(new uint4(15, 13, 0, 1));
            // Bundle files sit under <data dir>/<pack id>/Assets, and the file name is the bundle
            // name passed to PackLoaderData.
            var dir = System.IO.Path.Combine(AssetDb.GetTaleWeaverDataDir(), packId.ToString(), "Assets");
            System.IO.Directory.CreateDirectory(dir);
            // A prefab holding resources without their packed data.
            System.IO.File.WriteAllLines(System.IO.Path.Combine(dir, "props"), new[] { "crate TsAssetResources {\"_data\":{}}" });
            // Loader data for asset "crate" in bundle "props" of this pack.
            var asset = AssetFixture.PackLoaderData(packId, "props", "crate", Vector3.zero);
            var id = new NGuid(new uint4(15, 13, 0, 2));
            AddPlaceable(id, ref asset.Value);

            // False: the load is pending. The frame below completes it and falls back to the dummy
            // asset, because the prefab's resources have no packed data.
            Assert.False(PlaceableManager.Instance.LoadPlaceablePrototype(null, id));
            PlayerLoop.RunFrame(0.02f);

            Assert.True(PlaceableManager.PlaceableIsRegistered(id));
            Assert.True(PlaceableManager.TryGetAssetDataIndexForPlaceable(id, out var index));
            PlaceableManager.GetInternalPlaceableData(out var assetInfo, out _, out _);
            Assert.True(assetInfo[index.BaseIndex].IsCreated);
        }

        [Fact]
        public void APlaceableStillLoadingTellsItsSubscribersWhenItIsReady()
        {
            AssetFixture.Ensure();
            var packId = new NGuid(new uint4(15, 12, 0, 1));
            var dir = System.IO.Path.Combine(AssetDb.GetTaleWeaverDataDir(), packId.ToString(), "Assets");
            System.IO.Directory.CreateDirectory(dir);
            // A bundle file "tiles" listing the single asset "floor", so this load can succeed.
            System.IO.File.WriteAllLines(System.IO.Path.Combine(dir, "tiles"), new[] { "floor" });
            var asset = AssetFixture.PackLoaderData(packId, "tiles", "floor", Vector3.zero);
            var id = new NGuid(new uint4(15, 12, 0, 2));
            AddPlaceable(id, ref asset.Value);

            var first = new Subscriber(21);
            var second = new Subscriber(22);
            var cancelled = new Subscriber(23);
            // Each of the three calls returns false because the load is still in flight, and each
            // subscriber is queued.
            Assert.False(PlaceableManager.Instance.LoadPlaceablePrototype(first, id));
            Assert.False(PlaceableManager.Instance.LoadPlaceablePrototype(second, id));
            Assert.False(PlaceableManager.Instance.LoadPlaceablePrototype(cancelled, id));
            // True because this subscriber was still waiting. After the cancel it receives no
            // callback.
            Assert.True(PlaceableManager.Instance.Cancel(cancelled));
            // Nothing is registered until a frame runs.
            Assert.False(PlaceableManager.PlaceableIsRegistered(id));

            // This frame completes the load and notifies only the two subscribers that are still
            // queued.
            PlayerLoop.RunFrame(0.02f);

            Assert.True(PlaceableManager.PlaceableIsRegistered(id));
            Assert.Equal(new[] { id }, first.Loaded);
            Assert.Equal(new[] { id }, second.Loaded);
            Assert.Empty(cancelled.Loaded);
            // Once the placeable is registered, a further request returns true immediately.
            Assert.True(PlaceableManager.Instance.LoadPlaceablePrototype(first, id));
        }
    }
}
