/*
 * Exercises the board's data model end to end. Most tests queue edits on a TestBoard (adding,
 * deleting in a selection, undo, redo), call Step so the local op is applied, sent to the
 * fixture's host and its committed copy applied back, and then read the enabled local placeables
 * through Placed. The other tests build their inputs by hand: a deleted-asset lookup, the
 * static-collider batching job run on one thread, a sync serialize and read-back of a whole board,
 * and the ExternalSyncManager's provider registration and locking. Every board a test creates is
 * disposed when the test ends.
 */
using System.Linq;
using Bounce.BlobAssets;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using static BrSerialize;

namespace Tests017
{
    public class BoardOpTests
    {
        /// <summary>
        /// Unity's Bounds constructor takes a centre and a size, so this helper builds bounds from
        /// two corners instead. For example, (3, 0.75, 2) to (4, 2, 3) gives a centre of (3.5,
        /// 1.375, 2.5) and a size of (1, 1.25, 1).
        /// </summary>
        private static Bounds MinMax(float3 min, float3 max)
        {
            var bounds = new Bounds();
            bounds.SetMinMax(min, max);
            return bounds;
        }

        [Fact]
        public void AGridOfTilesIsAddedUndoneAndRedone()
        {
            using var t = new TestBoard();
            // A count of (3, 1, 2) asks for 3 tiles along x, 1 along y and 2 along z, which is the
            // 6 asserted below. The last tile has x index 2 and z index 1, so its origin is (4, 0,
            // 1).
            t.Board.AddAssets(TestBoard.Tile, new float3(0, 0, 0), new short3(3, 1, 2), 0);
            t.Step();

            // The origins are captured before the undo so that the redo can be checked against
            // exactly what was first placed.
            var origins = t.Placed().Select(p => p.placeable.WorldOrigin).ToList();
            Assert.Equal(6, origins.Count);
            // The 2 by 1 tiles step 2 along x and 1 along z.
            Assert.Contains(new float3(4, 0, 1), origins);

            // Undo goes through the same apply-and-commit path as any other op, so Placed only
            // reflects it after Step.
            t.Board.Undo();
            t.Step();
            Assert.Empty(t.Placed());

            t.Board.Redo();
            t.Step();
            // Both sides are sorted by x and then by z. The check therefore compares the set of
            // origins, not the order in which Placed happens to walk zones and layouts.
            Assert.Equal(origins.OrderBy(o => o.x).ThenBy(o => o.z), t.Placed().Select(p => p.placeable.WorldOrigin).OrderBy(o => o.x).ThenBy(o => o.z));
        }

        [Fact]
        public void DeletingASelectionRemovesOnlyWhatItTouchesUntilUndone()
        {
            using var t = new TestBoard();
            // The tile's collider bounds run from x 0 to 2, y 0 to 0.5 and z 0 to 1 around its
            // origin. Taken from (2, 0, 2), the tile spans x 2 to 4, y 0 to 0.5 and z 2 to 3.
            t.Board.AddAsset(PlaceableKind.Tile, TestBoard.Tile, new float3(2, 0, 2), 0, ShaderState.DropInAnimationKind.Place);
            // The prop's bounds are 0.5 wide and 1 high, centred 0.5 above its origin. From (3.5,
            // 0.5, 2.5) it spans x 3.25 to 3.75, y 0.5 to 1.5 and z 2.25 to 2.75, so it stands on
            // the tile.
            t.Board.AddAsset(PlaceableKind.Prop, TestBoard.Prop, new float3(3.5f, 0.5f, 2.5f), 0, ShaderState.DropInAnimationKind.Place);
            t.Step();

            // Above the tile's top (y 0.5), through the prop standing on it.
            t.Board.DeleteAssetsInSelection(t.Board.MakeSelection(MinMax(new float3(3, 0.75f, 2), new float3(4, 2, 3))));
            t.Step();
            // Only the tile's asset id is left, so the delete removed the prop and nothing else.
            Assert.Equal(new[] { TestBoard.Tile }, t.Placed().Select(p => p.assetId));

            t.Board.Undo();
            t.Step();
            // Undoing the delete brings the prop back next to the tile.
            Assert.Equal(2, t.Placed().Count);
        }

        [Fact]
        public void AnActionKeptByAFlushForItsOwnHostIsStillCommitted()
        {
            using var t = new TestBoard();
            // Only one Update is run here, not a full Step. That Update applies this op and hands
            // it to SubmitToHost, which queues the committed copy but does not apply it yet.
            t.Board.AddAsset(PlaceableKind.Prop, TestBoard.Prop, new float3(3.5f, 0.5f, 2.5f), 0, ShaderState.DropInAnimationKind.Place);
            // Applied and sent to the host, its commit not yet back: the whole history is uncommitted.
            Assert.Equal(BoardUpdateResult.Success, t.Board.Update(t, null));

            // The flush targets the host the op was just sent to, which is default in TestBoard.
            // The call must report 0, and the Step that follows must still find the prop. Together
            // these show the pending action survives the flush and still gets committed.
            Assert.Equal(0, t.Board.FlushMessagesForOldDestination(t.HostClientGuid));
            t.Step();
            Assert.Single(t.Placed());
        }

        [Fact]
        public void RedoingADeleteOfAnEnclosedZoneKeepsWhatWasPlacedAfterTheSelection()
        {
            using var t = new TestBoard();
            t.Board.AddAsset(PlaceableKind.Tile, TestBoard.Tile, new float3(2, 0, 2), 0, ShaderState.DropInAnimationKind.Place);
            t.Step();
            // Zone (0,0,0) lies inside the selection's three zones along each axis, so it is
            // deleted in time: only what was placed before the selection goes.
            var selection = t.Board.MakeSelection(MinMax(new float3(-1, -1, -1), new float3(17, 17, 17)));
            // This tile is placed after the selection was captured, even though its position lies
            // inside the selection box.
            t.Board.AddAsset(PlaceableKind.Tile, TestBoard.Tile, new float3(6, 0, 2), 0, ShaderState.DropInAnimationKind.Place);
            t.Step();

            // The delete uses the selection captured earlier, not one made now.
            t.Board.DeleteAssetsInSelection(selection);
            t.Step();
            t.Board.Undo();
            t.Step();
            Assert.Equal(2, t.Placed().Count);

            // Redo repeats the delete as of the selection's point in time. The tile at (2, 0, 2)
            // goes again, while the tile at (6, 0, 2) placed later stays.
            t.Board.Redo();
            t.Step();
            Assert.Equal(new[] { new float3(6, 0, 2) }, t.Placed().Select(p => p.placeable.WorldOrigin));
        }

        [Fact]
        public void ALayoutLookupOnADeletedSetWithOnlyTheActingSideFindsNothingElse()
        {
            // As a zone makes it when only the acting client's pieces are deleted.
            using var deleted = new DeletedSubsetOfAssets
            {
                ActingClientsTransforms = new Bounce.Unmanaged.NativeGreedyList<Placeable>(1, Unity.Collections.Allocator.Persistent),
                ActingClientsAssetToLayoutMapping = new Unity.Collections.NativeList<PlaceableLayout>(1, Unity.Collections.Allocator.Persistent),
            };
            // Only the acting side's mapping is filled, with a layout whose first two numbers are
            // both 7. The lookups below check that 7 is found and that 8 finds nothing, instead of
            // reaching into other, unfilled parts of the set.
            deleted.ActingClientsAssetToLayoutMapping.Add(new PlaceableLayout(7, 7, TestBoard.Tile, PlaceableKind.Tile, default, 0));

            Assert.True(deleted.TryGetLayout(7, out _));
            Assert.False(deleted.TryGetLayout(8, out _));
        }

        [Fact]
        public void StaticCollidersAfterADisabledLayoutSitOnTheirOwnPlaceables()
        {
            using var builder = new BlobBuilder(Allocator.Temp);
            ref var data = ref builder.ConstructRoot<PlaceableData>();
            PlaceableData.ConstructDummyPlaceable(builder, ref data, TestBoard.Tile);
            data.ColliderIndex = new PlaceableCollidersIndex(0, 1);
            var blob = builder.CreateBlobAssetReference<PlaceableData>(Allocator.Persistent);
            // The job receives its own asset-data map and load-state map, and both hold only the
            // tile, marked as registered. It reads tile data from these maps rather than from
            // AssetDb.
            using var db = new NativeHashMap<NGuid, BlobView<PlaceableData>>(1, Allocator.Temp) { [TestBoard.Tile] = blob.TakeView() };
            using var infoMap = new NativeHashMap<NGuid, PlaceableLoadState>(1, Allocator.Temp) { [TestBoard.Tile] = new PlaceableLoadState(0, 0).ToRegistered() };
            using var colliders = new NativeList<Unity.Physics.PhysicsBlobReference<Unity.Physics.Collider>>(1, Allocator.Temp);
            // The colliders list is given a single default entry.
            colliders.Add(default);
            using var assetColliders = new NativeList<PlaceableAssetCollider>(1, Allocator.Temp);
            // The first layout covers 2 pieces and is disabled by action 7. The second covers 1
            // piece and is enabled. Pieces are matched to layouts in order, so the second layout
            // owns piece index 2 (2 + 1 = 3 pieces in all).
            using var layouts = new NativeArray<PlaceableLayout>(new[]
            {
                new PlaceableLayout(1, 1, TestBoard.Tile, PlaceableKind.Tile, default, 2) { DisabledBy = ActionId.Create(7) },
                new PlaceableLayout(2, 2, TestBoard.Tile, PlaceableKind.Tile, default, 1),
            }, Allocator.Temp);
            using var pieces = new NativeArray<Placeable>(3, Allocator.Temp);
            // Each piece sits at x = 2i, and its bounds run from there to 2i + 2. The three
            // origins are therefore (0,0,0), (2,0,0) and (4,0,0), and any body can be told apart
            // by its position.
            for (var i = 0; i < pieces.Length; i++)
                pieces[i] = new Placeable(new float3(2 * i, 0, 0), MinMax(new float3(2 * i, 0, 0), new float3(2 * i + 2, 0.5f, 1)), 0, 0, 0);
            using var bodies = new NativeList<Unity.Physics.RigidBody>(1, Allocator.Temp);

            // Execute runs the job synchronously on this thread, so the bodies list is filled as
            // soon as the call returns.
            DataModel.ClientZoneJobs.BatchStaticColliders.Create(db, colliders, infoMap, assetColliders, pieces, layouts, bodies).Execute();

            // This is the transform pieces[2] would get. If the job had counted from the start of
            // the disabled layout's pieces, the body would sit at x 0 instead.
            BatchJobHelpers.AssetDataToRigidTransform(pieces[2], false, default, out var expected, out _);
            // Assert.Single also proves that the disabled layout's two pieces produced no bodies.
            Assert.Equal(expected.pos, Assert.Single(bodies.AsArray().ToArray()).WorldFromBody.pos);
            // The blob was allocated as Persistent and is not in a using statement, so it is freed
            // by hand here.
            blob.Dispose();
        }

        [Fact]
        public void ABoardSerializedForSyncReadsBackWithTheSamePlaceables()
        {
            using var t = new TestBoard();
            // A count of (2, 1, 1) gives two tiles, at x 14 and x 16. With the prop, that makes
            // the 3 placements asserted below.
            t.Board.AddAssets(TestBoard.Tile, new float3(14, 0, 0), new short3(2, 1, 1), 0);
            t.Board.AddAsset(PlaceableKind.Prop, TestBoard.Prop, new float3(3.5f, 0.5f, 2.5f), 90, ShaderState.DropInAnimationKind.Place);
            t.Step();

            using var data = t.Board.SerializeForTestingSync();
            var reader = new Reader();
            reader.Reset(data.AsArray(), 0);
            using var presentation = new TestBoardPresentation();
            // The copy is read into a new board with its own presentation, separate from the test
            // board's.
            Assert.Equal(SyncDeserializeResult.Success, Board.DeserializeForTestingSync(reader, presentation, out var copy));
            try
            {
                // The key combines the zone, asset, origin, rotation and selection bounds. Both
                // lists are sorted by this key, so the two boards must agree on every placement
                // regardless of zone walk order.
                static string Key((short3 zone, Bounce.Unmanaged.NGuid assetId, Placeable placeable) p) =>
                    $"{p.zone} {p.assetId} {p.placeable.WorldOrigin} {p.placeable.Rotation} {p.placeable.SelectionBounds}";
                var expected = t.Placed().Select(Key).OrderBy(k => k).ToList();
                Assert.Equal(3, expected.Count);
                Assert.Equal(expected, TestBoard.Placed(copy).Select(Key).OrderBy(k => k).ToList());
            }
            finally
            {
                // The copy comes from an out parameter rather than a using statement, so it is
                // disposed here even when an assertion fails.
                copy.Dispose();
            }
        }

        /// <summary>A provider that only takes part in board sync: it writes and reads one number.</summary>
        private sealed class SyncOnlyProvider : IExternalSyncDataProvider
        {
            /// <summary>
            /// This is the one number the provider contributes to board sync. It is read back into
            /// the same field.
            /// </summary>
            public int Value;
            public void OnBoardSyncSerialize(Writer writer) => writer.Write(Value);
            public void OnBoardSyncDeserialize(Board board, Reader reader) => reader.Read(out Value);
        }

        [Fact]
        public void AProviderRegisteredWithoutOpsTakesPartInBoardSync()
        {
            using var t = new TestBoard();
            var sent = new SyncOnlyProvider { Value = 7 };
            // The provider is registered inside the callback, which runs before the manager is
            // locked.
            var manager = ExternalSyncManager.RegisterProvidersAndCreateLocked(t.Board, m => m.RegisterAsSyncDataProvider(sent));
            using var data = new NativeList<byte>(16, Allocator.Persistent);
            // Only the external providers' data is written into this buffer.
            manager.OnSyncSerializeExternal(new Writer(data));

            var received = new SyncOnlyProvider();
            var reader = new Reader();
            reader.Reset(data.AsArray(), 0);
            // A second manager, holding a fresh provider, reads the same bytes. The 7 arriving
            // there shows that a provider registered only for sync is both written and read.
            ExternalSyncManager.RegisterProvidersAndCreateLocked(t.Board, m => m.RegisterAsSyncDataProvider(received)).OnSyncDeserializeExternal(t.Board, reader);
            Assert.Equal(7, received.Value);
        }

        [Fact]
        public void TheManagerIsNotLockedWhileProvidersRegisterAndIsOnceCreated()
        {
            using var t = new TestBoard();
            // If the manager were already locked while this callback runs, this line would throw
            // and the test would fail here.
            var manager = ExternalSyncManager.RegisterProvidersAndCreateLocked(t.Board, m => m.AssertIsNotLocked());
            // Once the manager is created it is locked. Assert.Throws requires exactly
            // System.Exception, not a subclass.
            Assert.Throws<System.Exception>(() => manager.AssertIsNotLocked());
        }
    }
}
