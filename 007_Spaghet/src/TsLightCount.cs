/// <summary>
/// Light prototype index paired with a count; the + operator returns a new value with the count
/// increased and the same index.
/// </summary>
public struct TsLightCount
{
    public int LightPrototypeIndex;
    public readonly int Count;

    public TsLightCount(int lightPrototypeIndex, int count)
    {
        LightPrototypeIndex = lightPrototypeIndex;
        Count               = count;
    }

    public static TsLightCount operator +(TsLightCount orig, int val)
    {
        // Count is readonly, so adding builds a new struct rather than changing the original.
        return new TsLightCount(orig.LightPrototypeIndex, orig.Count + val);
    }
}
