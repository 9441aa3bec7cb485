// Stand-in for UnityEngine.GUIUtility (IMGUI): plain; control ids count up.
namespace UnityEngine
{
    public class GUIUtility
    {
        static int s_NextControlId;

        public static int GetControlID(FocusType focus) => ++s_NextControlId;
    }
}
