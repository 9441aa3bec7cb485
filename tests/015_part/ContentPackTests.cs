/*
 * Checks the content pack shipped with the tests from end to end. Its index file must match what
 * its generator writes, and AssetDb must read its placeables, creature and music into the tables,
 * groups and tags the library uses. The door's asset must load from the pack's bundle, and the
 * library's tag search must find the door. Damaged indexes must be reported and skipped, and the
 * door's script menu must work on a board.
 */
using System;
using System.IO;
using System.Linq;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using Spaghet.Runtime;
using Tests017;
using TMPro;
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.LowLevel;
using Xunit;
using static Bounce.TaleSpire.AssetManagement.InternalContentPackIndexUtils;

namespace Tests015
{
    [Collection("015_part")]
    public class ContentPackTests
    {
        /// <summary>
        /// The shipped index is what its generator writes now. With PACK_INDEX_OUT set to a path,
        /// the generator writes the index there first (how the shipped one was made).
        /// </summary>
        [Fact]
        public void TheShippedIndexIsTheOneItsGeneratorWrites()
        {
            // The generator's bytes are compared with the file in the pack directory byte for
            // byte, so any change to the writer or to the pack's contents fails here until the
            // shipped file is written again.
            var written = ShippedPack.WriteIndex();
            var outPath = Environment.GetEnvironmentVariable("PACK_INDEX_OUT");
            if (!string.IsNullOrEmpty(outPath))
                File.WriteAllBytes(outPath, written);

            Assert.Equal(written, File.ReadAllBytes(Path.Combine(ShippedPack.Dir, TsContentPack.CONTENT_PACK_INDEX_FILE_NAME)));
        }

        [Fact]
        public void TheShippedPackIsReadIntoTheAssetTable()
        {
            AssetFixture.Ensure();
            AssetDb.LoadContentPacks();

            using var ids = AssetDb.Placeables.GetKeyArray(Unity.Collections.Allocator.Temp);
            // Other packs may be loaded as well, so only placeables whose first asset belongs to
            // the shipped pack are counted, and there must be four of them.
            Assert.Equal(4, ids.ToArray().Count(InShippedPack));

            ref var wall = ref AssetDb.GetPlaceableData(ShippedPack.Wall.Value).Value;
            Assert.Equal("Stone Wall", wall.Name.ToString());
            Assert.Equal(PlaceableKind.Tile, wall.Kind);
            Assert.Equal("tiles", wall.Assets[0].BundleId.ToString());
            Assert.Equal("wall", wall.Assets[0].AssetId.ToString());
            Assert.False(wall.HasScript);

            // The tile group is looked up by name, and its entries are sorted before they are
            // compared, so the order inside the group does not matter.
            var tiles = AssetDb.GetGroupsByKind(AssetDb.DbEntry.EntryKind.Tile).Single(g => g.Name == "Stone");
            Assert.Equal(new[] { "Stone Floor", "Stone Wall" }, tiles.Entries.Select(e => e.Name).OrderBy(n => n));
            Assert.True(AssetDb.TryGetTagsByKind(AssetDb.DbEntry.EntryKind.Prop, out var propTags));
            Assert.Contains("door", propTags);
            var door = AssetDb.GetIndexData(ShippedPack.Door.Value);
            Assert.Equal(new[] { "wood", "door" }, door.Tags);
            Assert.Equal("Doors", door.Group);
            Assert.Equal("Basics", door.GroupTagName);

            Bounce.BlobAssets.BlobView<CreatureData> goblin = default;
            Assert.True(AssetDb.TryGetCreatureData(ShippedPack.Goblin.Value, ref goblin));
            Assert.Equal("Goblin", goblin.Value.Name.ToString());
            Assert.Equal("creatures", goblin.Value.ModelAsset.Value.BundleId.ToString());
            Assert.Equal(0.4f, goblin.Value.BaseRadius);

            Assert.True(AssetDb.Music.TryGetValue(ShippedPack.Tavern.Value, out var tavern));
            Assert.Equal("Tavern", tavern.Value.Name.ToString());
            Assert.Equal("music", tavern.Value.BaseAsset.Value.BundleId.ToString());
            Assert.Equal("tavern", tavern.Value.BaseAsset.Value.AssetId.ToString());

            // The door's asset comes out of the pack's bundle as its placeholder, not the dummy.
            if (!PlaceableManager.Instance.LoadPlaceablePrototype(null, ShippedPack.Door.Value))
                PlayerLoop.RunFrame(0.02f);
            // A false return means the prototype was not ready at once, so one frame runs before
            // registration is checked; a true return skips that frame.
            Assert.True(PlaceableManager.PlaceableIsRegistered(ShippedPack.Door.Value));
            var doorAssetId = AssetDb.GetPlaceableData(ShippedPack.Door.Value).Value.Assets[0].GenFullyQualifiedId();
            Assert.Equal(AssetLoadManager.AssetLoadStatus.Loaded, AssetLoadManager.Instance.TryGetAsset(doorAssetId, out var doorAsset));
            // The loaded asset is the bundle's "door" carrying TsAssetResources, not the prefab
            // AssetFixture made, which is named "DummyAsset".
            Assert.Equal("door", doorAsset.name);
            Assert.NotNull(doorAsset.GetComponent<TsAssetResources>());
        }

        [Fact]
        public void TheLibrarySearchFindsThePacksDoorByItsTag()
        {
            AssetFixture.Ensure();
            AssetDb.LoadContentPacks();
            var go = new GameObject("Search");
            // The GameObject stays inactive while the search's fields are filled, so its Awake and
            // OnEnable run only at SetActive(true), after every field is in place.
            go.SetActive(false);
            var search = go.AddComponent<AssetBrowserSearch>();
            var field = new GameObject("Field").AddComponent<TMP_InputField>();
            var suggestion = new GameObject("Suggestion").AddComponent<TextMeshProUGUI>();
            var tagPrefab = new GameObject("SearchTag", typeof(RectTransform)).AddComponent<SearchTag>();
            AssetFixture.SetField(tagPrefab, "_text", tagPrefab.gameObject.AddComponent<TextMeshProUGUI>());
            AssetFixture.SetField(search, "_assetKind", AssetDb.DbEntry.EntryKind.Prop);
            AssetFixture.SetField(search, "_assetSearchField", field);
            AssetFixture.SetField(search, "_tagSuggestion", suggestion);
            AssetFixture.SetField(search, "_searchTagPrefab", tagPrefab);
            AssetFixture.SetField(search, "_searchTagContainer", new GameObject("Tags").transform);
            AssetFixture.SetField(search, "_searchTagPool", new GameObject("Pool").transform);
            AssetDb.DbGroup results = null;
            var onUpdate = new AssetBrowserSearch.DbGroupEvent();
            // The listener keeps the group only while the search is active and clears it
            // otherwise, so results ends non-null only if a search is running.
            onUpdate.AddListener((group, searching) => results = searching ? group : null);
            AssetFixture.SetField(search, "OnSeachGroupUpdate", onUpdate);
            go.SetActive(true);

            // The player types the start of a tag, is offered the whole tag and takes it.
            field.text = "doo";
            // Typing "doo" makes the search offer the whole tag "door" as its suggestion; ending
            // the input then applies that tag to the search.
            search.TagSearchInputChange(field.text);
            Assert.Equal("door", suggestion.text);
            search.TagSearchInputEnded(field.text);

            Assert.NotNull(results);
            Assert.Equal(ShippedPack.Door.Value, Assert.Single(results.Entries).Id);
            UnityEngine.Object.Destroy(go);
        }

        private static bool InShippedPack(NGuid id)
        {
            // A placeable counts as the shipped pack's only if it has at least one asset and its
            // first asset's pack id matches; the length check keeps an entry with no assets from
            // indexing past the end.
            ref var assets = ref AssetDb.GetPlaceableData(id).Value.Assets;
            return assets.Length > 0 && assets[0].AssetPackId == ShippedPack.PackId;
        }

        [Fact]
        public void ADamagedIndexIsReportedAndSkipped()
        {
            AssetFixture.Ensure();
            AssetDb.LoadContentPacks();
            var shipped = File.ReadAllBytes(Path.Combine(ShippedPack.Dir, TsContentPack.CONTENT_PACK_INDEX_FILE_NAME));
            var badMagic = (byte[])shipped.Clone();
            // Flipping every bit of the first byte spoils the magic value.
            badMagic[0] ^= 0xff;
            var badVersion = (byte[])shipped.Clone();
            // The test expects this one changed byte to be read as a wrong index version.
            badVersion[12 + 4] = 7;
            // Cutting the file to its first 40 bytes must give a plain read error.
            var truncated = shipped.AsSpan(0, 40).ToArray();

            var dirs = new[] { badMagic, badVersion, truncated }.Select(bytes =>
            {
                // Each damaged copy goes into its own pack directory with a fresh random id, so
                // LoadContentPacks meets all three of them.
                var dir = Path.Combine(AssetDb.GetTaleWeaverDataDir(), new NGuid(Guid.NewGuid()).ToString());
                Directory.CreateDirectory(dir);
                File.WriteAllBytes(Path.Combine(dir, TsContentPack.CONTENT_PACK_INDEX_FILE_NAME), bytes);
                return dir;
            }).ToArray();
            try
            {
                string Index(int i) => Path.Combine(dirs[i], TsContentPack.CONTENT_PACK_INDEX_FILE_NAME);
                Assert.Equal(ReadRootResultStates.MagicHexError, ReadRoot(Index(0), out var root));
                Assert.False(root.IsCreated);
                Assert.Equal(ReadRootResultStates.IndexVersionError, ReadRoot(Index(1), out _));
                Assert.Equal(ReadRootResultStates.ReadError, ReadRoot(Index(2), out _));
                Assert.Equal(ReadRootResultStates.FileNotFound, ReadRoot(Path.Combine(dirs[0], "nothing"), out _));

                int placeableCount = AssetDb.Placeables.Count();
                AssetDb.LoadContentPacks();
                // Reloading with the three damaged packs present adds no placeables, so each of
                // them was skipped.
                Assert.Equal(placeableCount, AssetDb.Placeables.Count());
            }
            finally
            {
                // The directories are removed even when an assertion fails, so the
                // LoadContentPacks calls in other tests never see them.
                foreach (var dir in dirs)
                    Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ThePacksDoorOpensFromItsMenuOnABoard()
        {
            AssetFixture.Ensure();
            AssetDb.LoadContentPacks();
            var doorId = ShippedPack.Door.Value;
            using var t = new TestBoard();
            // The door is placed as a prop at (3.5, 0, 2.5), and the test expects it to land in
            // zone (0, 0, 0).
            t.Board.AddAsset(PlaceableKind.Prop, doorId, new float3(3.5f, 0, 2.5f), 0, ShaderState.DropInAnimationKind.Place);
            t.Step();
            Assert.True(t.Board.TryGetZone(0, 0, 0, out var zone));
            zone.StateMachineManager.GetInternalState(out var states, out _, out _);
            // Script states are indexed by the placed door's ScriptIndex; this is the state it
            // starts in, before any choice is made.
            var closed = states[t.Placed().Single(p => p.assetId == doorId).placeable.ScriptIndex];

            // The entries of the menu of the door's state, as the placeable's menu lists them.
            ref var menus = ref AssetDb.GetPlaceableData(doorId).Value.StateMachineScript.Value.Menus;
            ref var closedMenu = ref menus[closed.ExecutionState.ExecutionStateCode].Entries;
            Assert.Equal("Open", closedMenu[0].Name.GetString());
            // Choice 0 of the current menu, "Open", is sent for this script at its current
            // instruction index.
            t.Board.SendScriptMessage(zone.Coord, LocalMessageToScript.CreateMenuChoice(closed.ScriptId, closed.ExecutionState.InstructionIndex, 0));
            t.Step();

            // The state is looked up again by script id after the step, and the menu of its new
            // execution state now leads with "Close".
            Assert.True(zone.StateMachineManager.TryGetState(closed.ScriptId, out var opened));
            Assert.Equal("Close", menus[opened.ExecutionState.ExecutionStateCode].Entries[0].Name.GetString());
        }
    }
}
