/*
 * Checks how AssetLoader and AssetLoadManager turn a packed loader entry into an instance under a
 * board. A listed asset is read from its pack's bundle on the next frame, and a missing asset or a
 * missing bundle falls back to the dummy asset. A loader without a container or a bundle asks for
 * nothing, and an injected GameObject is served as it is. Each test uses its own pack id, because
 * the managers started by AssetFixture persist and keep what earlier tests loaded.
 */
using System.Collections.Generic;
using System.IO;
using Bounce.BlobAssets;
using Bounce.Unmanaged;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.LowLevel;
using Xunit;

namespace Tests015
{
    [Collection("015_part")]
    public class AssetLoaderTests
    {
        /// <summary>
        /// Records, in call order, every loader that reports a loaded asset together with the
        /// instance it handed over.
        /// </summary>
        private class Container : IAssetContainer
        {
            public readonly List<(AssetLoader loader, GameObject go)> Loaded = new List<(AssetLoader, GameObject)>();

            public void HandleLoadedAsset(AssetLoader loader, GameObject go) => Loaded.Add((loader, go));
        }

        /// <summary>A content pack as the game finds it: its bundles under "&lt;pack&gt;/Assets/".</summary>
        private static void WritePackBundle(NGuid packId, string bundle, params string[] assetNames)
        {
            // The bundle files here are plain text with one asset name per line, kept under the
            // pack's "Assets" folder in the TaleWeaver data directory.
            var dir = Path.Combine(AssetDb.GetTaleWeaverDataDir(), packId.ToString(), "Assets");
            Directory.CreateDirectory(dir);
            File.WriteAllLines(Path.Combine(dir, bundle), assetNames);
        }

        [Fact]
        public void LoaderLoadsTheAssetFromItsPackBundleAndHandsItsInstanceToTheContainer()
        {
            AssetFixture.Ensure();
            var packId = new NGuid(new uint4(15, 1, 1, 1));
            WritePackBundle(packId, "props", "barrel", "crate");
            var data = AssetFixture.PackLoaderData(packId, "props", "barrel", new Vector3(1, 2, 3));

            var board = new GameObject("Board").transform;
            var container = new Container();
            var loader = new GameObject("Loader").AddComponent<AssetLoader>();
            loader.Init(container, board, data.TakeView());

            // The bundle file is read and the asset taken out of it on the manager's next update.
            Assert.False(loader.HasLoaded);
            var id = data.Value.GenFullyQualifiedId();
            Assert.Equal(AssetLoadManager.AssetLoadStatus.Loading, AssetLoadManager.Instance.TryGetAsset(id, out _));
            PlayerLoop.RunFrame(0.02f);

            Assert.True(loader.HasLoaded);
            // Exactly one handoff comes from this loader. The instance it got is parented under
            // the loader, and the loader sits under the board at the packed position (1, 2, 3).
            var (handledBy, instance) = Assert.Single(container.Loaded);
            Assert.Same(loader, handledBy);
            Assert.Same(loader.LoadedAsset, instance);
            Assert.Same(loader.transform, instance.transform.parent);
            Assert.Same(board, loader.transform.parent);
            Assert.Equal(new Vector3(1, 2, 3), loader.transform.localPosition);

            // The prototype stays with the manager, so a second loader gets its own instance of it
            // at once.
            Assert.Equal(AssetLoadManager.AssetLoadStatus.Loaded, AssetLoadManager.Instance.TryGetAsset(id, out var prototype));
            Assert.Equal("barrel", prototype.name);
            Assert.NotSame(prototype, instance);
            var second = new GameObject("Loader2").AddComponent<AssetLoader>();
            second.Init(container, board, data.TakeView());
            // HasLoaded is already true right after Init, with no frame run, because the manager
            // already holds the prototype.
            Assert.True(second.HasLoaded);
            Assert.Equal(2, container.Loaded.Count);
            Assert.NotSame(instance, second.LoadedAsset);
        }

        [Fact]
        public void AnAssetTheBundleLacksLoadsAsTheDummyAsset()
        {
            AssetFixture.Ensure();
            var packId = new NGuid(new uint4(15, 2, 2, 2));
            WritePackBundle(packId, "walls", "wall");
            // The "walls" bundle lists only "wall", so asking for "door" finds no such asset
            // inside a bundle that does exist.
            var data = AssetFixture.PackLoaderData(packId, "walls", "door", Vector3.zero);

            var container = new Container();
            var loader = new GameObject("Loader").AddComponent<AssetLoader>();
            loader.Init(container, new GameObject("Board").transform, data.TakeView());
            PlayerLoop.RunFrame(0.02f);

            Assert.True(loader.HasLoaded);
            Assert.Equal(AssetLoadManager.AssetLoadStatus.Loaded, AssetLoadManager.Instance.TryGetAsset(data.Value.GenFullyQualifiedId(), out var prototype));
            // The requested id now maps to the dummy prototype object itself.
            Assert.Same(AssetLoadManager.Instance.GetDummyAsset(), prototype);
        }

        [Fact]
        public void AMissingBundleFileGivesTheDummyAssetAtOnce()
        {
            AssetFixture.Ensure();
            // No bundle file is written for this pack, so "nowhere" does not exist on disk.
            var data = AssetFixture.PackLoaderData(new NGuid(new uint4(15, 3, 3, 3)), "nowhere", "thing", Vector3.zero);

            var container = new Container();
            var loader = new GameObject("Loader").AddComponent<AssetLoader>();
            loader.Init(container, new GameObject("Board").transform, data.TakeView());

            // Unlike a present bundle, a missing file is settled inside Init: the loader has
            // loaded and the container has been called once, with no frame run.
            Assert.True(loader.HasLoaded);
            Assert.Single(container.Loaded);
            AssetLoadManager.Instance.TryGetAsset(data.Value.GenFullyQualifiedId(), out var prototype);
            Assert.Same(AssetLoadManager.Instance.GetDummyAsset(), prototype);
        }

        [Fact]
        public void ALoaderWithoutContainerOrBundleRequestsNothing()
        {
            AssetFixture.Ensure();
            var packId = new NGuid(new uint4(15, 4, 4, 4));
            WritePackBundle(packId, "props", "lamp");
            var data = AssetFixture.PackLoaderData(packId, "props", "lamp", Vector3.zero);
            // An empty bundle name is the second way to get a loader that never makes a request.
            var noBundle = AssetFixture.PackLoaderData(packId, "", "lamp", Vector3.zero);

            var withoutContainer = new GameObject("Loader").AddComponent<AssetLoader>();
            withoutContainer.Init(null, new GameObject("Board").transform, data.TakeView());
            var withoutBundle = new GameObject("Loader").AddComponent<AssetLoader>();
            withoutBundle.Init(new Container(), new GameObject("Board").transform, noBundle.TakeView());
            // A frame runs so that any request, had one been made, could have completed before the
            // checks.
            PlayerLoop.RunFrame(0.02f);

            Assert.False(withoutContainer.HasLoaded);
            Assert.False(withoutBundle.HasLoaded);
            // Unknown shows that the manager never saw the id at all, not merely that loading
            // failed.
            Assert.Equal(AssetLoadManager.AssetLoadStatus.Unknown, AssetLoadManager.Instance.TryGetAsset(data.Value.GenFullyQualifiedId(), out _));
        }

        [Fact]
        public void AnInjectedGameObjectIsServedAsALoadedAsset()
        {
            AssetFixture.Ensure();
            var source = new GameObject("Injected");
            // The returned view carries the placement given here and an id that the manager now
            // maps to the source object.
            var view = AssetLoadManager.Instance.InjectGameObjectAsAsset(source, new float3(4, 0, 0), quaternion.identity, new float3(1));

            Assert.Equal(AssetLoadManager.AssetLoadStatus.Loaded, AssetLoadManager.Instance.TryGetAsset(view.Value.GenFullyQualifiedId(), out var asset));
            // The manager returns the very object that was injected.
            Assert.Same(source, asset);
            Assert.Equal(new float3(4, 0, 0), view.Value.Position);
        }
    }
}
