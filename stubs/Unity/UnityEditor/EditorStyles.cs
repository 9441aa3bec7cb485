// Stand-in for UnityEditor.EditorStyles (editor API): plain; the editor's named styles.
using UnityEngine;

namespace UnityEditor
{
    public sealed class EditorStyles
    {
        public static GUIStyle boldLabel { get; } = "BoldLabel";
        public static GUIStyle centeredGreyMiniLabel { get; } = "CenteredGreyMiniLabel";
        public static GUIStyle helpBox { get; } = "HelpBox";
        public static GUIStyle largeLabel { get; } = "LargeLabel";
        public static GUIStyle miniButton { get; } = "MiniButton";
        public static GUIStyle objectFieldThumb { get; } = "ObjectFieldThumb";
        public static GUIStyle wordWrappedMiniLabel { get; } = "WordWrappedMiniLabel";
        public static GUIStyle wordWrappedLabel { get; } = "WordWrappedLabel";
        public static GUIStyle toggle { get; } = "Toggle";
    }
}
