// Stand-in for UnityEngine.GUIContent (IMGUI): plain; keeps its text, image and tooltip.
namespace UnityEngine
{
    public class GUIContent
    {
        public string text { get; set; } = "";
        public Texture image { get; set; }
        public string tooltip { get; set; } = "";

        public GUIContent(string text)
        {
            this.text = text;
        }

        public GUIContent(string text, string tooltip)
        {
            this.text = text;
            this.tooltip = tooltip;
        }

        public GUIContent(string text, Texture image)
        {
            this.text = text;
            this.image = image;
        }

        public GUIContent(Texture image)
        {
            this.image = image;
        }

        public override string ToString() => text;
    }
}
