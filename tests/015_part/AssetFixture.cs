/*
 * Builds, once per test process, the asset-handling singletons the tests below rely on, and offers
 * helpers that make asset prefabs, make packed loader data and set non-public fields. Ensure makes
 * the dummy asset prefab first, because the asset load manager's prototype field must be filled
 * before that manager's Setup and Init run. The light and placeable managers are started after it.
 * Each singleton lives on a GameObject kept across scene loads, so later tests reuse the same
 * instances and whatever they have cached.
 */
using System.Reflection;
using Bounce.BlobAssets;
using Bounce.Singletons;
using Bounce.TaleSpire.AssetManagement;
using Bounce.TaleSpire.Physics;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Entities;
using Unity.Entities.Serialization;
using Unity.Mathematics;
using UnityEngine;

namespace Tests015
{
    /// <summary>
    /// Sets up the asset managers once, the way the game's scene holds them: the asset load manager
    /// with its dummy asset prefab, then the placeable manager and the light manager.
    /// </summary>
    internal static class AssetFixture
    {
        /// <summary>
        /// Guards _ready so that concurrent callers of Ensure build the singletons only once; every
        /// later call returns at once.
        /// </summary>
        private static readonly object _lock = new object();
        private static bool _ready;

        public static void Ensure()
        {
            lock (_lock)
            {
                if (_ready) return;
                var dummyPrefab = MakeAssetPrefab("DummyAsset", withBox: false);
                StartSingleton<AssetLoadManager>(m => SetField(m, "_dummyAssetPrototype", dummyPrefab));
                StartSingleton<PlaceableLightManager>(null);
                StartSingleton<PlaceableManager>(null);
                _ready = true;
            }
        }

        /// <summary>
        /// Fields are filled right after AddComponent and before SetInstance, Setup and Init, so
        /// those calls already see them, as they would see fields the scene had serialized onto the
        /// component.
        /// </summary>
        private static T StartSingleton<T>(System.Action<T> fillPrefabFields) where T : SimpleSingletonBehaviour<T>
        {
            var go = new GameObject(typeof(T).Name);
            // Kept across the scenes other tests open, as the program's systems are.
            Object.DontDestroyOnLoad(go);
            var component = go.AddComponent<T>();
            fillPrefabFields?.Invoke(component);
            ISimpleSingletonBehaviour singleton = component;
            singleton.SetInstance();
            singleton.Setup();
            singleton.Init();
            return component;
        }

        /// <summary>
        /// An asset prefab as a content pack carries it: a TsAssetResources whose packed data holds
        /// one static box collider when asked for.
        /// </summary>
        public static GameObject MakeAssetPrefab(string name, bool withBox)
        {
            var go = new GameObject(name);
            var resources = go.AddComponent<TsAssetResources>();
            resources.SubAssetRenderInfo = new AssetMeshRenderer[0];
            resources.LightPrototypes = new TsLight[0];

            BlobAssetReference<TsAssetResources.Packed> blob;
            using (var builder = new BlobBuilder(Allocator.Temp))
            {
                ref var root = ref builder.ConstructRoot<TsAssetResources.Packed>();
                // With withBox false the collider array is still allocated, only empty, so the
                // blob always holds the array with zero or one entries.
                var boxes = builder.Allocate(ref root.StaticBoxColliders, withBox ? 1 : 0);
                if (withBox)
                {
                    boxes[0] = new StaticBoxCollider.Packed
                    {
                        Center = new float3(0, 1, 0),
                        Orientation = quaternion.identity,
                        Size = new float3(1, 2, 1),
                        BevelRadius = 0.05f,
                    };
                }
                blob = builder.CreateBlobAssetReference<TsAssetResources.Packed>(Allocator.Persistent);
            }

            var serialized = new ClassicallySerializableBlobAsset();
            unsafe
            {
                // The blob is written out and its bytes are copied into a managed array, so both
                // the blob and the writer can be disposed here while the serialized asset keeps
                // its own copy.
                var writer = new MemoryBinaryWriter();
                writer.Write(blob);
                var bytes = new byte[writer.Length];
                System.Runtime.InteropServices.Marshal.Copy((System.IntPtr)writer.Data, bytes, 0, bytes.Length);
                writer.Dispose();
                SetField(serialized, "_data", bytes);
            }
            blob.Dispose();
            SetField(resources, "_data", serialized);
            return go;
        }

        /// <summary>
        /// Packs one loader entry for the given pack, bundle and asset, with identity rotation and
        /// unit scale, into a persistent blob that the caller owns; TakeView on it gives the view
        /// that AssetLoader.Init takes.
        /// </summary>
        public static BlobAssetReference<AssetLoaderData.Packed> PackLoaderData(NGuid packId, string bundle, string asset, Vector3 position)
        {
            using (var builder = new BlobBuilder(Allocator.Temp))
            {
                ref var root = ref builder.ConstructRoot<AssetLoaderData.Packed>();
                new AssetLoaderData { path = bundle, assetName = asset, position = position, rotation = Quaternion.identity, scale = Vector3.one }
                    .Pack(builder, packId, ref root);
                return builder.CreateBlobAssetReference<AssetLoaderData.Packed>(Allocator.Persistent);
            }
        }

        public static void SetField(object target, string name, object value)
        {
            // GetField with DeclaredOnly sees the fields of one type only, so the loop climbs the
            // base types to reach non-public fields declared higher up; the first match, from the
            // most derived type, wins.
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var field = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }
            // Reached when no type in the chain declares the name, so a renamed field fails loudly
            // here instead of being skipped silently.
            throw new System.MissingFieldException(target.GetType().Name, name);
        }
    }
}
