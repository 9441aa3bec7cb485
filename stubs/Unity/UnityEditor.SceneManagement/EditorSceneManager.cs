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

        /// <summary>Scene files are not written, so no scene holds changes to save or to ask about: true, go on.</summary>
        public static bool SaveCurrentModifiedScenesIfUserWantsTo() => true;

        public static int loadedSceneCount => _scenes.FindAll(s => s.Loaded).Count;

        /// <summary>The scene's objects go with it; removeScene makes no difference, as no scene list is kept beside the loaded ones.</summary>
        public static bool CloseScene(Scene scene, bool removeScene)
        {
            SceneData data = Find(scene.m_Handle);
            if (data == null) return false;
            Unload(data);
            return true;
        }

        public static Scene NewScene(NewSceneSetup setup, NewSceneMode mode = NewSceneMode.Single)
        {
            _scenes[0].Path = "";
            return GetSceneAt(0);
        }
    }
}
