// The UI scene, loaded with the BuilderScene: the in-game GUI managers make themselves on first use
// (SingletonBehaviour); the scene holds the canvas they draw on and the event system the mouse code asks whether the
// pointer is over the UI.
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Start
{
    public static class UiScene
    {
        public static void Build()
        {
            SceneBuild.UiObject("GUI", null, typeof(UnityEngine.Canvas), typeof(CanvasScaler));
            SceneBuild.Object("EventSystem", null, typeof(EventSystem));
        }
    }
}
