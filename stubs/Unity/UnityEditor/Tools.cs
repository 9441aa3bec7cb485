// Stand-in for UnityEditor.Tools (editor API): plain; keeps the layer mask the scene view shows (all layers at first) and the tool picked.
namespace UnityEditor
{
    public sealed class Tools
    {
        public static int visibleLayers { get; set; } = -1;

        public static Tool current { get; set; } = Tool.Move;
    }
}
