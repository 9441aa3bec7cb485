// Stand-in for UnityEngine.ShadowProjection (engine): plain enum.
namespace UnityEngine
{
    public enum ShadowProjection
    {
        CloseFit,
        StableFit,
    }
}
