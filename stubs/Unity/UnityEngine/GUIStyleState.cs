// Stand-in for UnityEngine.GUIStyleState (IMGUI): plain; keeps the background and text colour of one state of a style.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }
}
