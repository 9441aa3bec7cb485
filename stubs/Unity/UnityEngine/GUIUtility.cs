// Stand-in for UnityEngine.GUIUtility (IMGUI): the system clipboard, kept in-process; control ids count up.
namespace UnityEngine
{
    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";

        static int s_NextControlId;

        public static int GetControlID(FocusType focus) => ++s_NextControlId;
    }
}
