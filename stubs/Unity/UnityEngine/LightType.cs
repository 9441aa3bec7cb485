// Stand-in for UnityEngine.LightType (engine rendering): plain enum.
namespace UnityEngine
{
    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
    }
}
