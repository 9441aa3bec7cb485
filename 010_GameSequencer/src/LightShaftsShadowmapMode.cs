/// <summary>
/// Two shadowmap modes for light shafts: dynamic (0) and static (1).
/// </summary>
public enum LightShaftsShadowmapMode
{
    Dynamic = 0,
    Static = 1,
}
