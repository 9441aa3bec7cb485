// Stand-in for UnityEditor.CustomPropertyDrawer (editor API): names the field type a PropertyDrawer draws; property fields find it.
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CustomPropertyDrawer : Attribute
    {
        internal readonly Type m_Type;
        internal readonly bool m_UseForChildren;

        public CustomPropertyDrawer(Type type) : this(type, false)
        {
        }

        public CustomPropertyDrawer(Type type, bool useForChildren)
        {
            m_Type = type;
            m_UseForChildren = useForChildren;
        }
    }
}
