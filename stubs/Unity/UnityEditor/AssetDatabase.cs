// Stand-in for AssetDatabase (editor API): an in-memory asset database. Assets created in it get a path and a GUID and are found again by type ("t:Name") and name filters.
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        static readonly object s_Lock = new object();
        static readonly Dictionary<string, Object> s_AssetsByPath = new Dictionary<string, Object>();
        static readonly Dictionary<string, string> s_PathByGuid = new Dictionary<string, string>();
        static readonly List<string> s_Guids = new List<string>();

        public static void CreateAsset(Object asset, string path)
        {
            lock (s_Lock)
            {
                if (!s_AssetsByPath.ContainsKey(path))
                {
                    string guid = Guid.NewGuid().ToString("N");
                    s_PathByGuid[guid] = path;
                    s_Guids.Add(guid);
                }

                s_AssetsByPath[path] = asset;
                int slash = path.LastIndexOf('/');
                int dot = path.LastIndexOf('.');
                asset.name = dot > slash ? path.Substring(slash + 1, dot - slash - 1) : path.Substring(slash + 1);
            }
        }

        public static bool DeleteAsset(string path)
        {
            lock (s_Lock)
            {
                if (!s_AssetsByPath.Remove(path))
                    return false;
                string guid = s_Guids.Find(g => s_PathByGuid[g] == path);
                s_Guids.Remove(guid);
                s_PathByGuid.Remove(guid);
                return true;
            }
        }

        /// <summary>
        /// GUIDs of the assets matching every term of the filter: "t:Type" matches the asset's type or a
        /// base type by name (case-insensitive, "t:prefab" for GameObjects); other words match the name.
        /// </summary>
        public static string[] FindAssets(string filter)
        {
            var found = new List<string>();
            string[] terms = filter.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            lock (s_Lock)
            {
                foreach (string guid in s_Guids)
                {
                    Object asset = s_AssetsByPath[s_PathByGuid[guid]];
                    if (Array.TrueForAll(terms, term => Matches(asset, term)))
                        found.Add(guid);
                }
            }

            return found.ToArray();
        }

        static bool Matches(Object asset, string term)
        {
            if (!term.StartsWith("t:", StringComparison.OrdinalIgnoreCase))
                return asset.name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;

            string typeName = term.Substring(2);
            if (string.Equals(typeName, "prefab", StringComparison.OrdinalIgnoreCase))
                return asset is UnityEngine.GameObject;
            for (Type type = asset.GetType(); type != null; type = type.BaseType)
            {
                if (string.Equals(type.Name, typeName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        public static string GUIDToAssetPath(string guid)
        {
            lock (s_Lock)
                return s_PathByGuid.TryGetValue(guid, out string path) ? path : "";
        }

        public static T LoadAssetAtPath<T>(string assetPath) where T : Object
        {
            lock (s_Lock)
                return s_AssetsByPath.TryGetValue(assetPath, out Object asset) ? asset as T : null;
        }
    }
}
