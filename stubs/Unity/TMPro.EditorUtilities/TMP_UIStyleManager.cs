// Stand-in for TMPro.EditorUtilities.TMP_UIStyleManager (TextMeshPro editor): plain; the named styles of its alignment buttons.
using UnityEngine;

namespace TMPro.EditorUtilities
{
    public static class TMP_UIStyleManager
    {
        public static GUIStyle alignmentButtonLeft { get; } = "AlignmentButtonLeft";
        public static GUIStyle alignmentButtonMid { get; } = "AlignmentButtonMid";
        public static GUIStyle alignmentButtonRight { get; } = "AlignmentButtonRight";
    }
}
