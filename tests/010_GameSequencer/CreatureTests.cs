/*
 * Checks creature bookkeeping on a test board session. The first test builds a creature presenter
 * on an inactive hub, places a creature and moves it before its placement op comes back. It then
 * steps the session twice and reads the creature back both from CreatureManager and from the
 * board-sync bytes that Saved serializes and deserializes again. The second test registers a
 * creature blob in AssetDb and loads an unknown id, then checks that both resolve to index
 * entries, names and groups.
 */
using System.Collections.Generic;
using Bounce.BlobAssets;
using Bounce.ManagedCollections;
using Bounce.Singletons;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Tests017;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.LowLevel;
using Xunit;
using static BrSerialize;
using Object = UnityEngine.Object;

namespace Tests010
{
    [Collection("010_GameSequencer")]
    public class CreatureTests
    {
        [Fact]
        public void ACreatureMovedAfterItIsPlacedKeepsItsNewPlaceWhenItsPlacementComesBack()
        {
            using var s = new BoardSession();
            // The builder scene's creature presenter, on a hub of its own (its name labels' factory as the scene sets it).
            var hub = new GameObject("Creatures");
            // The hub stays inactive while the presenter is parented and its fields are filled,
            // and is activated only after the text factory is set.
            hub.SetActive(false);
            hub.AddComponent<SingletonHub>();
            var presenter = new GameObject(nameof(CreaturePresenter)).AddComponent<CreaturePresenter>();
            presenter.transform.SetParent(hub.transform, false);
            PlayerLoop.FillSerializedReferences(presenter);
            Tests015.AssetFixture.SetField(presenter, "_textFactory", new FactoryInspectorSetup<NameAndLinkFactoryItemBehaviour>());
            hub.SetActive(true);
            try
            {
                // The board starts with no creatures, as a board's sync leaves it before reading the board's.
                CreatureManager.Instance.ClearAll();
                // Placed as the spawner places one, then dropped elsewhere before the placement's op comes back.
                CreatureManager.CreateAndAddNewCreature(new CreatureDataV2(TestBoard.Prop), new float3(1.5f, 0, 1.5f), Quaternion.identity);
                // Index 0 is the only creature, since the manager was cleared above.
                var id = Saved()[0].CreatureId;
                // The move is stored before any session step, so the placement's op comes back
                // after the move.
                CreatureManager.StoreLocationData(id, new Vector3(10.5f, 0, 3.5f), Quaternion.identity);
                // Two steps let the placement op come back; the moved position must win in the
                // live data and in what board sync would send.
                s.Step();
                s.Step();

                Assert.True(CreatureManager.TryGetCreatureData(id, out var data));
                Assert.Equal(new float3(10.5f, 0, 3.5f), data.Position);
                Assert.Equal(new float3(10.5f, 0, 3.5f), Saved()[0].Position);
            }
            finally
            {
                // DestroyImmediate removes the hub and presenter even when an assertion fails.
                Object.DestroyImmediate(hub);
            }
        }

        /// <summary>The creatures as the board sync hands them to a joining client.</summary>
        private static BList<CreatureDataV2> Saved()
        {
            using var bytes = new NativeList<byte>(1024, Allocator.Persistent);
            // Serializes as a board sync would, into a list that starts at 1024 bytes and is
            // disposed when Saved returns.
            CreatureManager.Instance.OnBoardSyncSerialize(new Writer(bytes));
            var reader = new Reader();
            reader.Reset(bytes.AsArray());
            var creatures = new BList<CreatureDataV2>(4);
            // Both dictionaries are filled by the reader and then dropped; only the creature list
            // is returned.
            CreatureSerializationV2.DeserializeCollated(reader, creatures, new Dictionary<CreatureGuid, HashSet<PlayerGuid>>(), new Dictionary<PlayerGuid, HashSet<CreatureGuid>>());
            return creatures;
        }

        [Fact]
        public void ACreatureAndADummyHaveTheEntriesTheirPresentationReads()
        {
            Tests015.AssetFixture.Ensure();
            // The two ids differ only in their second component, 40 against 41, so only the first
            // is registered.
            var creatureAsset = new NGuid(new uint4(17, 40, 0, 1));
            using (var builder = new BlobBuilder(Allocator.Temp))
            {
                ref var creature = ref builder.ConstructRoot<CreatureData>();
                creature.Id = creatureAsset;
                // Description gets an empty string and GroupTag is allocated too, so every field
                // of the blob is set.
                builder.AllocateString(ref creature.Name, "Goblin");
                builder.AllocateString(ref creature.Description, "");
                builder.AllocateString(ref creature.Group, "Monsters");
                builder.Allocate(ref creature.GroupTag);
                builder.ConstructStringArray(ref creature.Tags, new[] { "small" });
                var blob = builder.CreateBlobAssetReference<CreatureData>(Allocator.Persistent);
                // AssetDb.Creatures holds a view of the blob under its id; the blob is not
                // disposed here.
                AssetDb.Creatures[creatureAsset] = blob.TakeView();
            }
            // An id no pack has becomes a dummy placeable when it is loaded.
            var unknownAsset = new NGuid(new uint4(17, 41, 0, 1));
            // Loading with a null first argument still succeeds for an id no pack has.
            Assert.True(PlaceableManager.Instance.LoadPlaceablePrototype(null, unknownAsset));

            var entry = AssetDb.GetIndexData(creatureAsset);
            Assert.Equal(AssetDb.DbEntry.EntryKind.Creature, entry.Kind);
            Assert.Equal("Goblin", CreatureManager.AliasOrAssetName(new CreatureDataV2(creatureAsset)));
            // The Monsters group of creature entries must include the very entry that GetIndexData
            // returned.
            Assert.Contains(AssetDb.GetGroupsByKind(AssetDb.DbEntry.EntryKind.Creature), g => g.Name == "Monsters" && g.Entries.Contains(entry));
            Assert.Equal("Dummy Object", AssetDb.GetIndexData(unknownAsset).Name);
        }
    }
}
