// Stand-in for UnityEngine.SceneManagement.Scene (engine scenes): a handle to a scene the SceneManager stand-in holds;
// what it answers is the scene's state now, so a copy taken before a load sees it loaded.
using System.Collections.Generic;
using UnityEngine.LowLevel;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        /// <summary>Null for a scene not held.</summary>
        public string name
        {
            get => SceneManager.Find(m_Handle)?.Name;
            set => SceneManager.Find(m_Handle).Name = value;
        }

        public bool isLoaded => SceneManager.Find(m_Handle)?.Loaded ?? false;

        public string path => SceneManager.Find(m_Handle)?.Path ?? "";

        /// <summary>
        /// A default Scene (what GetSceneByName gives for an unknown name) or one unloaded since is not valid.
        /// </summary>
        public bool IsValid() => SceneManager.Find(m_Handle) != null;

        /// <summary>
        /// The scene's live GameObjects without a parent, in creation order; none for a scene not loaded.
        /// </summary>
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            if (isLoaded)
            {
                foreach (GameObject go in PlayerLoop.SceneObjects())
                {
                    if (go != null && go.transform.parent == null && go.m_SceneHandle == m_Handle)
                        roots.Add(go);
                }
            }

            return roots.ToArray();
        }
    }
}
