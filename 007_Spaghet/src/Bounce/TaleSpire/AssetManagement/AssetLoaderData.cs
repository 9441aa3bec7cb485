/*
 * Describes one asset reference as a bundle path, an asset name and a transform, in serializable
 * managed form. Pack copies it into a Packed struct inside a blob being built, and Packed then
 * derives string keys from the stored ids.
 */
using System.IO;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace Bounce.TaleSpire.AssetManagement
{
    [System.Serializable]
    public class AssetLoaderData
    {
        public string path;
        public string assetName;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;

        /// <summary>
        /// Whitespace-only paths count as absent, so the record from CreateDummy reports false.
        /// </summary>
        public bool HasPath => !string.IsNullOrWhiteSpace(path);


        public static AssetLoaderData CreateDummy()
        {
            return new AssetLoaderData
            {
                path = "",
                assetName = "",
                position = Vector3.zero,
                rotation = Quaternion.identity,
                scale = Vector3.one
            };
        }

        /// <summary>
        /// The packed ref must lie inside the blob that builder is building, since AllocateString
        /// stores its strings relative to that blob.
        /// </summary>
        public void Pack(BlobBuilder builder, Unmanaged.NGuid assetPackId, ref Packed packed)
        {
            packed.AssetPackId = assetPackId;
            builder.AllocateString(ref packed.BundleId, path);
            builder.AllocateString(ref packed.AssetId, assetName);
            packed.Position = position;
            packed.Rotation = rotation;
            packed.Scale = scale;
        }

        public struct Packed
        {
            public Unmanaged.NGuid AssetPackId;
            public BlobString BundleId;
            public BlobString AssetId;
            public float3 Position;
            public quaternion Rotation;
            public float3 Scale;

            public string GenBundleKey()
            {
                return Path.Combine(AssetPackId.ToString(), "Assets", BundleId.ToString());
            }
            

            public string GenFullyQualifiedId()
            {
                return CreateFullyQualifiedId(AssetPackId, BundleId.ToString(), AssetId.ToString());
            }

            public static string CreateFullyQualifiedId(Unmanaged.NGuid assetPackId, string bundleId, string assetId )
            {
                // The parts join with no separator, so bundle "ab" with asset "c" gives the same
                // text as bundle "a" with asset "bc".
                return $"{assetPackId}{bundleId}{assetId}";
            }
        }

    }
}
