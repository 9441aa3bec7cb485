// Stand-in for UnityEngine.GUIUtility (IMGUI): plain; control ids count up; the system clipboard, kept in-process.
namespace UnityEngine
{
    public class GUIUtility
    {
        static int s_NextControlId;

        public static string systemCopyBuffer { get; set; } = "";

        public static int GetControlID(FocusType focus) => ++s_NextControlId;
    }
}
