// Stand-in for UnityEngine.Light (engine rendering): plain, it lights nothing and keeps the values set on it.
namespace UnityEngine
{
    public class Light : Behaviour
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
