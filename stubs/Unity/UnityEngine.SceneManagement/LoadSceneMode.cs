// Stand-in for UnityEngine.SceneManagement.LoadSceneMode (engine scenes): plain enum.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }
}
