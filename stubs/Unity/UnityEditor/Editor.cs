// Stand-in for UnityEditor.Editor (editor API): an inspector over a target object and a SerializedObject of it; CreateEditor picks the CustomEditor for the target's type, and the default inspector draws the target's serialized fields.
using System;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class Editor : ScriptableObject
    {
        Object m_Target;
        SerializedObject m_SerializedObject;

        public Object target => m_Target;

        public SerializedObject serializedObject => m_SerializedObject ??= new SerializedObject(m_Target);

        public virtual void OnInspectorGUI() => DrawDefaultInspector();

        /// <summary>An inspector built as UIElements returns its root here; null draws OnInspectorGUI instead.</summary>
        public virtual UnityEngine.UIElements.VisualElement CreateInspectorGUI() => null;

        /// <summary>Draws a field for each visible serialized field of the target; true when one was changed.</summary>
        public bool DrawDefaultInspector()
        {
            EditorGUI.BeginChangeCheck();
            serializedObject.Update();
            foreach (SerializedProperty property in serializedObject.VisibleProperties())
                EditorGUILayout.PropertyField(property, true);
            serializedObject.ApplyModifiedProperties();
            return EditorGUI.EndChangeCheck();
        }

        /// <summary>The inspector the editor would show for the object: its CustomEditor (the nearest one for a base type that allows child classes), else a default inspector.</summary>
        public static Editor CreateEditor(Object targetObject)
        {
            Type editorType = FindEditorType(targetObject.GetType()) ?? typeof(Editor);
            var editor = (Editor)Activator.CreateInstance(editorType, true);
            editor.m_Target = targetObject;
            editor.Send("Awake");
            editor.Send("OnEnable");
            return editor;
        }

        static Type FindEditorType(Type targetType)
        {
            for (Type t = targetType; t != null; t = t.BaseType)
                foreach (Type editorType in TypeCache.GetTypesWithAttribute<CustomEditor>())
                {
                    if (editorType.IsAbstract || editorType.ContainsGenericParameters) continue;
                    foreach (CustomEditor attribute in editorType.GetCustomAttributes<CustomEditor>(false))
                        if (attribute.m_InspectedType == t && (t == targetType || attribute.m_EditorForChildClasses))
                            return editorType;
                }
            return null;
        }
    }
}
