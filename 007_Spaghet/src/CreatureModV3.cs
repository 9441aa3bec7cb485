/*
 * Describes the stored form of a creature mod: id, name, description, tags, questionnaire data,
 * height, default scale, shading kind, anchor points, capture poses, and BSR pointers to a mesh
 * and textures. The default scale is packed into one byte in quarter steps. The
 * ICreatureModScanData members let scanning code check that the data lies inside a given range and
 * read the id, the name and the thumbnail view.
 */
using JalreLor;
using Bounce.Unmanaged;
using Bounce.UnsafeViews;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;

public struct CreatureModV3 : ICreatureModScanData
{
    public enum ShaderKind : byte
    {
        Invalid,
        StandardWithPaint,
        StandardNoPaint,
    }
    
    public                  ContentGuid                   Id;
    public                  BSR.String                    Name;
    public                  BSR.String                    Description;
    public                  BSR.Array<NGuid>              TsContentFlags;
    public                  BSR.Array<NGuid>              TsTags;
    public                  BSR.Array<CustomTagV3>        CustomTags;
    public                  BSR.String                    GroupTag;
    public                  BSR.Array<BSR.Array<NGuid>>   QuestionnaireAnswers;
    public                  BSR.Array<NGuid>              QuestionnaireManualTags;
    public                  BSR.Array<NGuid>              QuestionnaireExcludedTags;
    public                  float                         Height;
    /// <summary>
    /// Holds the output of EncodeScale; read it back with DecodeScale.
    /// </summary>
    public                  byte                          EncodedDefaultScale;
    public                  ShaderKind                    Shading;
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
    
    public const string FILE_EXTENSION_WITHOUT_DOT = "tsMod";
    public const string FILE_EXTENSION = ".tsMod";
    /// <summary>
    /// Four steps per unit, so scales are stored to the nearest quarter.
    /// </summary>
    private const int SCALE_MULTIPLIER = 4;
    private const int BITS_PER_SCALE = 6;
    private const float SCALE_DIVIDER = 1f / SCALE_MULTIPLIER;
    private const float MAX_SCALE = 16f;
    /// <summary>
    /// Clamps to 0..16, multiplies by 4 and rounds, so the largest code is 64. For example, 1.3
    /// becomes 5.2 and rounds to 5, 20 clamps to 16 and gives 64, and -2 gives 0.
    /// </summary>
    public static byte EncodeScale(float value) => (byte) math.round(math.clamp(value, 0, MAX_SCALE) * SCALE_MULTIPLIER);
    /// <summary>
    /// Multiplies by 0.25, so code 5 decodes to 1.25.
    /// </summary>
    public static float DecodeScale(byte value) => value * SCALE_DIVIDER;
    
    /// <summary>
    /// Returns true only when the name, the description and each referenced mesh and texture fall
    /// between startPos and pastEndPos. Pointers are checked recursively, and the checks stop at
    /// the first failure.
    /// </summary>
    public bool IsInBounds(long startPos, long pastEndPos)
    {
        return Name.IsInBounds(startPos, pastEndPos)
            && Description.IsInBounds(startPos, pastEndPos)
            && Mesh.IsInBoundsRecursive(startPos, pastEndPos)
            && AlbedoTexture.IsInBoundsRecursive(startPos, pastEndPos)
            && NormalTexture.IsInBoundsRecursive(startPos, pastEndPos)
            && MetallicAoRoughnessTexture.IsInBoundsRecursive(startPos, pastEndPos)
            && ThumbnailTexture.IsInBoundsRecursive(startPos, pastEndPos);
    }
    
    public ContentGuid GetId() => Id;
    
    public UnsafeStringView GetNameView() => Name.AsUnsafeView();
    
    /// <summary>
    /// Builds a managed string, unlike GetNameView, which returns a view over the stored bytes.
    /// </summary>
    public string GetNameAsString() => Name.GetString();
    
    public UnsafeView<UnTex2d> GetThumbnailTextureView() => ThumbnailTexture.TakeView();
}
