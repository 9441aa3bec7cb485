// Stand-in for UnityEngine.RenderTextureReadWrite (engine rendering): plain enum.
namespace UnityEngine
{
    public enum RenderTextureReadWrite
    {
        Default = 0,
    }
}
