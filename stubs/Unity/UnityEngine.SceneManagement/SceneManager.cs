// Stand-in for UnityEngine.SceneManagement.SceneManager (engine scenes): the scenes it holds, looked up by name or index. It starts with the one loaded scene that holds the live objects.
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
    }
}
