using System;
using Bounce.Unmanaged;
using Unity.Collections;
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
                var small = buffer.RequestChunk(3);
                var medium = buffer.RequestChunk(10);
                var large = buffer.RequestChunk(70);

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
                buffer.RecycleSection(medium);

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
        private static TsLight Light(TsLight.LightKind kind) => new TsLight { Kind = kind, Range = 3f, SpotAngle = 60f, Color = Color.white };

        [Fact]
        public void ALightSetLaysOutItsLightsByKindAndGetsGpuRoom()
        {
            AssetFixture.Ensure();
            int first = PlaceableLightManager.RegisterLights(new[] { Light(TsLight.LightKind.Point), Light(TsLight.LightKind.Spot) });
            var set = new PlaceableLightManager.LightSet(4, "test");
            var statics = new NativeHashMap<int, int>(4, Allocator.Temp);
            var dynamics = new NativeHashMap<int, int>(4, Allocator.Temp);
            try
            {
                statics[first] = 2;
                statics[first + 1] = 3;
                dynamics[first + 1] = 1;

                set.ReInit(statics, dynamics);

                Assert.Equal(2, set.StaticLightLayouts.Length);
                int total = 0;
                for (int i = 0; i < set.StaticLightLayouts.Length; i++)
                {
                    var layout = set.StaticLightLayouts[i];
                    Assert.Equal(total, layout.StartIndex);
                    Assert.Equal(layout.LightKind == first ? 2 : 3, layout.Count);
                    total += layout.Count;
                }
                Assert.Equal(5, set.StaticLightRenderData.Length);
                Assert.Equal(5, set.StaticLightGpuData.Length);
                Assert.Equal(8, set.StaticLightGpuSection.Count);
                Assert.True(set.HasDynamics);
                Assert.Equal(1, set.DynamicLightGpuData.Length);
                Assert.Equal(8, set.DynamicLightGpuSection.Count);

                // Drawing the set from a camera uploads and enqueues its lights.
                var cam = new GameObject("Camera").AddComponent<Camera>();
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
                set.Dispose();
            }
            Assert.False(set.StaticLightLayouts.IsCreated);
        }
    }
}
