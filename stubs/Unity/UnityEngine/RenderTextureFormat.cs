// Stand-in for UnityEngine.RenderTextureFormat (engine rendering): plain enum.
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        Default = 7,
        DefaultHDR = 9,
        RGFloat = 12,
    }
}
