// The UI scene, loaded with the BuilderScene: the in-game GUI managers make themselves on first use
// (SingletonBehaviour); the scene holds the canvas they draw on.
using UnityEngine.UI;

namespace Start
{
    public static class UiScene
    {
        public static void Build() => SceneBuild.UiObject("GUI", null, typeof(UnityEngine.Canvas), typeof(CanvasScaler));
    }
}
