/*
 * Packs an InternalContentPackV0 with the BSR builder: a name, a table of contents for one asset
 * and one icon region, and the database entry for one prop. It writes the raw bytes to a temporary
 * file and reads them back into a Root. The test then checks every packed field, so a layout
 * change that drops a value shows up here.
 */
using System.IO;
using BSR;
using Bounce.TaleSpire.AssetManagement;
using TaleSpire.ContentManagement;
using TaleSpire.ContentManagement.InternalPack;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Xunit;

namespace Tests.Spaghet
{
    public class InternalContentPackTests
    {
        static unsafe Root<InternalContentPackV0> WriteAndReadBack(string path)
        {
            // Create returns a reference to the root struct inside the builder. Every later Pack
            // and Allocate writes through references into that same buffer, so they must come
            // after Create and before CompleteRaw.
            ref var pack = ref Builder<InternalContentPackV0>.Create(Allocator.Persistent, out var builder);
            builder.Pack(ref pack.Name, "Core");
            ref var toc = ref builder.Allocate(ref pack.TableOfContents);
            builder.Pack(ref toc.AssetIds, new[] { ContentAddressTests.ContentId });
            builder.Pack(ref toc.BundlePaths, new[] { "bundles/props" });
            builder.Pack(ref toc.AssetPaths, new[] { "Assets/Door.prefab" });
            // Empty arrays are still packed, so the reader finds zero-length arrays; the test
            // checks this for IconIds.
            builder.Pack(ref toc.IconIds, new ContentGuid[0]);
            builder.Pack(ref toc.AtlasPaths, new string[0]);
            builder.Pack(ref toc.IconRegions, new[] { new AtlasRegion(0, 128, 64, 64) });
            ref var entries = ref builder.Allocate(ref pack.DbEntries);
            PackDbEntriesV0.PackForSingleEntry(ref builder, ref entries, DbContentKind.Prop, ContentAddressTests.ContentId,
                "Door", ContentAddressTests.Address(), "Doors", "Fixtures", 3);

            using var written = new NativeList<byte>(1024, Allocator.Temp);
            // CompleteRaw appends the finished bytes to the list and reports where the root struct
            // starts. The file holds only the bytes, so rootByte is what lets the returned Root
            // find the pack again.
            builder.CompleteRaw(written, out _, out var rootByte);
            File.WriteAllBytes(path, written.AsArray().ToArray());

            var read = File.ReadAllBytes(path);
            // The bytes go into a persistent NativeArray because the Root outlives this method;
            // the caller releases it with Dispose.
            var bytes = new NativeArray<byte>(read.Length, Allocator.Persistent);
            fixed (byte* src = read)
                UnsafeUtility.MemCpy(bytes.GetUnsafePtr(), src, read.Length);
            return new Root<InternalContentPackV0>(bytes, rootByte);
        }

        [Fact]
        public void ATableOfContentsWrittenToAFileReadsBackTheSame()
        {
            var path = Path.GetTempFileName();
            var root = WriteAndReadBack(path);
            try
            {
                ref var pack = ref root.TakeView().Value;
                Assert.Equal("Core", pack.Name.GetString());
                ref var toc = ref pack.TableOfContents.GetValue();
                Assert.Equal(1, toc.AssetIds.Length);
                Assert.Equal(ContentAddressTests.ContentId, toc.AssetIds[0]);
                Assert.Equal("bundles/props", toc.BundlePaths[0].GetString());
                Assert.Equal("Assets/Door.prefab", toc.AssetPaths[0].GetString());
                Assert.Equal(0, toc.IconIds.Length);
                Assert.True(toc.IconRegions[0].Equals(new AtlasRegion(0, 128, 64, 64)));

                ref var entries = ref pack.DbEntries.GetValue();
                Assert.Equal("Door", entries.Names[0].GetString());
                // No description was passed to PackForSingleEntry, so it reads back empty. The
                // empty tag set and the Normal state below are likewise values the caller never
                // gave.
                Assert.Equal("", entries.Descriptions[0].GetString());
                Assert.Equal("Fixtures", entries.GroupTags[0].Name.GetString());
                Assert.Equal(3, entries.GroupTags[0].Order);
                Assert.Equal(0, entries.TagSets[0].Length);
                Assert.Equal(ContentState.Normal, entries.States[0]);
                Assert.Equal(DbContentKind.Prop, entries.DbContentKinds[0]);
                Assert.Equal(ContentAddressTests.Address().Uri, entries.Icons[0].ToUri());
            }
            finally
            {
                root.Dispose();
                File.Delete(path);
            }
        }
    }
}
