// Stand-in for UnityEngine.Resources (engine core): no assets are written. A prefab (a GameObject, or a component
// asked of it) is one asset per path, whatever type is asked: the one the start's builder for that path made
// (PlayerLoop.RegisterPrefabBuilder), else a blank prefab that holds the components asked of it (see BlankObjects).
// Other asset types give a blank object of the asked type, the same one for each path and type; an asset whose
// serialized fields ship as Resources/<path>.json beside the program gets them read in (JsonUtility).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();
        static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Func<GameObject>> s_Builders = new Dictionary<string, Func<GameObject>>();

        /// <summary>True while a prefab builder runs: the objects it makes are assets, out of the scene.</summary>
        internal static bool BuildingPrefab { get; private set; }

        internal static void RegisterBuilder(string path, Func<GameObject> build)
        {
            lock (s_Loaded) s_Builders[path] = build;
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        /// <summary>Assets that callers load without a type and then cast to another asset type: the
        /// type they cast to, as the engine would find it from the asset itself.</summary>
        static readonly Dictionary<string, Type> s_UntypedAssetTypes = new Dictionary<string, Type>
        {
            { "CustomLights/UnitySoftTextureSingle", typeof(Texture2D) }, // 015 PlaceableLightManager
            { "Skin/TaleweaverSkin", typeof(GUISkin) }, // 002 ToolkitStyles
        };

        /// <summary>Without a type the asset is taken to be a prefab (a GameObject), unless it is one of the
        /// assets listed above.</summary>
        public static Object Load(string path) => Load(path, s_UntypedAssetTypes.TryGetValue(path, out Type type) ? type : typeof(GameObject));

        public static Object Load(string path, Type systemTypeInstance)
        {
            lock (s_Loaded)
            {
                if (systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object) || typeof(Component).IsAssignableFrom(systemTypeInstance))
                    return LoadPrefab(path, systemTypeInstance);
                var key = (path, systemTypeInstance);
                if (s_Loaded.TryGetValue(key, out Object loaded) && loaded != null) return loaded;
                string name = path.Substring(path.LastIndexOf('/') + 1);
                loaded = BlankObjects.Create(systemTypeInstance, name, true);
                string file = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
                if (loaded is ScriptableObject && System.IO.File.Exists(file)) JsonUtility.FromJsonOverwrite(System.IO.File.ReadAllText(file), loaded);
                s_Loaded[key] = loaded;
                return loaded;
            }
        }

        /// <summary>The prefab at the path, or the component of the type on its root: a built prefab holds what its
        /// builder gave it (null for a component it lacks, as the engine gives), a blank one takes each type asked of it.</summary>
        static Object LoadPrefab(string path, Type type)
        {
            bool built = s_Builders.TryGetValue(path, out Func<GameObject> build);
            if (!s_Prefabs.TryGetValue(path, out GameObject prefab) || prefab == null)
            {
                if (built)
                {
                    BuildingPrefab = true;
                    try { prefab = build(); }
                    finally { BuildingPrefab = false; }
                }
                else prefab = new GameObject(path.Substring(path.LastIndexOf('/') + 1), true);
                s_Prefabs[path] = prefab;
            }
            if (!typeof(Component).IsAssignableFrom(type)) return prefab;
            Component component = prefab.GetComponent(type);
            if (component != null || built || type.IsAbstract) return component;
            component = prefab.AddComponentUnactivated(type, true);
            BlankObjects.FillSerializedFields(component);
            return component;
        }
    }
}
