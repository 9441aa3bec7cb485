// The UI scene's overlays (see UiScene.cs): the exit menu (its canvas, faded in and out by its tweener, and its
// buttons) and the display items the GUIManager shows the override and loading texts in.
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneBuild;

namespace Start
{
    public static partial class UiScene
    {
        /// <summary>
        /// The exit menu (Escape on the default tool): on a canvas of its own, which its tweener turns off as it fades
        /// out (closed when the scene loads) and on as it fades in, the open state the menu reads; its buttons go back
        /// to the main menu and quit.
        /// </summary>
        static void ExitMenu(GUIExitMenu menu)
        {
            GameObject go = menu.gameObject;
            var tweener = Field<RectTransformTweener>(menu, "_tweener");
            Set(tweener, "_canvas", go.AddComponent<Canvas>());
            Set(tweener, "_canvasGroup", go.AddComponent<CanvasGroup>());
            Set(tweener, "_tweenOpacity", true);
            Set(tweener, "_opacityStart", 1f);
            Set(tweener, "_opacityEnd", 0f);
            Set(tweener, "_opacityCurve", new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)));
            Add<Button>("MainMenu", go.transform).onClick.AddListener(menu.GoBackToMainMenu);
            Add<Button>("Quit", go.transform).onClick.AddListener(menu.QuitGame);
        }

        /// <summary>
        /// A display item of the GUIManager with the given flags of GUIDisplayItem set (the others as the class has them):
        /// its tweener caller shows and hides the content it returns (hidden until the item is first shown).
        /// </summary>
        static Transform Shown(string name, Transform parent, params string[] flags)
        {
            GameObject go = DisplayItem(name, parent, flags);
            GameObject content = UiObject("Content", go.transform);
            content.SetActive(false);
            On<bool>(go.GetComponent<RectTransformTweenerCaller>(), "OnShowChange", content.SetActive);
            return content.transform;
        }

        /// <summary>A display item of the GUIManager with the given flags of GUIDisplayItem set, its tweener and the
        /// tweener's caller, which tells when it shows.</summary>
        static GameObject DisplayItem(string name, Transform parent, params string[] flags)
        {
            GameObject go = UiObject(name, parent, typeof(GUIDisplayItem), typeof(RectTransformTweener), typeof(RectTransformTweenerCaller));
            foreach (string flag in flags) Set(go.GetComponent<GUIDisplayItem>(), flag, true);
            return go;
        }
    }
}
