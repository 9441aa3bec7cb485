// Stand-in for NewSceneMode (editor API): whether a new scene replaces the open ones, plain enum.
namespace UnityEditor.SceneManagement
{
    public enum NewSceneMode
    {
        Single,
        Additive,
    }
}
