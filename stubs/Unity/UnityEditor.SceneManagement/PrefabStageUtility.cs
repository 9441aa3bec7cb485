// Stand-in for UnityEditor.SceneManagement.PrefabStageUtility (editor API): no prefab is ever open in prefab mode, so there is no current stage.
namespace UnityEditor.SceneManagement
{
    public static class PrefabStageUtility
    {
        public static PrefabStage GetCurrentPrefabStage() => null;
    }
}
