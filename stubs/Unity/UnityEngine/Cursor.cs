// Stand-in for UnityEngine.Cursor (engine core): the mouse cursor, plain; keeps its lock state, visibility and image.
namespace UnityEngine
{
    public static class Cursor
    {
        internal static Texture2D s_Texture;
        internal static Vector2 s_Hotspot;

        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            s_Texture = texture;
            s_Hotspot = hotspot;
        }
    }
}
