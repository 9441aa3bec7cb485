// Stand-in for UnityEngine.SceneManagement.Scene (engine scenes): a handle to a scene the SceneManager stand-in knows. The stand-in does not track which scene an object is in: the scene that holds the live objects gives their roots.
using System.Collections.Generic;
using UnityEngine.LowLevel;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, bool loaded)
        {
            this.name = name;
            isLoaded = loaded;
            m_Path = "";
        }

        internal string m_Path;

        public string name { get; }

        public bool isLoaded { get; internal set; }

        public string path => m_Path ?? "";

        /// <summary>
        /// A default Scene (what GetSceneByName gives for an unknown name) is not valid.
        /// </summary>
        public bool IsValid() => name != null;

        /// <summary>
        /// The live GameObjects without a parent, in creation order; none for a scene not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            if (isLoaded)
            {
                foreach (GameObject go in PlayerLoop.SceneObjects())
                {
                    if (go != null && go.transform.parent == null)
                        roots.Add(go);
                }
            }

            return roots.ToArray();
        }
    }
}
