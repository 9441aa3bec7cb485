/*
 * Defines the blob records that an asset pack index holds: placeables with their metadata, asset
 * references, colliders, bounds and script data, plus atlases and shared board-asset fields.
 * ConstructDummyPlaceable fills one placeable record in place with fixed names, unit bounds, one
 * empty asset reference and an empty state machine. It allocates each blob pointer and array it
 * sets, so readers can dereference them, and ConstructEmptyScript supplies the script part.
 */
using System;
using System.Linq.Expressions;
using Bounce.BlobAssets;
using Spaghet.Compiler;
using Spaghet.Runtime;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;


namespace Bounce.TaleSpire.AssetManagement
{
    public struct PlaceableData
    {
        public Unmanaged.NGuid Id;
        public BlobString Name;
        public BlobString Description;
        public BlobString Group;
        public BlobPtr<DbGroupTag.Packed> GroupTag;
        public BlobArray<BlobString> Tags;
        public PlaceableKind Kind;
        public bool IsGmOnly;
        public bool IsDeprecated;
        
        public int OrientationOffset;

        public BlobArray<AssetLoaderData.Packed> Assets;
        public BlobArray<Bounds> Colliders;

        public Bounds ColliderBoundsBound;
        public Bounds TotalVisualBounds;
  
        public BlobPtr<StateMachineScript> StateMachineScript;
        public BlobArray<AssetScriptSet> StateToScriptsLookup;
        public BlobArray<AssetScriptIndex> AssetScripts;

        /// <summary>
        /// Reads through the StateMachineScript pointer, so that pointer must already be allocated,
        /// as ConstructEmptyScript does. The result is true when any compiled instructions exist,
        /// or when the starting state code is 65535 even with no instructions.
        /// </summary>
        public bool HasScript =>
            StateMachineScript.Value.Compiled.Instructions.Length != 0 || StateMachineScript.Value.Compiled.StartingStateCode == 65535;

        public bool IgnoreStateMachineAndAlwaysRunAllAssetScripts =>
            StateMachineScript.Value.IgnoreAndAlwaysRunAllAssetScripts;

        public int IconAtlasIndex;
        public Rect IconAtlasRegion;

        public PlaceableCollidersIndex ColliderIndex;

        public AssetCollidersIndex AssetCollidersIndex;

        public static void ConstructDummyPlaceable(BlobBuilder builder, ref PlaceableData placeable, Unmanaged.NGuid id)
        {
            placeable.Id = id;

            placeable.IsGmOnly = false;
            placeable.IsDeprecated = false;

            builder.AllocateString(ref placeable.Name, "Dummy Object");
            builder.AllocateString(ref placeable.Description, "Dummy object, used when the specified one can't be found");
            builder.AllocateString(ref placeable.Group, "Dummy");
            // An empty group tag (no name, order 0), so readers of GroupTag find one.
            builder.Allocate(ref placeable.GroupTag);

            // A center of 0.5 with size 1 spans 0 to 1 on each axis, a unit cube with one corner
            // at the origin. The collider bound matches it even though no colliders are allocated.
            placeable.TotalVisualBounds = new Bounds(Vector3.one * .5f, Vector3.one);
            placeable.ColliderBoundsBound = new Bounds(Vector3.one * .5f, Vector3.one);
            
            placeable.ColliderIndex = default;
            builder.Allocate(ref placeable.Colliders, 0);
            
            builder.ConstructStringArray(ref placeable.Tags, Array.Empty<string>());

            // Exactly one asset, packed under the default pack id; its empty path makes HasPath
            // false on the managed side.
            var assets = builder.Allocate(ref placeable.Assets, 1);
            AssetLoaderData.CreateDummy().Pack(builder, default, ref assets[0]);

            builder.Allocate(ref placeable.AssetScripts, 0);
            // False selects the empty compile results, which matches the zero AssetScripts
            // allocated just above.
            ConstructEmptyScript(builder, ref placeable, false);
            
            placeable.IconAtlasIndex = 0;
            placeable.IconAtlasRegion = default;
        }
        
        /// <summary>
        /// Allocates the state machine, then fills its compiled code with a run-all program when
        /// any asset has scripts and with an empty program otherwise, and gives it zero menus.
        /// </summary>
        private static void ConstructEmptyScript(BlobBuilder builder, ref PlaceableData placeable, bool anyAssetsHaveScripts)
        {
            ref var stateMachineScript = ref builder.Allocate(ref placeable.StateMachineScript);
            if (anyAssetsHaveScripts)
            {
                CompileResults.ConstructRunAll(builder, ref stateMachineScript.Compiled);
            }
            else
            {
                CompileResults.ConstructEmpty(builder, ref stateMachineScript.Compiled);
            }
            builder.Allocate(ref stateMachineScript.Menus, 0);
        }
    }

    /// <summary>
    /// This is the one that contains the bundle indexes, filled at bundle load time.
    /// </summary>
    public struct AssetPackIndex
    {
        /// <summary>
        /// One array per asset kind, and each element is a full record such as PlaceableData.
        /// </summary>
        public BlobArray<PlaceableData> Placeables;
        public BlobArray<CreatureData> Creatures;
        public BlobArray<Atlas> Atlases;
        public BlobArray<MusicData> Music;


    }

    public struct Atlas
    {
        public BlobString LocalPath;
        public int2 Size;
    }

    /// <summary>
    /// Stuff available for all board assets (placeables, creatures, etc.)
    /// </summary>
    public struct BoardAssetDataCommon
    {
        public Unmanaged.NGuid Id;
        
        public BlobString Name;

        public BlobString Description;
        
        public BlobString Group;

        public BlobArray<BlobString> Tags;
        
        public bool IsGmOnly;
        
        public bool IsDeprecated;
    }
}
