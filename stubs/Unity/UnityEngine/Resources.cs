// Stand-in for UnityEngine.Resources (engine core): no assets are written, so Load gives a blank object of
// the asked type (see BlankObjects), the same one for each path and type; an asset whose serialized fields ship as
// Resources/<path>.json beside the program gets them read in (JsonUtility).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();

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
    }
}
