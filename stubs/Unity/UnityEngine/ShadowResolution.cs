// Stand-in for UnityEngine.ShadowResolution (engine): plain enum.
namespace UnityEngine
{
    public enum ShadowResolution
    {
        Low,
        Medium,
        High,
        VeryHigh,
    }
}
