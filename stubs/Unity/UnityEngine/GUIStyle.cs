// Stand-in for UnityEngine.GUIStyle (IMGUI): plain; keeps its name and text alignment.
namespace UnityEngine
{
    public class GUIStyle
    {
        public string name { get; set; } = "";
        public TextAnchor alignment { get; set; }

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
