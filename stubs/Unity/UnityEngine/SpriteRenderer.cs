// Stand-in for UnityEngine.SpriteRenderer (engine 2D rendering): plain, keeps values and draws nothing.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
}
