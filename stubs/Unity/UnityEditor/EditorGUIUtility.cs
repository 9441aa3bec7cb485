// Stand-in for UnityEditor.EditorGUIUtility (editor API): plain; the editor's default line height and label width.
namespace UnityEditor
{
    public class EditorGUIUtility
    {
        public static float singleLineHeight => 18f;

        public static float labelWidth { get; set; } = 150f;
    }
}
