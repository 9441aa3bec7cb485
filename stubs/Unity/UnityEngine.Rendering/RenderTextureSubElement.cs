// Stand-in for UnityEngine.Rendering.RenderTextureSubElement (engine rendering): plain enum.
namespace UnityEngine.Rendering
{
    public enum RenderTextureSubElement
    {
        Color = 0,
        Depth = 1,
        Default = 3,
    }
}
