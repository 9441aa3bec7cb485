// Stand-in for UnityEngine.AssetBundle (engine asset bundles): plain; prefabs are not written, so a
// bundle file here is a text file naming the bundle's assets, one a line, and loading one of them
// gives a blank prefab (a GameObject outside the scene), or a blank object of the asked type, of that
// name, the same object each time. After the name a line may give one component of the prefab: its
// type's name and its serialized fields as JSON (read in as JsonUtility reads them), e.g.
// `door TsAssetResources {"LightPrototypes":[]}`; a name on several lines gets each line's component. JSON carries
// no engine-object reference: the fields still null after it get blank objects, as a new component's do (in the
// items of a list too: `"SubAssetRenderInfo":[{}]` is one renderer with a blank mesh and material).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly HashSet<string> m_AssetNames = new HashSet<string>();
        readonly List<(string asset, string type, string json)> m_Components = new List<(string, string, string)>();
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
                    string[] parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0) continue;
                    bundle.m_AssetNames.Add(parts[0]);
                    if (parts.Length > 1) bundle.m_Components.Add((parts[0], parts[1], parts.Length > 2 ? parts[2] : "{}"));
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
                    if (asset is GameObject prefab)
                        foreach (var (assetName, typeName, json) in m_Components)
                            if (assetName == name) AddComponent(prefab, typeName, json);
                    m_Loaded[(name, type)] = asset;
                }
                request.asset = asset;
            }
            request.isDone = true;
            return request;
        }

        /// <summary>The component type is looked for by its full name, else its name, in the loaded assemblies that use the engine.</summary>
        static void AddComponent(GameObject prefab, string typeName, string json)
        {
            Type type = null;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || !Array.Exists(assembly.GetReferencedAssemblies(), r => r.Name == "UnityEngine")) continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                    if (t != null && typeof(Component).IsAssignableFrom(t) && (t.FullName == typeName || (type == null && t.Name == typeName)))
                        type = t;
            }
            if (type == null) throw new InvalidOperationException("AssetBundle: no component type " + typeName);
            Component component = prefab.AddComponentUnactivated(type, true);
            JsonUtility.FromJsonOverwrite(json, component);
            BlankObjects.FillSerializedFields(component);
        }
    }
}
