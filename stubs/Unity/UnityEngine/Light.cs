// Stand-in for UnityEngine.Light (engine rendering): plain; keeps its type, color and intensity, lights nothing.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }
}
