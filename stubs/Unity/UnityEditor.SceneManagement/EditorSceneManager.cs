// Stand-in for EditorSceneManager (editor API): opens scenes in the editor. Scene files are not written, so opening one in Single mode only gives the stand-in's scene that path, and a new scene clears it; no objects are loaded or unloaded.
using UnityEngine.SceneManagement;

namespace UnityEditor.SceneManagement
{
    public sealed class EditorSceneManager : SceneManager
    {
        public static Scene OpenScene(string scenePath, OpenSceneMode mode)
        {
            _scenes[0].Path = scenePath;
            return GetSceneAt(0);
        }

        /// <summary>
        /// Nothing is saved, so there is nothing to mark; true, as the editor answers for a valid scene.
        /// </summary>
        public static bool MarkSceneDirty(Scene scene) => true;

        public static Scene NewScene(NewSceneSetup setup, NewSceneMode mode)
        {
            _scenes[0].Path = "";
            return GetSceneAt(0);
        }
    }
}
