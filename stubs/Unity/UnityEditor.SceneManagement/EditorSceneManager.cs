// Stand-in for EditorSceneManager (editor API): opens scenes in the editor. Scene files are not written, so opening one only gives the stand-in's one scene that path; nothing is loaded or unloaded.
using UnityEngine.SceneManagement;

namespace UnityEditor.SceneManagement
{
    public sealed class EditorSceneManager : SceneManager
    {
        public static Scene OpenScene(string scenePath, OpenSceneMode mode)
        {
            s_ScenePath = scenePath;
            return GetSceneAt(0);
        }

        public static Scene NewScene(NewSceneSetup setup, NewSceneMode mode)
        {
            s_ScenePath = "";
            return GetSceneAt(0);
        }
    }
}
