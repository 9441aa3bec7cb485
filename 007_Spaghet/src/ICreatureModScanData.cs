/*
 * The members a scanner uses to bounds check a creature mod and read its id, name and thumbnail.
 */
using Bounce.UnsafeViews;

public interface ICreatureModScanData
{
    bool IsInBounds(long startPos, long pastEndPos);
    ContentGuid GetId();
    UnsafeStringView GetNameView();
    string GetNameAsString();
    UnsafeView<UnTex2d> GetThumbnailTextureView();
}
