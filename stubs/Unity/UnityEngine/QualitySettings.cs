// Stand-in for UnityEngine.QualitySettings (engine): plain, keeps values.
namespace UnityEngine
{
    /// <summary>
    /// Values start at zero here, not at the active quality level's settings as in Unity.
    /// </summary>
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
        public static int masterTextureLimit { get; set; }
        public static float shadowDistance { get; set; }
        public static ShadowProjection shadowProjection { get; set; }
        public static ShadowResolution shadowResolution { get; set; }
        public static ShadowQuality shadows { get; set; }
    }
}
