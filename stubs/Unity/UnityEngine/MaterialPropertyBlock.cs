// Stand-in for UnityEngine.MaterialPropertyBlock (engine): plain; keeps the values set on it by name or id.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public void SetInt(string name, int value) => _values[Shader.PropertyToID(name)] = value;
        public void SetInt(int nameID, int value) => _values[nameID] = value;
        public void SetFloat(int nameID, float value) => _values[nameID] = value;
        public void SetFloat(string name, float value) => _values[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => _values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => _values[nameID] = value;
        public void SetBuffer(int nameID, ComputeBuffer value) => _values[nameID] = value;
        public void SetVector(string name, Vector4 value) => _values[Shader.PropertyToID(name)] = value;

        internal void CopyTo(MaterialPropertyBlock other)
        {
            other._values.Clear();
            foreach (var kv in _values) other._values[kv.Key] = kv.Value;
        }
    }
}
