// Stand-in for UnityEngine.RenderSettings (engine): plain, keeps values.
namespace UnityEngine
{
    /// <summary>
    /// Values start zeroed, not at the scene's lighting settings as in Unity.
    /// </summary>
    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; }
        public static Color ambientLight { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
    }
}
