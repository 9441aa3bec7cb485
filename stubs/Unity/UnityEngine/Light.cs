// Stand-in for UnityEngine.Light (engine rendering): plain; keeps its type, color, intensity, range, spot angles, cookie and baking output, lights nothing.
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float innerSpotAngle { get; set; }
        public Texture cookie { get; set; }
        public float cookieSize { get; set; } = 10f;
        public LightBakingOutput bakingOutput { get; set; }
    }
}
