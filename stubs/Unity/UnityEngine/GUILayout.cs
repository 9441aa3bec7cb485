// Stand-in for UnityEngine.GUILayout (IMGUI): plain, it draws nothing.
namespace UnityEngine
{
    public class GUILayout
    {
        public static void Label(string text)
        {
        }

        public static string TextArea(string text)
        {
            return text;
        }
    }
}
