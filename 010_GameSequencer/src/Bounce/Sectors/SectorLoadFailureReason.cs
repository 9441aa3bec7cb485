/*
 * Reasons a sector load can fail; None is zero, the default.
 */
namespace Bounce.Sectors
{
    public enum SectorLoadFailureReason
    {
        None,
        DownloadFailure,
        ReadFailure,
        DecompressFailure,
        DeserializeFailure
    }
}
