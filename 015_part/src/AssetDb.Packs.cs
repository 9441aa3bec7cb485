/*
 * Reads content packs from the data folder and registers their assets, creatures and music.
 * LoadContentPacks finds each pack folder and opens the pack's index root, and keeps that root
 * open only while LoadPack runs. LoadPack builds two lookups from the index (asset id to
 * table-of-contents row, and id to db-entry row). It then has PackReader copy every record into a
 * new persistent AssetPackIndex blob. Only after that blob is stored in _packIndexes are views
 * into it entered in Placeables, Creatures and Music by record Id. Building a placeable also
 * appends its box colliders to the shared PlaceableColliders list.
 */
using System.Collections.Generic;
using System.IO;
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Spaghet.Compiler;
using TaleSpire.ContentManagement;
using TaleSpire.ContentManagement.InternalPack;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// The content packs' reader: each pack folder in the data folder (named by its pack id) holds an
/// index file, whose placeables, creatures and music are turned into the runtime records and entered
/// here, each pack's records in one AssetPackIndex blob kept for the whole session. The table of
/// contents gives each asset its bundle and name inside the pack, as AssetLoader loads them.
/// </summary>
public static partial class AssetDb
{
    /// <summary>
    /// Keyed by pack id. It keeps each pack's blob alive for the views registered from it, and
    /// LoadContentPacks uses it to skip packs already read.
    /// </summary>
    private static readonly Dictionary<NGuid, BlobAssetReference<AssetPackIndex>> _packIndexes = new Dictionary<NGuid, BlobAssetReference<AssetPackIndex>>();

    /// <summary>
    /// Reads every pack not read yet. A pack whose index can't be read is reported and skipped;
    /// folders not named by a pack id are no packs.
    /// </summary>
    public static void LoadContentPacks()
    {
        var dataDir = GetTaleWeaverDataDir();
        // A missing data folder means there are no packs, so the method returns without logging.
        if (!Directory.Exists(dataDir))
            return;
        foreach (var packDir in Directory.GetDirectories(dataDir))
        {
            // The folder name must parse as an NGuid. A pack already in _packIndexes is skipped,
            // so calling this again reads only newly added folders.
            if (!NGuid.TryParse(Path.GetFileName(packDir), out NGuid packId) || _packIndexes.ContainsKey(packId))
                continue;
            var indexPath = Path.Combine(packDir, TsContentPack.CONTENT_PACK_INDEX_FILE_NAME);
            var result = InternalContentPackIndexUtils.ReadRoot(indexPath, out var root);
            if (result != InternalContentPackIndexUtils.ReadRootResultStates.Success)
            {
                Debug.LogWarning($"Content pack {packId} skipped: its index ({indexPath}) could not be read: {result}");
                continue;
            }
            // Disposing root is safe after LoadPack because the builder copies every string and
            // array into the new blob, and PackReader's ref to the pack does not outlive LoadPack.
            using (root)
            {
                LoadPack(packId, ref root.GetValue());
            }
        }
    }

    private static void LoadPack(NGuid packId, ref InternalContentPackV0 pack)
    {
        // The row number of each asset id lets FindAsset read BundlePaths and AssetPaths at the
        // same index; if an id is repeated, its last row wins.
        ref var toc = ref pack.TableOfContents.GetValue();
        var tocIndices = new Dictionary<ContentGuid, int>();
        for (int i = 0; i < toc.AssetIds.Length; i++)
            tocIndices[toc.AssetIds[i]] = i;
        var entryIndices = new Dictionary<ContentGuid, int>();
        // The db entries are optional. Without them entryIndices stays empty, and ConstructEntry
        // then gives every record empty browsing data.
        if (pack.DbEntries.IsValid)
        {
            ref var ids = ref pack.DbEntries.GetValue().Ids;
            for (int i = 0; i < ids.Length; i++)
                entryIndices[ids[i]] = i;
        }
        // PackReader is a ref struct holding a ref to the pack, so it cannot escape this method.
        var reader = new PackReader(packId, ref pack, tocIndices, entryIndices);

        BlobAssetReference<AssetPackIndex> blob;
        // The Temp builder is disposed at the end of this block, while the blob it creates is
        // Persistent and outlives it.
        using (var builder = new BlobBuilder(Allocator.Temp))
        {
            ref var index = ref builder.ConstructRoot<AssetPackIndex>();
            // Each runtime array is allocated at the source array's length, so runtime element i
            // is built from pack element i.
            var placeables = builder.Allocate(ref index.Placeables, pack.Placeables.Length);
            for (int i = 0; i < placeables.Length; i++)
                reader.ConstructPlaceable(builder, ref placeables[i], ref pack.Placeables[i]);
            var creatures = builder.Allocate(ref index.Creatures, pack.Creatures.Length);
            for (int i = 0; i < creatures.Length; i++)
                reader.ConstructCreature(builder, ref creatures[i], ref pack.Creatures[i]);
            var music = builder.Allocate(ref index.Music, pack.Music.Length);
            for (int i = 0; i < music.Length; i++)
                reader.ConstructMusic(builder, ref music[i], ref pack.Music[i]);
            // Packs contribute no atlases, but the field is still given a valid zero-length array.
            builder.Allocate(ref index.Atlases, 0);
            blob = builder.CreateBlobAssetReference<AssetPackIndex>(Allocator.Persistent);
        }
        // The blob must be stored before views into it are handed out below.
        _packIndexes[packId] = blob;

        ref var packIndex = ref blob.Value;
        // Each record is entered by its own Id with a view of element i of the persistent blob,
        // not a separate copy.
        for (int i = 0; i < packIndex.Placeables.Length; i++)
            Placeables[packIndex.Placeables[i].Id] = packIndex.Placeables.TakeView(i);
        for (int i = 0; i < packIndex.Creatures.Length; i++)
            Creatures[packIndex.Creatures[i].Id] = packIndex.Creatures.TakeView(i);
        for (int i = 0; i < packIndex.Music.Length; i++)
            Music[packIndex.Music[i].Id] = packIndex.Music.TakeView(i);
        Debug.Log($"Content pack \"{pack.Name.GetString()}\" ({packId}): {packIndex.Placeables.Length} placeables, {packIndex.Creatures.Length} creatures, {packIndex.Music.Length} music tracks");
    }

    /// <summary>
    /// Turns one pack's records into the runtime ones: the browsing data (description, group, group
    /// tag, tags, state) from the pack's db entry of the same id, each asset's bundle from the table
    /// of contents (an asset it doesn't list gets no bundle, so it loads as the dummy asset).
    /// </summary>
    private readonly ref struct PackReader
    {
        private readonly NGuid _packId;
        /// <summary>
        /// A ref to the index root that LoadContentPacks holds open. It is valid only during
        /// LoadPack.
        /// </summary>
        private readonly ref InternalContentPackV0 _pack;
        private readonly Dictionary<ContentGuid, int> _tocIndices;
        private readonly Dictionary<ContentGuid, int> _entryIndices;

        public PackReader(NGuid packId, ref InternalContentPackV0 pack, Dictionary<ContentGuid, int> tocIndices, Dictionary<ContentGuid, int> entryIndices)
        {
            _packId = packId;
            _pack = ref pack;
            _tocIndices = tocIndices;
            _entryIndices = entryIndices;
        }

        /// <summary>
        /// Copies the placeable's plain fields. Each loader asset gets its bundle lookup. The
        /// colliders become physics boxes appended to PlaceableColliders, and the state machine
        /// script is copied or replaced by an empty one.
        /// </summary>
        public void ConstructPlaceable(BlobBuilder builder, ref PlaceableData dst, ref PlaceableDataV0 src)
        {
            dst.Id = src.Id.Value;
            // A null name is stored as an empty string, as for the other string fields built here.
            builder.AllocateString(ref dst.Name, src.Name.GetString() ?? "");
            ConstructEntry(builder, src.Id, ref dst.Description, ref dst.Group, ref dst.GroupTag, ref dst.Tags, out dst.IsDeprecated);
            dst.Kind = src.Kind;
            dst.OrientationOffset = src.OrientationOffset;

            var assets = builder.Allocate(ref dst.Assets, src.Assets.Length);
            for (int i = 0; i < assets.Length; i++)
                ConstructLoaderData(builder, ref assets[i], ref src.Assets[i]);
            var colliders = builder.Allocate(ref dst.Colliders, src.Colliders.Length);
            for (int i = 0; i < colliders.Length; i++)
                colliders[i] = src.Colliders[i];
            // Its body: each collider a box on the layer of its kind, in PlaceableColliders where its index points.
            var filter = BouncePhysicsLayers.GetCollisionFilterByLayerName(src.Kind == PlaceableKind.Prop ? "Props" : "Tile");
            var material = BouncePhysics.ConvertMaterial(null, null, false);
            // The placeable's colliders take the next slots in the shared list. For example, if
            // PlaceableColliders already holds 10 and this placeable has 3 colliders,
            // ColliderIndex is (10, 3), covering slots 10, 11 and 12. The count is held in a byte.
            int colliderBase = PlaceableColliders.Length;
            for (int i = 0; i < colliders.Length; i++)
                PlaceableColliders.Add(Unity.Physics.BoxCollider.Create(
                    new Unity.Physics.BoxGeometry { Center = colliders[i].center, Orientation = quaternion.identity, Size = colliders[i].size }, filter, material));
            dst.ColliderIndex = new PlaceableCollidersIndex(colliderBase, (byte)colliders.Length);
            dst.ColliderBoundsBound = src.ColliderBoundsBound;
            dst.TotalVisualBounds = src.TotalVisualBounds;

            // The script pointer is allocated in both branches. A placeable without a script gets
            // an empty compiled result and zero menus, so readers always find a built script.
            ref var script = ref builder.Allocate(ref dst.StateMachineScript);
            if (src.StateMachineScript.IsValid)
                ConstructScript(builder, ref script, ref src.StateMachineScript.GetValue());
            else
            {
                CompileResults.ConstructEmpty(builder, ref script.Compiled);
                builder.Allocate(ref script.Menus, 0);
            }
            var lookup = builder.Allocate(ref dst.StateToScriptsLookup, src.StateToScriptsLookup.Length);
            for (int i = 0; i < lookup.Length; i++)
                lookup[i] = src.StateToScriptsLookup[i];
            // AssetScripts is filled from the pack's StateMachineTargetScriptIndices element by
            // element.
            var assetScripts = builder.Allocate(ref dst.AssetScripts, src.StateMachineTargetScriptIndices.Length);
            for (int i = 0; i < assetScripts.Length; i++)
                assetScripts[i] = src.StateMachineTargetScriptIndices[i];

            dst.AssetCollidersIndex = src.AssetCollidersIndex;
        }

        public void ConstructCreature(BlobBuilder builder, ref CreatureData dst, ref MorphDataV0 src)
        {
            dst.Id = src.Id.Value;
            builder.AllocateString(ref dst.Name, src.Name.GetString() ?? "");
            ConstructEntry(builder, src.Id, ref dst.Description, ref dst.Group, ref dst.GroupTag, ref dst.Tags, out dst.IsDeprecated);
            // A morph names its model only; its base is none of the pack's assets.
            AssetLoaderData.CreateDummy().Pack(builder, _packId, ref builder.Allocate(ref dst.BaseAsset));
            // The model asset's address goes through the same table-of-contents lookup as a
            // placeable's assets.
            ConstructLoaderData(builder, ref builder.Allocate(ref dst.ModelAsset), ref src.ModelAsset.GetValue());
            // As a creature made from a placeable gets them: the model's cylinder around its
            // bounds, no base cylinder.
            dst.ModelCylinderBounds = new CreatureCylinderBounds(float3.zero, src.Height, math.length(((float3)src.CreatureBounds.size).xz));
            dst.HeadPos = src.HeadPos;
            dst.TorchPos = src.TorchPos;
            dst.SpellPos = src.SpellPos;
            dst.HitPos = src.HitPos;
            dst.BaseRadius = src.BaseRadius;
            dst.Height = src.Height;
            dst.DefaultScale = src.DefaultScale;
            dst.CreatureBounds = src.CreatureBounds;
        }

        public void ConstructMusic(BlobBuilder builder, ref MusicData dst, ref MusicDataV0 src)
        {
            // Tags are read into managed strings because MusicData.Construct takes a string array.
            var tags = new string[src.Tags.Length];
            for (int i = 0; i < tags.Length; i++)
                tags[i] = src.Tags[i].GetString();
            FindAsset(ref src.Address, out string bundleId, out string assetName);
            // Kind is cast from the pack's value to MusicData.MusicKind by its numeric value.
            MusicData.Construct(builder, ref dst, _packId, src.Id.Value, src.Name.GetString() ?? "", src.Description.GetString() ?? "",
                tags, bundleId, assetName, (MusicData.MusicKind)src.Kind);
        }

        /// <summary>
        /// Fills the browsing fields from the db entry whose id matches. The group tag pointer is
        /// allocated first in both branches; when there is no entry, its fields are never written
        /// here.
        /// </summary>
        private void ConstructEntry(BlobBuilder builder, ContentGuid id, ref BlobString description, ref BlobString group,
            ref BlobPtr<DbGroupTag.Packed> groupTag, ref BlobArray<BlobString> tags, out bool isDeprecated)
        {
            ref var packedGroupTag = ref builder.Allocate(ref groupTag);
            if (!_entryIndices.TryGetValue(id, out int e))
            {
                builder.AllocateString(ref description, "");
                builder.AllocateString(ref group, "");
                builder.ConstructStringArray(ref tags, System.Array.Empty<string>());
                isDeprecated = false;
                return;
            }
            // e is the row of this id, and the same row is read from Descriptions, Groups,
            // GroupTags, TagSets and States.
            ref var entries = ref _pack.DbEntries.GetValue();
            builder.AllocateString(ref description, entries.Descriptions[e].GetString() ?? "");
            builder.AllocateString(ref group, entries.Groups[e].GetString() ?? "");
            packedGroupTag.Order = entries.GroupTags[e].Order;
            builder.AllocateString(ref packedGroupTag.Name, entries.GroupTags[e].Name.GetString());
            ref var tagSet = ref entries.TagSets[e];
            var tagStrings = new string[tagSet.Length];
            for (int i = 0; i < tagStrings.Length; i++)
                tagStrings[i] = tagSet[i].GetString();
            builder.ConstructStringArray(ref tags, tagStrings);
            // Only the Deprecated state sets the flag; every other state counts as not deprecated.
            isDeprecated = entries.States[e] == ContentState.Deprecated;
        }

        /// <summary>
        /// The placement (position, rotation, scale) is copied as is, and the address becomes a
        /// bundle and asset name. Packing it with _packId ties the loader data to this pack.
        /// </summary>
        private void ConstructLoaderData(BlobBuilder builder, ref AssetLoaderData.Packed dst, ref ContentLoaderData.Packed src)
        {
            FindAsset(ref src.Address, out string bundleId, out string assetName);
            new AssetLoaderData
            {
                path = bundleId,
                assetName = assetName,
                position = src.Position,
                rotation = src.Rotation,
                scale = src.Scale,
            }.Pack(builder, _packId, ref dst);
        }

        /// <summary>
        /// Both names start empty. They are filled only when the address is a content id that the
        /// table of contents lists. For example, an id at row 4 takes BundlePaths[4] and
        /// AssetPaths[4]; any other address leaves both empty.
        /// </summary>
        private void FindAsset(ref ContentAddress.Packed address, out string bundleId, out string assetName)
        {
            bundleId = "";
            assetName = "";
            if (address.TryGetAsContentId(out var contentId) && _tocIndices.TryGetValue(contentId, out int t))
            {
                ref var toc = ref _pack.TableOfContents.GetValue();
                bundleId = toc.BundlePaths[t].GetString();
                assetName = toc.AssetPaths[t].GetString();
            }
        }

        /// <summary>
        /// The script with its bytecode and menus copied into the runtime blob.
        /// </summary>
        private static void ConstructScript(BlobBuilder builder, ref StateMachineScript dst, ref StateMachineScript src)
        {
            // Assigning Compiled copies its plain fields. Instructions is then allocated afresh in
            // this builder and filled, since a blob array's elements live outside the struct that
            // holds it.
            dst.Compiled = src.Compiled;
            var instructions = builder.Allocate(ref dst.Compiled.Instructions, src.Compiled.Instructions.Length);
            for (int i = 0; i < instructions.Length; i++)
                instructions[i] = src.Compiled.Instructions[i];
            dst.ScriptHash = src.ScriptHash;

            var menus = builder.Allocate(ref dst.Menus, src.Menus.Length);
            for (int m = 0; m < menus.Length; m++)
            {
                ref var srcEntries = ref src.Menus[m].Entries;
                // Each menu entry's flags are copied directly, and its six strings are allocated
                // again in the new blob.
                var entries = builder.Allocate(ref menus[m].Entries, srcEntries.Length);
                for (int i = 0; i < entries.Length; i++)
                {
                    ref var entry = ref entries[i];
                    ref var srcEntry = ref srcEntries[i];
                    entry.Kind = srcEntry.Kind;
                    entry.GmRequestId = srcEntry.GmRequestId;
                    entry.RequiresGmApproval = srcEntry.RequiresGmApproval;
                    builder.AllocateString(ref entry.Name, srcEntry.Name.GetString());
                    builder.AllocateString(ref entry.Icon, srcEntry.Icon.GetString());
                    builder.AllocateString(ref entry.RequestTitle, srcEntry.RequestTitle.GetString());
                    builder.AllocateString(ref entry.RequestMessage, srcEntry.RequestMessage.GetString());
                    builder.AllocateString(ref entry.ApproveButtonText, srcEntry.ApproveButtonText.GetString());
                    builder.AllocateString(ref entry.RejectButtonText, srcEntry.RejectButtonText.GetString());
                }
            }
        }
    }
}
