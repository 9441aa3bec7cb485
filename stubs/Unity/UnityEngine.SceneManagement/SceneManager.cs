// Stand-in for UnityEngine.SceneManagement.SceneManager (engine scenes): the scenes it holds, looked up by name or index. It starts with the one loaded scene that holds the live objects; loading a scene by name adds a loaded scene of that name (Single drops the others), unloading drops it, one scene is the active one.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        internal static readonly List<Scene> _scenes = new List<Scene> { new Scene("", true) };

        public static int sceneCount => _scenes.Count;

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= _scenes.Count)
                throw new ArgumentException("Invalid scene index " + index);
            return _scenes[index];
        }

        /// <summary>
        /// Gives an invalid Scene when no scene of that name is held.
        /// </summary>
        public static Scene GetSceneByName(string name)
        {
            for (int i = 0; i < _scenes.Count; i++)
            {
                if (_scenes[i].name == name)
                    return _scenes[i];
            }

            return default;
        }

        static int s_Active;

        public static Scene GetActiveScene() => _scenes.Count > 0 ? _scenes[Math.Min(s_Active, _scenes.Count - 1)] : default;

        /// <summary>False for a scene not held or not loaded.</summary>
        public static bool SetActiveScene(Scene scene)
        {
            int index = _scenes.FindIndex(s => s.name == scene.name);
            if (index < 0 || !_scenes[index].isLoaded) return false;
            s_Active = index;
            return true;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                _scenes.Clear();
                s_Active = 0;
            }
            _scenes.Add(new Scene(sceneName, true));
        }

        /// <summary>Null for a scene not held.</summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            int index = _scenes.FindIndex(s => s.name == scene.name);
            if (index < 0) return null;
            _scenes.RemoveAt(index);
            if (s_Active > index || s_Active >= _scenes.Count) s_Active = Math.Max(0, s_Active - 1);
            return new AsyncOperation { isDone = true };
        }
    }
}
