// Stand-in for UnityEngine.GUILayoutUtility (IMGUI): plain; a rect reserved in the layout has the smallest size asked for.
namespace UnityEngine
{
    public class GUILayoutUtility
    {
        public static Rect GetRect(float minWidth, float maxWidth, float minHeight, float maxHeight, params GUILayoutOption[] options)
            => new Rect(0, 0, minWidth, minHeight);

        /// <summary>No layout width is known, so the rect is 1 wide and as high as the aspect gives.</summary>
        public static Rect GetAspectRect(float aspect) => new Rect(0, 0, 1, 1 / aspect);
    }
}
