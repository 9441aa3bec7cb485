// Stand-in for UnityEditor.EditorGUIUtility (editor API): plain; the editor's default line height and label width, and a wide inspector.
namespace UnityEditor
{
    public class EditorGUIUtility
    {
        public static float singleLineHeight => 18f;

        public static float labelWidth { get; set; } = 150f;

        public static bool wideMode { get; set; } = true;
    }
}
