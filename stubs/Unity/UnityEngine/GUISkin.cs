// Stand-in for UnityEngine.GUISkin (IMGUI): plain; a set of styles, found by name.
using System;

namespace UnityEngine
{
    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = "label";
        public GUIStyle textField { get; set; } = "textfield";
        public GUIStyle textArea { get; set; } = "textarea";
        public GUIStyle toggle { get; set; } = "toggle";
        public GUIStyle button { get; set; } = "button";
        public GUIStyle box { get; set; } = "box";
        public GUIStyle[] customStyles { get; set; } = Array.Empty<GUIStyle>();

        /// <summary>
        /// Searches customStyles only; Unity also finds the built-in styles.
        /// </summary>
        public GUIStyle FindStyle(string styleName) => Array.Find(customStyles, s => s.name == styleName);
    }
}
