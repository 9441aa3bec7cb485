/*
 * Lays out one music or ambient track as a blob record, which Construct writes in place from plain
 * strings inside a BlobBuilder. PackLoaderData fills the track's single asset reference with a
 * zero position, identity rotation and unit scale.
 */
using System.Linq.Expressions;
using Bounce.BlobAssets;
using Spaghet.Runtime;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;


namespace Bounce.TaleSpire.AssetManagement
{
    public struct MusicData
    {
        /// <summary>
        /// Backed by a byte, so the kind takes one byte in the blob.
        /// </summary>
        public enum MusicKind : byte
        {
            Music,
            Ambient
        }
        
        public Unmanaged.NGuid Id;
        public BlobString Name;
        public BlobString Description;
        public BlobArray<BlobString> Tags;
        public BlobPtr<AssetLoaderData.Packed> BaseAsset;
        public MusicKind Kind;
        
        public static void Construct(
            BlobBuilder builder,
            ref MusicData packed,
            Unmanaged.NGuid assetPackId,
            Unmanaged.NGuid id,
            string name,
            string description,
            string[] tags,
            string bundleId, string assetName,
            MusicKind kind)
        {
            packed.Id = id;
            builder.AllocateString(ref packed.Name, name);
            builder.AllocateString(ref packed.Description, description);
            
            builder.ConstructStringArray(ref packed.Tags, tags);
            
            // Allocate reserves the BaseAsset target inside the blob and returns a ref to it,
            // which PackLoaderData then fills in place.
            PackLoaderData(builder, assetPackId, ref builder.Allocate(ref packed.BaseAsset), bundleId, assetName);

            packed.Kind = kind;
        }

        private static void PackLoaderData(
            BlobBuilder builder, Unmanaged.NGuid assetPackId,
            ref AssetLoaderData.Packed packed,
            string bundleId, string assetName)
        {
            packed.AssetPackId = assetPackId;
            builder.AllocateString(ref packed.BundleId, bundleId);
            builder.AllocateString(ref packed.AssetId, assetName);
            
            packed.Position = default;
            packed.Rotation = quaternion.identity;
            // The scalar 1 converts to float3(1, 1, 1), a uniform unit scale.
            packed.Scale = 1f;
        }
    }
}
