// Stand-in for UnityEditor.PropertyDrawer (editor API): draws one serialized field in an inspector; property fields find the drawer by the field's type (or its drawer attribute) through CustomPropertyDrawer.
using System;
using System.Reflection;
using UnityEngine;

namespace UnityEditor
{
    public abstract class PropertyDrawer
    {
        public virtual void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            EditorGUI.LabelField(position, label.text, "No GUI Implemented");
        }

        /// <summary>The drawer for the property's field: one for a drawer attribute on the field first, else one for its type (or a base type, when the drawer allows child types).</summary>
        internal static PropertyDrawer For(SerializedProperty property)
        {
            var drawers = property.serializedObject.m_Drawers;
            if (!drawers.TryGetValue(property.propertyPath, out PropertyDrawer drawer))
                drawers[property.propertyPath] = drawer = Find(property);
            return drawer;
        }

        static PropertyDrawer Find(SerializedProperty property)
        {
            FieldInfo field = property.m_Field;
            if (field != null && property.m_Index < 0)
                foreach (PropertyAttribute attribute in field.GetCustomAttributes<PropertyAttribute>(true))
                {
                    Type drawerType = DrawerType(attribute.GetType());
                    if (drawerType != null) return (PropertyDrawer)Activator.CreateInstance(drawerType, true);
                }
            Type type = DrawerType(property.m_Type);
            return type == null ? null : (PropertyDrawer)Activator.CreateInstance(type, true);
        }

        static Type DrawerType(Type drawn)
        {
            for (Type t = drawn; t != null; t = t.BaseType)
                foreach (Type drawerType in TypeCache.GetTypesWithAttribute<CustomPropertyDrawer>())
                    foreach (CustomPropertyDrawer a in drawerType.GetCustomAttributes<CustomPropertyDrawer>(false))
                        if (a.m_Type == t && (t == drawn || a.m_UseForChildren))
                            return drawerType;
            return null;
        }
    }
}
