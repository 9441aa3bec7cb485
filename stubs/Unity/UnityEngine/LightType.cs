// Stand-in for UnityEngine.LightType (engine rendering): plain enum.
namespace UnityEngine
{
    public enum LightType
    {
        Directional = 1,
        Point = 2,
    }
}
