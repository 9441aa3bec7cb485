/*
 * Produces the bytes of the test pack's index file. A builder lays out an InternalContentPackV0
 * with four placeables, a creature, a music track, empty slab and atlas arrays, the database entry
 * columns and a table of contents. The raw blob is then written behind a FileHeader and an
 * IndexHeader. Every content id comes from Id, and its asset id comes from AssetOf. As a result,
 * Address, Loader, Entries and Assets all agree on which asset each piece of content points to.
 * Entries and Assets are ordered tables that WriteIndex reads both by position and column by
 * column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using IndexHeader = BounceData.Package.IndexHeader;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using BSR;
using TaleSpire.ContentManagement;
using TaleSpire.ContentManagement.InternalPack;
using Unity.Collections;
using UnityEngine;

namespace Tests015
{
    /// <summary>
    /// The generator of the pack that ships with the game (015_part/Data/Taleweaver/&lt;pack id&gt;/):
    /// its index written with the project's writers (BSR Builder, the Construct/Pack members of the
    /// pack structs) behind a FileHeader and an IndexHeader. Two tiles, two props (a door with the
    /// door state machine), one creature, one music track; the bundles "tiles", "props", "creatures"
    /// and "music" hold their assets.
    /// </summary>
    internal static class ShippedPack
    {
        public static readonly NGuid PackId = new NGuid("5e1f0a3c-7b2d-4c8e-9f10-2a6b3c4d5e6f");
        /// <summary>
        /// Tavern is the only one of the six ids not in Entries; it appears only as the music
        /// track.
        /// </summary>
        public static readonly ContentGuid Floor = Id(1), Wall = Id(2), Barrel = Id(3), Door = Id(4), Goblin = Id(5), Tavern = Id(6);

        public static string Dir => Path.Combine(AssetDb.GetTaleWeaverDataDir(), PackId.ToString());

        /// <summary>
        /// n is formatted as exactly two lowercase hex digits at the end of the id, so only 0 to
        /// 255 yield a well-formed id.
        /// </summary>
        private static ContentGuid Id(int n) => new ContentGuid($"5e1f0a3c-0000-4000-8000-0000000000{n:x2}");

        /// <summary>The asset of the content with id n is the content with id 0x10 + n.</summary>
        private static ContentGuid AssetOf(ContentGuid id)
        {
            // Only w changes, by adding 0x10 << 24 (0x10000000) with x, y and z kept. Adding a
            // constant modulo 2^32 is one-to-one, so no two contents share an asset id.
            var d = id.Value.Data;
            return new ContentGuid(new NGuid(new Unity.Mathematics.uint4(d.x, d.y, d.z, d.w + (0x10u << 24))));
        }

        /// <summary>
        /// An address inside this pack: an internal source, a default second part, and the local
        /// pack id built from PackId's raw data.
        /// </summary>
        private static ContentAddress Address(ContentGuid id) =>
            ContentAddress.CreateFromParts(PackSourceKind.Internal, default, new SourceLocalPackId(PackId.Data), id);

        /// <summary>
        /// Points at the content's asset, not the content itself, with zero position, identity
        /// rotation and unit scale.
        /// </summary>
        private static ContentLoaderData Loader(ContentGuid id) => new ContentLoaderData(Address(AssetOf(id)), Vector3.zero, Quaternion.identity, Vector3.one);

        private record Entry(ContentGuid Id, DbContentKind Kind, string Name, string Description, string Group, string[] Tags);

        /// <summary>
        /// Order matters. WriteIndex passes Entries[0..3] to the placeables and builds every
        /// database column in this same order, so row i of each column describes the same content.
        /// </summary>
        private static readonly Entry[] Entries =
        {
            new Entry(Floor, DbContentKind.Tile, "Stone Floor", "A 2 by 2 floor of flagstones", "Stone", new[] { "stone", "floor" }),
            new Entry(Wall, DbContentKind.Tile, "Stone Wall", "A 2 wide stone wall", "Stone", new[] { "stone", "wall" }),
            new Entry(Barrel, DbContentKind.Prop, "Barrel", "A wooden barrel", "Furniture", new[] { "wood", "barrel" }),
            new Entry(Door, DbContentKind.Prop, "Wooden Door", "A door that opens and closes from its menu", "Doors", new[] { "wood", "door" }),
            new Entry(Goblin, DbContentKind.Creature, "Goblin", "A small goblin", "Goblins", new[] { "goblin", "humanoid" }),
        };

        /// <summary>
        /// The three table-of-contents columns are built from this table, so row i pairs an asset
        /// id with its bundle and asset name.
        /// </summary>
        private static readonly (ContentGuid id, string bundle, string asset)[] Assets =
        {
            (AssetOf(Floor), "tiles", "floor"), (AssetOf(Wall), "tiles", "wall"),
            (AssetOf(Barrel), "props", "barrel"), (AssetOf(Door), "props", "door"),
            (AssetOf(Goblin), "creatures", "goblin"), (AssetOf(Tavern), "music", "tavern"),
        };

        public static byte[] WriteIndex()
        {
            // The builder uses Temp memory, and only the finished bytes leave the method.
            ref var pack = ref Builder<InternalContentPackV0>.Create(Allocator.Temp, out var builder);
            builder.Pack(ref pack.Name, "Basics");

            // Four slots for Entries[0] to Entries[3], filled at matching indices.
            var placeables = builder.Allocate(ref pack.Placeables, 4);
            // Bounds are center and size. For the floor, center (1, 0.125, 1) with size (2, 0.25,
            // 2) spans x and z from 0 to 2 and y from 0 to 0.25.
            Placeable(ref builder, ref placeables.ElementRef(0), Entries[0], PlaceableKind.Tile, new Bounds(new Vector3(1, 0.125f, 1), new Vector3(2, 0.25f, 2)), null);
            Placeable(ref builder, ref placeables.ElementRef(1), Entries[1], PlaceableKind.Tile, new Bounds(new Vector3(1, 1, 0.125f), new Vector3(2, 2, 0.25f)), null);
            Placeable(ref builder, ref placeables.ElementRef(2), Entries[2], PlaceableKind.Prop, new Bounds(new Vector3(0, 0.5f, 0), new Vector3(0.6f, 1, 0.6f)), null);
            // Only the door gets a state machine graph; the other placeables pass null.
            Placeable(ref builder, ref placeables.ElementRef(3), Entries[3], PlaceableKind.Prop, new Bounds(new Vector3(0, 1, 0), new Vector3(1, 2, 0.2f)), Tests.Spaghet.StateMachineTests.DoorGraph());

            var creatures = builder.Allocate(ref pack.Creatures, 1);
            // The creature's own address uses its content id, while its loader points at
            // AssetOf(Goblin).
            MorphDataV0.Construct(ref builder, ref creatures.ElementRef(0), Goblin, "Goblin", Address(Goblin), Loader(Goblin),
                new Unity.Mathematics.float3(0, 0.9f, 0), new Unity.Mathematics.float3(0.2f, 0.5f, 0), new Unity.Mathematics.float3(-0.2f, 0.6f, 0),
                new Unity.Mathematics.float3(0, 0.5f, 0), 0.4f, 1f, 1f, new Bounds(new Vector3(0, 0.5f, 0), new Vector3(0.6f, 1, 0.6f)));

            var music = builder.Allocate(ref pack.Music, 1);
            // Unlike the others, this Construct takes the id before the builder, and the address
            // points straight at the track's asset.
            MusicDataV0.Construct(Tavern, ref builder, ref music.ElementRef(0), Address(AssetOf(Tavern)), "Tavern", "A calm tavern tune",
                new[] { "calm", "tavern" }, MusicDataV0.MusicKind.Music);

            // Arrays with no contents are still allocated, with zero length.
            builder.Allocate(ref pack.Slabs, 0);
            builder.Allocate(ref pack.AtlasCacheInfo128, 0);
            builder.Allocate(ref pack.AtlasCacheInfo512, 0);

            ref var entries = ref builder.Allocate(ref pack.DbEntries);
            builder.Pack(ref entries.Ids, Array.ConvertAll(Entries, e => e.Id));
            builder.Pack(ref entries.Names, Array.ConvertAll(Entries, e => e.Name));
            builder.Pack(ref entries.Descriptions, Array.ConvertAll(Entries, e => e.Description));
            builder.Pack(ref entries.Groups, Array.ConvertAll(Entries, e => e.Group));
            var groupTags = builder.Allocate(ref entries.GroupTags, Entries.Length);
            var tagSets = builder.Allocate(ref entries.TagSets, Entries.Length);
            var icons = builder.Allocate(ref entries.Icons, Entries.Length);
            // One row per entry: group tag "Basics" ordered by position, the entry's tags, and an
            // icon address built from the entry's own id.
            for (int i = 0; i < Entries.Length; i++)
            {
                new DbGroupTag { Name = "Basics", Order = i }.Pack(ref builder, ref groupTags.ElementRef(i));
                builder.Pack(ref tagSets.ElementRef(i), Entries[i].Tags);
                Address(Entries[i].Id).Pack(ref builder, ref icons.ElementRef(i));
            }
            // Every entry gets the default ContentState.
            builder.Pack(ref entries.States, new ContentState[Entries.Length]);
            builder.Pack(ref entries.DbContentKinds, Array.ConvertAll(Entries, e => e.Kind));

            ref var toc = ref builder.Allocate(ref pack.TableOfContents);
            builder.Pack(ref toc.AssetIds, Array.ConvertAll(Assets, a => a.id));
            builder.Pack(ref toc.BundlePaths, Array.ConvertAll(Assets, a => a.bundle));
            builder.Pack(ref toc.AssetPaths, Array.ConvertAll(Assets, a => a.asset));
            // No icons or atlases are shipped, so these columns are empty.
            builder.Pack(ref toc.IconIds, new ContentGuid[0]);
            builder.Pack(ref toc.AtlasPaths, new string[0]);
            builder.Pack(ref toc.IconRegions, new AtlasRegion[0]);

            // CompleteRaw also reports the byte offset of the root within the blob.
            using var blob = builder.CompleteRaw(Allocator.Temp, out uint rootByte);
            // The bytes are written straight after the two headers, with nothing in front of the
            // blob, so WriteIndex refuses any layout whose root does not start at byte 0.
            if (rootByte != 0) throw new InvalidOperationException("The root is not first in the blob");
            // The second argument is the header's own marshalled size.
            var file = new BounceData.Package.FileHeader(0, (uint)Marshal.SizeOf<BounceData.Package.FileHeader>());
            // The index header carries the V0 version constant and the entry count, which is 5
            // here.
            var index = new IndexHeader(InternalContentPackIndexUtils.INDEX_VERSION_V0, (uint)Entries.Length, 0);
            var stream = new MemoryStream();
            // Each header is written as the raw bytes of its struct, through a one-element span
            // reinterpreted as bytes.
            stream.Write(MemoryMarshal.AsBytes(new ReadOnlySpan<BounceData.Package.FileHeader>(in file)));
            stream.Write(MemoryMarshal.AsBytes(new ReadOnlySpan<IndexHeader>(in index)));
            stream.Write(blob.ToArray());
            return stream.ToArray();
        }

        /// <summary>
        /// One set of bounds is reused for both bounds arguments and as the single entry of the
        /// bounds array. The placeable has no extra points and one loader for its asset.
        /// </summary>
        private static void Placeable(ref Builder<InternalContentPackV0> builder, ref PlaceableDataV0 placeable, Entry entry, PlaceableKind kind, Bounds bounds, Spaghet.StateMachineGraph graph)
        {
            PlaceableDataV0.Construct(ref builder, ref placeable, entry.Id, entry.Name, Address(entry.Id), kind, 0, bounds, bounds,
                new[] { bounds }, new Vector3[0], new[] { Loader(entry.Id) }, graph, new(), null, new Dictionary<string, string>(), false);
        }
    }
}
