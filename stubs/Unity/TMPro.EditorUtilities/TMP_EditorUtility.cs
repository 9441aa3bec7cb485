// Stand-in for TMPro.EditorUtilities.TMP_EditorUtility (TextMeshPro editor): plain; its toggle button records what it shows through GUIDriver.
using UnityEngine;

namespace TMPro.EditorUtilities
{
    public static class TMP_EditorUtility
    {
        public static bool EditorToggle(Rect position, bool value, GUIContent content, GUIStyle style) => GUIDriver.Toggle("Toggle", content?.text, value);
    }
}
