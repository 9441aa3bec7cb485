// Stand-in for UnityEditor.Tools (editor API): plain; keeps the layer mask the scene view shows (all layers at first).
namespace UnityEditor
{
    public sealed class Tools
    {
        public static int visibleLayers { get; set; } = -1;
    }
}
