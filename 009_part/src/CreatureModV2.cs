/*
 * Holds one creature mod in the second record layout: the CreatureModV0 fields in the same order,
 * plus two NGuid arrays for content flags and tags. The shading field uses
 * CreatureModV3.ShaderKind, so one enum serves every layout.
 */
using Bounce.Unmanaged;
using Unity.Mathematics;

/// <summary>
/// Creature mod record of the older format (Format.CreatureMod2), which CreatureEditorWindow
/// upgrades to CreatureModV3 on load: CreatureModV3 before custom tags and questionnaire answers.
/// </summary>
public struct CreatureModV2
{
    public                  ContentGuid                   Id;
    public                  BSR.String                    Name;
    public                  BSR.String                    Description;
    /// <summary>
    /// These two arrays sit right after Description and are the only fields CreatureModV0 lacks;
    /// each holds NGuid ids rather than texts.
    /// </summary>
    public                  BSR.Array<NGuid>              TsContentFlags;
    public                  BSR.Array<NGuid>              TsTags;
    public                  BSR.String                    GroupTag;
    public                  float                         Height;
    public                  byte                          EncodedDefaultScale;
    public                  CreatureModV3.ShaderKind      Shading;
    public                  float3                        HeadPosition;
    public                  float3                        TorchPosition;
    public                  float3                        SpellPosition;
    public                  float3                        HitPosition;
    public                  float3                        ThumbnailCapturePosition;
    public                  quaternion                    ThumbnailCaptureRotation;
    public                  float3                        PhotoCapturePosition;
    public                  quaternion                    PhotoCaptureRotation;
    public                  BSR.Ptr<UnMesh>               Mesh;
    public                  BSR.Ptr<UnTex2d>              AlbedoTexture;
    public                  BSR.Ptr<UnTex2d>              NormalTexture;
    public                  BSR.Ptr<UnTex2d>              MetallicAoRoughnessTexture;
    public                  BSR.Ptr<UnTex2d>              ThumbnailTexture;
}
