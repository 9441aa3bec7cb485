// Stand-in for OpenSceneMode (editor API): how the editor opens a scene, plain enum.
namespace UnityEditor.SceneManagement
{
    public enum OpenSceneMode
    {
        Single,
        Additive,
        AdditiveWithoutLoading,
    }
}
