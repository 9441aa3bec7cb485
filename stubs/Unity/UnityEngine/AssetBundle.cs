// Stand-in for UnityEngine.AssetBundle (engine asset bundles): plain; prefabs are not written, so a
// bundle file here is a text file naming the bundle's assets, one a line, and loading one of them
// gives a blank prefab (a GameObject outside the scene), or a blank object of the asked type, of that
// name, the same object each time.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly HashSet<string> m_AssetNames = new HashSet<string>();
        readonly Dictionary<(string, Type), Object> m_Loaded = new Dictionary<(string, Type), Object>();

        /// <summary>A file that cannot be read gives a request whose assetBundle is null.</summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            if (File.Exists(path))
            {
                var bundle = new AssetBundle { name = Path.GetFileName(path) };
                foreach (string line in File.ReadAllLines(path))
                {
                    string assetName = line.Trim();
                    if (assetName.Length != 0) bundle.m_AssetNames.Add(assetName);
                }
                request.assetBundle = bundle;
            }
            request.isDone = true;
            return request;
        }

        public string[] GetAllAssetNames()
        {
            var names = new string[m_AssetNames.Count];
            m_AssetNames.CopyTo(names);
            return names;
        }

        /// <summary>Forgets the loaded assets; with true they are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object asset in m_Loaded.Values) DestroyImmediate(asset);
            m_Loaded.Clear();
            m_AssetNames.Clear();
        }

        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(GameObject));

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));

        AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var request = new AssetBundleRequest();
            if (m_AssetNames.Contains(name))
            {
                if (!m_Loaded.TryGetValue((name, type), out Object asset))
                {
                    asset = BlankObjects.Create(type, name, true);
                    m_Loaded[(name, type)] = asset;
                }
                request.asset = asset;
            }
            request.isDone = true;
            return request;
        }
    }
}
