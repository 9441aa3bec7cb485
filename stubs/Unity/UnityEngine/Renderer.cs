// Stand-in for UnityEngine.Renderer (engine rendering): plain; its bounds are those it is given (none drawn).
namespace UnityEngine
{
    public class Renderer : Component
    {
        public Bounds bounds { get; set; }
    }
}
