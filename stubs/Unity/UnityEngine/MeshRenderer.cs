// Stand-in for UnityEngine.MeshRenderer (engine rendering): plain, it draws nothing; its settings live on Renderer.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
