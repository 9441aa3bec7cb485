// Stand-in for NewSceneSetup (editor API): what a new scene starts with, plain enum.
namespace UnityEditor.SceneManagement
{
    public enum NewSceneSetup
    {
        EmptyScene,
        DefaultGameObjects,
    }
}
