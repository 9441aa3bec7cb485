// Stand-in for UnityEditor.CustomEditor (editor API): names the type an inspector Editor draws; Editor.CreateEditor finds it.
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEditor : Attribute
    {
        internal readonly Type m_InspectedType;
        internal readonly bool m_EditorForChildClasses;

        public CustomEditor(Type inspectedType) : this(inspectedType, false)
        {
        }

        public CustomEditor(Type inspectedType, bool editorForChildClasses)
        {
            m_InspectedType = inspectedType;
            m_EditorForChildClasses = editorForChildClasses;
        }
    }
}
