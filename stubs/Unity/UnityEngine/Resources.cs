// Stand-in for UnityEngine.Resources (engine core): no assets are written, so Load gives a blank object of
// the asked type (see BlankObjects), the same one for each path and type.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        /// <summary>
        /// Without a type, the asset already loaded at the path (by its type) is given; otherwise the asset is taken to
        /// be a prefab (a GameObject).
        /// </summary>
        public static Object Load(string path)
        {
            lock (s_Loaded)
            {
                foreach (var loaded in s_Loaded)
                {
                    if (loaded.Key.Item1 == path && loaded.Value != null && loaded.Key.Item2 != typeof(GameObject))
                        return loaded.Value;
                }
            }
            return Load(path, typeof(GameObject));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            lock (s_Loaded)
            {
                var key = (path, systemTypeInstance);
                if (s_Loaded.TryGetValue(key, out Object loaded) && loaded != null) return loaded;
                string name = path.Substring(path.LastIndexOf('/') + 1);
                loaded = BlankObjects.Create(systemTypeInstance, name, true);
                s_Loaded[key] = loaded;
                return loaded;
            }
        }
    }
}
