/*
 * Tests GpuLightBuffer, which hands out sections of a GPU light buffer in size classes, reuses
 * recycled sections and flags a full re-upload when the buffer has to grow. Also tests
 * PlaceableLightManager, whose LightSets lay out static and dynamic lights by kind and take buffer
 * sections for them. The last test runs the job that writes the static lights of placed pieces
 * into a set and checks that each enabled piece's shader state points at its own light. Every
 * buffer and native container is disposed in a finally block, because each holds native memory.
 */
using System;
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace Tests015
{
    [Collection("015_part")]
    public class GpuLightBufferTests
    {
        [Fact]
        public void ChunksComeInSmallMediumAndLargeSizes()
        {
            var buffer = new GpuLightBuffer();
            try
            {
                // Requests are rounded up to a size class: 3 takes a small chunk of 8, 10 takes a
                // medium chunk of 16 and 70 takes a large chunk of 128.
                var small = buffer.RequestChunk(3);
                var medium = buffer.RequestChunk(10);
                var large = buffer.RequestChunk(70);

                // Fresh chunks are carved one after another from index 0, covering 0..7, then
                // 8..23, then 24..151.
                Assert.Equal((0, 8), (small.Index, small.Count));
                Assert.Equal((8, 16), (medium.Index, medium.Count));
                Assert.Equal((24, 128), (large.Index, large.Count));
                Assert.False(buffer.MustReUploadAll);
            }
            finally
            {
                buffer.Dispose();
            }
        }

        [Fact]
        public void ARecycledMediumChunkIsSplitForASmallRequest()
        {
            var buffer = new GpuLightBuffer();
            try
            {
                var medium = buffer.RequestChunk(12);
                // The 12-light request had taken a medium chunk of 16.
                buffer.RecycleSection(medium);

                // The first small request splits the recycled 16 into two halves of 8 and takes
                // the upper one at medium.Index + 8; the second takes the lower half that is left,
                // at medium.Index.
                var upper = buffer.RequestChunk(2);
                var lower = buffer.RequestChunk(5);

                Assert.Equal((medium.Index + 8, 8), (upper.Index, upper.Count));
                Assert.Equal((medium.Index, 8), (lower.Index, lower.Count));
            }
            finally
            {
                buffer.Dispose();
            }
        }

        [Fact]
        public void AfterClearOldChunksAreNotReused()
        {
            var buffer = new GpuLightBuffer();
            try
            {
                var old = buffer.RequestChunk(8);
                // A chunk from before Clear that is recycled afterwards must not come back, so the
                // next request of the same size gets a different index.
                buffer.Clear();
                buffer.RecycleSection(old);

                var next = buffer.RequestChunk(8);

                Assert.NotEqual(old.Index, next.Index);
            }
            finally
            {
                buffer.Dispose();
            }
        }

        [Fact]
        public void OutgrowingTheBufferAsksForEverythingToBeUploadedAgain()
        {
            var buffer = new GpuLightBuffer();
            try
            {
                // 2000 is rounded up to 2048, which the buffer cannot hold without growing, so
                // MustReUploadAll is set.
                var big = buffer.RequestChunk(2000);
                Assert.Equal(2048, big.Count);
                Assert.True(buffer.MustReUploadAll);

                using (var data = new NativeArray<TsLight.GpuData>(2048, Allocator.Temp))
                {
                    buffer.UploadData(data, big);
                }
            }
            finally
            {
                buffer.Dispose();
            }
        }

        [Fact]
        public void UploadingMoreThanTheBufferHoldsFails()
        {
            var buffer = new GpuLightBuffer();
            try
            {
                var section = buffer.RequestChunk(8);
                using (var data = new NativeArray<TsLight.GpuData>(2000, Allocator.Temp))
                {
                    // Writing 2000 entries into a section of 8, in a buffer that was never grown,
                    // is out of range and throws instead of writing.
                    Assert.Throws<ArgumentOutOfRangeException>(() => buffer.UploadData(data, section));
                }
            }
            finally
            {
                buffer.Dispose();
            }
        }

        [Fact]
        public void RecyclingAChunkOfASizeNeverHandedOutThrows()
        {
            var buffer = new GpuLightBuffer();
            try
            {
                // 5 is not one of the chunk sizes, so recycling a section of that size throws a
                // plain Exception whose message names the size.
                var ex = Assert.Throws<Exception>(() => buffer.RecycleSection(new GpuLightBuffer.Section(0, 5, 1)));
                Assert.Contains("Invalid size 5", ex.Message);
            }
            finally
            {
                buffer.Dispose();
            }
        }
    }

    [Collection("015_part")]
    public class PlaceableLightManagerTests
    {
        /// <summary>
        /// The lights share a fixed range, spot angle and white colour; only the kind differs
        /// between the registered prototypes.
        /// </summary>
        private static TsLight Light(TsLight.LightKind kind) => new TsLight { Kind = kind, Range = 3f, SpotAngle = 60f, Color = Color.white };

        [Fact]
        public void ALightSetLaysOutItsLightsByKindAndGetsGpuRoom()
        {
            AssetFixture.Ensure();
            // RegisterLights returns the id of the first light it registers, and the second light
            // gets first + 1; these ids are the keys of the count maps below.
            int first = PlaceableLightManager.RegisterLights(new[] { Light(TsLight.LightKind.Point), Light(TsLight.LightKind.Spot) });
            var set = new PlaceableLightManager.LightSet(4, "test");
            var statics = new NativeHashMap<int, int>(4, Allocator.Temp);
            var dynamics = new NativeHashMap<int, int>(4, Allocator.Temp);
            try
            {
                // The static counts are 2 of the point light and 3 of the spot light, plus one
                // dynamic spot light.
                statics[first] = 2;
                statics[first + 1] = 3;
                dynamics[first + 1] = 1;

                set.ReInit(statics, dynamics);

                // There is one layout per light kind that has static lights, laid end to end, so
                // each StartIndex equals the sum of the counts before it. The loop accepts either
                // kind coming first: 0 and 2 if the point light leads, 0 and 3 if the spot light
                // does.
                Assert.Equal(2, set.StaticLightLayouts.Length);
                int total = 0;
                for (int i = 0; i < set.StaticLightLayouts.Length; i++)
                {
                    var layout = set.StaticLightLayouts[i];
                    Assert.Equal(total, layout.StartIndex);
                    Assert.Equal(layout.LightKind == first ? 2 : 3, layout.Count);
                    total += layout.Count;
                }
                // The 2 + 3 = 5 static lights take the smallest chunk of 8, and the one dynamic
                // light takes another chunk of 8.
                Assert.Equal(5, set.StaticLightRenderData.Length);
                Assert.Equal(5, set.StaticLightGpuData.Length);
                Assert.Equal(8, set.StaticLightGpuSection.Count);
                Assert.True(set.HasDynamics);
                Assert.Equal(1, set.DynamicLightGpuData.Length);
                Assert.Equal(8, set.DynamicLightGpuSection.Count);

                // Drawing the set from a camera uploads and enqueues its lights.
                var cam = new GameObject("Camera").AddComponent<Camera>();
                // Run twice, which also covers an update that follows one that has already seen
                // this set.
                PlaceableLightManager.UpdateLights(cam);
                PlaceableLightManager.UpdateLights(cam);

                // Shrinking to no lights keeps the sections already given.
                statics.Clear();
                dynamics.Clear();
                set.ReInit(statics, dynamics);
                Assert.False(set.HasDynamics);
                Assert.Equal(0, set.StaticLightRenderData.Length);
                Assert.Equal(8, set.StaticLightGpuSection.Count);
            }
            finally
            {
                statics.Dispose();
                dynamics.Dispose();
                // Dispose releases the set's native arrays, which the IsCreated check after the
                // finally block confirms.
                set.Dispose();
            }
            Assert.False(set.StaticLightLayouts.IsCreated);
        }

        /// <summary>
        /// Pieces of a one-light tile in four layouts: one of a placeable not in the database, one of
        /// three whose middle piece is disabled, a disabled layout and one more. The buffers are sized
        /// for the three enabled pieces, as the survey counts them; each one's shader state must
        /// point at its own light inside them.
        /// </summary>
        [Fact]
        public void StaticLightsOfEnabledPiecesFillTheBufferAndEachPiecePointsAtItsOwn()
        {
            AssetFixture.Ensure();
            int proto = PlaceableLightManager.RegisterLights(new[] { Light(TsLight.LightKind.Point) });
            var tile = new NGuid(new uint4(15, 48, 0, 1));
            var absent = new NGuid(new uint4(15, 48, 0, 2));

            using var resourcesBuilder = new BlobBuilder(Allocator.Temp);
            ref var resources = ref resourcesBuilder.ConstructRoot<TsAssetResources.Packed>();
            // The tile's resources list one static light of the prototype, placed at the asset's
            // identity transform.
            resourcesBuilder.Allocate(ref resources.StaticLightCounts, 1)[0] = new TsLightCount(proto, 1);
            resourcesBuilder.Allocate(ref resources.StaticLightsInfo, 1)[0] = new TsStaticLightInfo(proto, RigidTransform.identity,
                TsLight.LightKind.Point, default, 3f, 0f);
            var resourcesBlob = resourcesBuilder.CreateBlobAssetReference<TsAssetResources.Packed>(Allocator.Persistent);
            using var placeableBuilder = new BlobBuilder(Allocator.Temp);
            // The tile gets a dummy PlaceableData under its id, while the absent id gets no
            // placeable data at all.
            PlaceableData.ConstructDummyPlaceable(placeableBuilder, ref placeableBuilder.ConstructRoot<PlaceableData>(), tile);
            var placeableBlob = placeableBuilder.CreateBlobAssetReference<PlaceableData>(Allocator.Persistent);

            var set = new PlaceableLightManager.LightSet(4, "test");
            // The count of 3 matches the three enabled pieces that carry the light: pieces 1, 3
            // and 5.
            var statics = new NativeHashMap<int, int>(1, Allocator.Temp) { [proto] = 3 };
            var dynamics = new NativeHashMap<int, int>(1, Allocator.Temp);
            var assetInfo = new NativeList<PlaceableLocalAssetData>(1, Allocator.Temp);
            assetInfo.Add(new PlaceableLocalAssetData(float3.zero, quaternion.identity, new float3(1), resourcesBlob.TakeView()));
            var infoMap = new NativeHashMap<NGuid, PlaceableLoadState>(1, Allocator.Temp) { [tile] = new PlaceableLoadState(0, 1).ToRegistered() };
            // Both ids are listed as having lights, but db holds only the tile, so piece 0 has no
            // placeable data to draw on.
            var withLights = new NativeHashMap<NGuid, int>(2, Allocator.Temp) { [tile] = 0, [absent] = 0 };
            var db = new NativeHashMap<NGuid, BlobView<PlaceableData>>(1, Allocator.Temp) { [tile] = placeableBlob.TakeView() };
            var lightLayouts = new NativeList<PlaceableLightManager.LightSet.LightLayout>(1, Allocator.Temp);
            lightLayouts.Add(new PlaceableLightManager.LightSet.LightLayout(proto, 3, 0));
            // The counts 1, 3, 1 and 1 cover the six pieces in order. Piece 0 belongs to the
            // absent placeable, and pieces 1 to 3 to the tile layout whose middle piece 2 is
            // disabled. Piece 4 belongs to the disabled layout and piece 5 to the last one.
            var layouts = new NativeArray<PlaceableLayout>(new[]
            {
                new PlaceableLayout(1, 1, absent, PlaceableKind.Tile, default, 1),
                new PlaceableLayout(2, 2, tile, PlaceableKind.Tile, default, 3),
                new PlaceableLayout(3, 3, tile, PlaceableKind.Tile, default, 1) { DisabledBy = ActionId.Create(7) },
                new PlaceableLayout(4, 4, tile, PlaceableKind.Tile, default, 1),
            }, Allocator.Temp);
            var pieces = new NativeArray<Placeable>(6, Allocator.Temp);
            for (int i = 0; i < pieces.Length; i++)
                pieces[i] = new Placeable(new float3(2 * i, 0, 0), new Bounds(new Vector3(2 * i + 0.5f, 0.5f, 0.5f), Vector3.one), 0, 0, i + 1);
            var disabledPiece = pieces[2];
            disabledPiece.DisabledBy = ActionId.Create(7);
            pieces[2] = disabledPiece;
            var shaderState = new NativeArray<ShaderState>(pieces.Length + 1, Allocator.Temp);
            try
            {
                // ReInit runs first, so the set has its static GPU section and data arrays sized
                // for 3 lights before the job writes into them.
                set.ReInit(statics, dynamics);
                DataModel.ClientZoneJobs.WriteStaticLightsToBatch.Create(pieces, layouts, assetInfo, infoMap, withLights, db, 0,
                    lightLayouts, set, shaderState).Execute();

                foreach (int piece in new[] { 1, 3, 5 })
                {
                    // GetLightLayouts gives the light's absolute index in the GPU buffer, and
                    // subtracting the static section's start gives its slot in StaticLightGpuData.
                    shaderState[pieces[piece].ShaderStateId].GetLightLayouts(out var index, out var length, out _, out _);
                    Assert.Equal(1, length);
                    int slot = (int)index - set.StaticLightGpuSection.Index;
                    Assert.InRange(slot, 0, set.StaticLightGpuData.Length - 1);
                    BatchJobHelpers.AssetDataToRigidTransform(pieces[piece], false, default, out var transform, out _);
                    // Each slot must hold the light at its own piece's world position, and the
                    // pieces sit 2 units apart, so no two enabled pieces share a slot.
                    Assert.Equal(transform.pos, set.StaticLightGpuData[slot].PositionAndRange.xyz);
                }
            }
            finally
            {
                shaderState.Dispose();
                pieces.Dispose();
                layouts.Dispose();
                lightLayouts.Dispose();
                db.Dispose();
                withLights.Dispose();
                infoMap.Dispose();
                assetInfo.Dispose();
                dynamics.Dispose();
                statics.Dispose();
                set.Dispose();
                placeableBlob.Dispose();
                resourcesBlob.Dispose();
            }
        }
    }
}
