// Stand-in for UnityEditor.PropertyModification (editor API): plain; one value of a prefab instance that differs from its prefab.
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public sealed class PropertyModification
    {
        public Object target;
        public string propertyPath;
        public string value;
        public Object objectReference;
    }
}
