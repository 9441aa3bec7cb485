// Stand-in for UnityEngine.Event (IMGUI): plain; the event of the GUI pass. The IMGUI stand-ins run repaint passes, so no mouse event comes.
namespace UnityEngine
{
    public class Event
    {
        public static Event current { get; } = new Event();

        public EventType type { get; set; } = EventType.Repaint;
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseDrag;
        public int button { get; set; }
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
    }
}
