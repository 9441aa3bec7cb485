// Stand-in for UnityEngine.EventType (IMGUI): plain enum of the GUI events the parts name.
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseDrag = 3,
        Repaint = 7,
    }
}
