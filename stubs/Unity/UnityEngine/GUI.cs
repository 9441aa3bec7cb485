// Stand-in for UnityEngine.GUI (IMGUI): plain; keeps the enabled and changed state, the tint and the focused control, and a button is pressed when GUIDriver clicks it.
namespace UnityEngine
{
    public class GUI
    {
        public static bool enabled { get; set; } = true;

        /// <summary>Set when a control's value was changed by the user during this pass.</summary>
        public static bool changed { get; set; }

        public static Color color { get; set; } = Color.white;

        /// <summary>Stand-in only: the control that has the keyboard focus (null for none).</summary>
        public static string focusedControl { get; private set; }

        public static void FocusControl(string name) => focusedControl = name;

        public static void Box(Rect position, string text, GUIStyle style) => GUIDriver.Show("Box " + text);

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect)
            => GUIDriver.Show("Texture " + GUIDriver.Text(image));

        public static bool Button(Rect position, string text) => GUIDriver.Button("Button", text);
    }
}
