// Stand-in for UnityEngine.Material (engine rendering): plain, it keeps its shader and the values set on it, and draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>A copy of the source's name and shader.</summary>
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
        }

        public Shader shader { get; set; }

        public bool enableInstancing { get; set; }
        public Color color { get => _values.TryGetValue(Shader.PropertyToID("_Color"), out var c) ? (Color)c : default; set => _values[Shader.PropertyToID("_Color")] = value; }

        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public void SetFloat(int nameID, float value) => _values[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => _values[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => _values[nameID] = value;
        public void SetTexture(string name, Texture value) => _values[Shader.PropertyToID(name)] = value;
    }
}
