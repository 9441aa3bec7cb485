// Stand-in for UnityEditor.SerializedObject (editor API): the serialized fields of an object, read and written on the object's real fields (changes are counted until ApplyModifiedProperties).
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class SerializedObject
    {
        readonly Object m_Target;
        internal readonly HashSet<string> m_Expanded = new HashSet<string>();
        internal bool m_Modified;

        /// <summary>The drawers of its properties, by path: a drawer keeps its state from one GUI pass to the next.</summary>
        internal readonly Dictionary<string, PropertyDrawer> m_Drawers = new Dictionary<string, PropertyDrawer>();

        public SerializedObject(Object obj)
        {
            m_Target = obj;
        }

        public Object targetObject => m_Target;

        /// <summary>The property at a path such as "Default.m_fontSize" or "list.Array.data[2]"; null when there is no serialized field there.</summary>
        public SerializedProperty FindProperty(string propertyPath) => SerializedProperty.Find(this, null, propertyPath);

        /// <summary>Fields are read from the object itself, so there is nothing to fetch.</summary>
        public void Update()
        {
        }

        /// <summary>Changes were written to the fields as they were made; true when there were any since the last call.</summary>
        public bool ApplyModifiedProperties()
        {
            bool modified = m_Modified;
            m_Modified = false;
            return modified;
        }

        internal IEnumerable<SerializedProperty> VisibleProperties() => SerializedProperty.Children(this, null, true);
    }
}
