// Stand-in for TMPro.EditorUtilities.TMP_EditorPanelUI (TextMeshPro editor): the stock inspector of a UI text, plain: a text area over the text, which it keeps.
using UnityEditor;

namespace TMPro.EditorUtilities
{
    public class TMP_EditorPanelUI : Editor
    {
        public override void OnInspectorGUI()
        {
            var text = (TMP_Text)target;
            string typed = EditorGUILayout.TextArea(text.text);
            if (typed != text.text)
                text.text = typed;
        }
    }
}
