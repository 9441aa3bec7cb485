// Stand-in for UnityEngine.ShadowQuality (engine): plain enum.
namespace UnityEngine
{
    public enum ShadowQuality
    {
        Disable,
        HardOnly,
        All,
    }
}
