// Stand-in for UnityEngine.Shader (engine rendering): plain; Find gives a blank shader of that name
// (the same one for each name), property names get stable ids, global buffers and values are kept by id.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
        static readonly Dictionary<int, ComputeBuffer> s_GlobalBuffers = new Dictionary<int, ComputeBuffer>();
        static readonly Dictionary<int, object> s_GlobalValues = new Dictionary<int, object>();

        /// <summary>
        /// Unity's Shader.Find gives null for a name it has no shader for; here every name, even a
        /// misspelt one, yields a shader.
        /// </summary>
        public static Shader Find(string name)
        {
            lock (s_Found)
            {
                if (!s_Found.TryGetValue(name, out Shader shader) || shader == null)
                {
                    shader = new Shader { name = name };
                    s_Found[name] = shader;
                }
                return shader;
            }
        }

        /// <summary>Each distinct name gets its own id, the same one for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            lock (s_PropertyIds)
            {
                if (!s_PropertyIds.TryGetValue(name, out int id))
                {
                    id = s_PropertyIds.Count + 1;
                    s_PropertyIds[name] = id;
                }
                return id;
            }
        }

        /// <summary>
        /// Values set here are only kept in a dictionary; in Unity they reach every shader that
        /// declares the property.
        /// </summary>
        public static void SetGlobalBuffer(int nameID, ComputeBuffer value)
        {
            lock (s_GlobalBuffers) s_GlobalBuffers[nameID] = value;
        }

        public static void SetGlobalBuffer(string name, ComputeBuffer value) => SetGlobalBuffer(PropertyToID(name), value);

        static void SetGlobalValue(int nameID, object value)
        {
            lock (s_GlobalValues) s_GlobalValues[nameID] = value;
        }

        public static void SetGlobalColor(int nameID, Color value) => SetGlobalValue(nameID, value);
        public static void SetGlobalFloat(int nameID, float value) => SetGlobalValue(nameID, value);
        public static void SetGlobalFloat(string name, float value) => SetGlobalValue(PropertyToID(name), value);
        public static void SetGlobalVector(int nameID, Vector4 value) => SetGlobalValue(nameID, value);
        public static void SetGlobalVector(string name, Vector4 value) => SetGlobalValue(PropertyToID(name), value);
        public static void SetGlobalTexture(int nameID, Texture value) => SetGlobalValue(nameID, value);
        public static void SetGlobalTexture(string name, Texture value) => SetGlobalValue(PropertyToID(name), value);
    }
}
