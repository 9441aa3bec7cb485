// Stand-in for SceneManager (Unity engine): the loaded scenes; the stand-in has the one scene that holds every live GameObject.
using System;

namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        /// <summary>Path of the one scene, as the editor last opened it.</summary>
        internal static string s_ScenePath = "";

        public static int sceneCount => 1;

        public static Scene GetSceneAt(int index)
        {
            if (index != 0)
                throw new ArgumentException("Invalid scene index " + index);
            return new Scene { m_IsLoaded = true, m_Path = s_ScenePath };
        }
    }
}
