// Stand-in for UnityEngine.GUI (IMGUI): plain; keeps the enabled and changed state, and a button is pressed when GUIDriver clicks it.
namespace UnityEngine
{
    public class GUI
    {
        public static bool enabled { get; set; } = true;

        /// <summary>Set when a control's value was changed by the user during this pass.</summary>
        public static bool changed { get; set; }

        public static bool Button(Rect position, string text) => GUIDriver.Button("Button", text);
    }
}
