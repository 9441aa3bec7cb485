// Stand-in for UnityEngine.RenderTextureFormat (engine rendering): plain enum.
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
    }
}
