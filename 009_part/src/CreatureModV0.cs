/*
 * Holds one creature mod in the first record layout: identity and text fields, height and encoded
 * scale, shading, the anchor positions, two capture poses, and pointers to the mesh and textures.
 * Its field order matches CreatureModV2 except for the two tag arrays, which CreatureModV2 adds
 * after Description.
 */
using Bounce.Unmanaged;
using Unity.Mathematics;

/// <summary>
/// Creature mod record of the first format (Format.CreatureMod0), which CreatureEditorWindow
/// upgrades to CreatureModV3 on load: CreatureModV2 before content flags and tags.
/// </summary>
public struct CreatureModV0
{
    public                  ContentGuid                   Id;
    public                  BSR.String                    Name;
    public                  BSR.String                    Description;
    public                  BSR.String                    GroupTag;
    public                  float                         Height;
    public                  byte                          EncodedDefaultScale;
    public                  CreatureModV3.ShaderKind      Shading;
    public                  float3                        HeadPosition;
    public                  float3                        TorchPosition;
    public                  float3                        SpellPosition;
    public                  float3                        HitPosition;
    public                  float3                        ThumbnailCapturePosition;
    /// <summary>
    /// Each capture view is a position plus a rotation, and thumbnail and photo keep separate
    /// pairs.
    /// </summary>
    public                  quaternion                    ThumbnailCaptureRotation;
    public                  float3                        PhotoCapturePosition;
    public                  quaternion                    PhotoCaptureRotation;
    public                  BSR.Ptr<UnMesh>               Mesh;
    public                  BSR.Ptr<UnTex2d>              AlbedoTexture;
    public                  BSR.Ptr<UnTex2d>              NormalTexture;
    public                  BSR.Ptr<UnTex2d>              MetallicAoRoughnessTexture;
    public                  BSR.Ptr<UnTex2d>              ThumbnailTexture;
}
