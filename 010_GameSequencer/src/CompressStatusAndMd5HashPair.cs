/*
 * Immutable pair holding an integer status code together with an MD5 hash value.
 */
using Bounce.Unmanaged;

public struct CompressStatusAndMd5HashPair
{
    public readonly int StatusCode;
    public readonly MD5 Md5Hash;

    public CompressStatusAndMd5HashPair(int statusCode, MD5 hash)
    {
        StatusCode = statusCode;
        Md5Hash = hash;
    }
}
