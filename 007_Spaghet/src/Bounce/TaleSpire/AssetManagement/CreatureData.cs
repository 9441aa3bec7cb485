using Unity.Assertions;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace Bounce.TaleSpire.AssetManagement
{
    /// <summary>
    /// Vertical cylinder standing on BottomCenter and reaching up by Height.
    /// </summary>
    public readonly struct CreatureCylinderBounds
    {
        public readonly float3 BottomCenter;
        public readonly float Height;
        public readonly float Radius;

        public CreatureCylinderBounds(float3 bottomCenter, float height, float radius)
        {
            BottomCenter = bottomCenter;
            Height = height;
            Radius = radius;
        }

        public override string ToString()
        {
            return $"{nameof(CreatureCylinderBounds)}{{ " +
                   $"{nameof(BottomCenter)}={BottomCenter}, " +
                   $"{nameof(Height)}={Height}, " +
                   $"{nameof(Radius)}={Radius} }}";
        }
    }

/// <summary>
/// This mirrors CreatureData in TaleSpire.Assets project
/// </summary>
public struct CreatureData
{
    public Unmanaged.NGuid Id;
    public BlobString Name;
    public BlobString Description;
    public BlobString Group;
    /// <summary>
    /// Stored by blob pointer, so it must be allocated by the same builder that builds this struct.
    /// </summary>
    public BlobPtr<DbGroupTag.Packed> GroupTag;

    public BlobArray<BlobString> Tags;

    public bool IsGmOnly;
    public bool IsDeprecated;

    /// <summary>
    /// The base and the model are loaded separately, each with its own bundle, name and transform.
    /// </summary>
    public BlobPtr<AssetLoaderData.Packed> BaseAsset;
    public BlobPtr<AssetLoaderData.Packed> ModelAsset;

    // These bounds are in the creature's model space 
    // Note that these bottom centers are positioned such that the visible creature should NOT be lifted up off the floor
    public CreatureCylinderBounds BaseCylinderBounds;
    /// <summary>
    /// Compare to the base bounds; both are in model space, so they can be checked against each
    /// other directly.
    /// </summary>
    public CreatureCylinderBounds ModelCylinderBounds;
        
    // These transforms are relative to the creature model's result (which is the Creature Bounds Y=0 point)
    public float3 HeadPos;
    public float3 TorchPos; // the torch is the one held by hand (right-hand specifically)
    public float3 SpellPos;
    public float3 HitPos;

    /// <summary>
    /// Scalar size values kept alongside the cylinder bounds; keep them consistent when either
    /// changes.
    /// </summary>
    public float BaseRadius;
    public float Height;

    public float DefaultScale;

    public Bounds CreatureBounds;

    /// <summary>
    /// Index into the pack's Atlases array, with the region giving the icon's area in that atlas.
    /// </summary>
    public int IconAtlasIndex;
    public Rect IconAtlasRegion;
}
}
