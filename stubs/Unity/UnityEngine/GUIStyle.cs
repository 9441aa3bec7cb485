// Stand-in for UnityEngine.GUIStyle (IMGUI): plain; keeps its name, text alignment, background, border and margin.
namespace UnityEngine
{
    public class GUIStyle
    {
        public string name { get; set; } = "";
        public TextAnchor alignment { get; set; }
        public bool stretchWidth { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();

        public static GUIStyle none { get; } = new GUIStyle();

        public GUIStyle()
        {
        }

        GUIStyle(string name)
        {
            this.name = name;
        }

        /// <summary>A style named by a string, e.g. "radio".</summary>
        public static implicit operator GUIStyle(string str) => new GUIStyle(str);
    }
}
