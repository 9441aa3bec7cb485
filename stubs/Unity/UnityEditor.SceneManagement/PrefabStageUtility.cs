// Stand-in for UnityEditor.SceneManagement.PrefabStageUtility (editor API): no prefab is ever open in prefab mode, so no object is in a stage.
namespace UnityEditor.SceneManagement
{
    public static class PrefabStageUtility
    {
        public static PrefabStage GetCurrentPrefabStage() => null;

        public static PrefabStage GetPrefabStage(UnityEngine.GameObject gameObject) => null;
    }
}
