// Stand-in for UnityEngine.GUIUtility (IMGUI): the system clipboard, kept in-process.
namespace UnityEngine
{
    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
