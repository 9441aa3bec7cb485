// Stand-in for UnityEngine.GUILayoutUtility (IMGUI): plain; a rect reserved in the layout has the smallest size asked for.
namespace UnityEngine
{
    public class GUILayoutUtility
    {
        public static Rect GetRect(float minWidth, float maxWidth, float minHeight, float maxHeight, params GUILayoutOption[] options)
            => new Rect(0, 0, minWidth, minHeight);
    }
}
