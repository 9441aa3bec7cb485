// Stand-in for Scene (Unity engine): a loaded scene. The stand-in keeps one scene, which holds every live GameObject; its roots are those without a parent.
using System.Collections.Generic;
using UnityEngine.LowLevel;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal bool m_IsLoaded;
        internal string m_Path;

        public bool isLoaded => m_IsLoaded;

        public string path => m_Path ?? "";

        public GameObject[] GetRootGameObjects()
        {
            var roots = new List<GameObject>();
            if (m_IsLoaded)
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
