// Stand-in for UnityEditor.EditorGUIUtility (editor API): plain; the editor's default line height and label width, a wide inspector, and the clipboard (kept in-process).
namespace UnityEditor
{
    public class EditorGUIUtility
    {
        public static float singleLineHeight => 18f;

        public static float labelWidth { get; set; } = 150f;

        public static bool wideMode { get; set; } = true;

        /// <summary>The system clipboard, the same one as GUIUtility's.</summary>
        public static string systemCopyBuffer
        {
            get => UnityEngine.GUIUtility.systemCopyBuffer;
            set => UnityEngine.GUIUtility.systemCopyBuffer = value;
        }
    }
}
