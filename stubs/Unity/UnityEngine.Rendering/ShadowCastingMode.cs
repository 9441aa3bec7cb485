// Stand-in for UnityEngine.Rendering.ShadowCastingMode (engine rendering): plain enum kept by renderers.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        ShadowsOnly = 3,
    }
}
