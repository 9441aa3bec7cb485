using BSR;

/// <summary>
/// Starts a .tsMod file; the packed blob follows it. Version is the header's own version,
/// RootByte where the root value is in the blob, ThirdPartyValue the BounceData.Format of that
/// value, and TypeHash the layout of the type it was written as.
/// </summary>
public readonly struct FileHeader
{
    public readonly uint Version;
    public readonly uint RootByte;
    public readonly uint ThirdPartyValue;
    public readonly TypeHash TypeHash;

    private FileHeader(uint version, uint rootByte, uint thirdPartyValue, TypeHash typeHash)
    {
        Version = version;
        RootByte = rootByte;
        ThirdPartyValue = thirdPartyValue;
        TypeHash = typeHash;
    }

    public static FileHeader Create<T>(uint version, uint rootByte, uint thirdPartyValue) where T : unmanaged =>
        new FileHeader(version, rootByte, thirdPartyValue, TypeHash.CalculateStableTypeHash<T>());
}
