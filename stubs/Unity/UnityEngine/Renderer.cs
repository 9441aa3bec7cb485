// Stand-in for UnityEngine.Renderer (engine rendering): plain, it draws nothing and keeps the world bounds set on it.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public Bounds bounds { get; set; }
        public Material sharedMaterial { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
    }
}
