// The UI scene's cutscene shot panel (see UiScene.cs): UI_Cutscene (IInit: set up by the GUIManager, its child; active
// in the scene, so that it has its Animator when a play mode closes it), open in cutscene play mode, with its Animator, the shots' list and pool, the shot item prefab (its thumbnail and selection
// images) and the GM tools (shown to a GM).
using UnityEngine;
using static Start.SceneBuild;

namespace Start
{
    public static partial class UiScene
    {
        static void ShotPanel(Transform parent)
        {
            GameObject panel = UiObject("CutscenePanel", parent, typeof(Animator), typeof(UI_Cutscene));
            var shots = panel.GetComponent<UI_Cutscene>();
            Set(shots, "_camCachePrefab", Prefab<UI_CamCacheItem>("CamCacheItem"));
            Set(shots, "_camCacheParent", UiObject("Shots", panel.transform).transform);
            Set(shots, "_camCachePoolParent", Pool("ShotPool", panel.transform));
            Set(shots, "_GMTools", UiObject("GMTools", panel.transform));
        }
    }
}
