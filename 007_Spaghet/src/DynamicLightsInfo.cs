/// <summary>
/// Read-only record of one dynamic light: its kind, packed color and intensity, range, spot angle,
/// owning sub-asset index and light prototype index. Only LightPrototypeIndex is writable after
/// construction; every other field is fixed by the constructor. Deconstruct lets callers unpack all
/// six values with tuple syntax.
/// </summary>
public struct DynamicLightsInfo
{
    /// <summary>
    /// Not readonly, so a caller can reassign the prototype index after the record is built.
    /// </summary>
    public int LightPrototypeIndex;
    public readonly TsLight.LightKind Kind;
    public readonly TsLight.ColorAndIntensity LightColorAndIntensity;
    public readonly int SubAssetIndex;
    public readonly float Range;
    public readonly float SpotAngle;

    public DynamicLightsInfo(
        int lightPrototypeIndex,
        TsLight.LightKind kind,
        TsLight.ColorAndIntensity lightColorAndIntensity,
        int subAssetIndex,
        float range,
        float spotAngle)
    {
        LightPrototypeIndex    = lightPrototypeIndex;
        Kind                   = kind;
        SubAssetIndex          = subAssetIndex;
        LightColorAndIntensity = lightColorAndIntensity;
        Range                  = range;
        SpotAngle              = spotAngle;
    }

    /// <summary>
    /// The out parameters follow the constructor's parameter order, so a deconstruction reads back
    /// exactly the values passed in.
    /// </summary>
    public void Deconstruct(
        out int lightPrototypeIndex,
        out TsLight.LightKind kind,
        out TsLight.ColorAndIntensity lightColorAndIntensity,
        out int subAssetIndex,
        out float range,
        out float spotAngle)
    {
        lightPrototypeIndex    = LightPrototypeIndex;
        kind                   = Kind;
        subAssetIndex          = SubAssetIndex;
        lightColorAndIntensity = LightColorAndIntensity;
        range                  = Range;
        spotAngle              = SpotAngle;
    }
}
