// Stand-in for UnityEngine.SceneManagement.SceneManager (engine scenes): looks up the scenes it holds by name.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly List<Scene> _scenes = new List<Scene>();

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
