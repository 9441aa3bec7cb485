// Stand-in for UnityEngine.RenderingPath (engine): plain enum.
namespace UnityEngine
{
    public enum RenderingPath
    {
        UsePlayerSettings,
        VertexLit,
        Forward,
        DeferredLighting,
        DeferredShading,
    }
}
