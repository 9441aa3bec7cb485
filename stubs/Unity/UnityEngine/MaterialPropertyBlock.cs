// Stand-in for UnityEngine.MaterialPropertyBlock (engine): plain; keeps the values set on it by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, int> _ints = new Dictionary<string, int>();

        public void SetInt(string name, int value) => _ints[name] = value;
    }
}
