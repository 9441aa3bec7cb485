// Stand-in for UnityEngine.Canvas (engine core, UI): the root of a UI, plain; keeps its camera, covers the screen, draws nothing.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }

        /// <summary>The screen area the canvas covers: the whole screen.</summary>
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

        public static void ForceUpdateCanvases()
        {
        }
    }
}
