// Stand-in for UnityEditor.PropertyModification (editor API): plain; one value of a prefab instance that differs from its prefab.
namespace UnityEditor
{
    public sealed class PropertyModification
    {
        public string propertyPath;
        public string value;
    }
}
