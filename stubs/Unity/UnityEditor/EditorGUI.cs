// Stand-in for UnityEditor.EditorGUI (editor API): plain; controls record what they show through GUIDriver and return their value, or the value GUIDriver gives them; property fields draw a serialized field with its PropertyDrawer, or a field for its type.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public sealed class EditorGUI
    {
        static readonly Stack<bool> s_ChangedStack = new Stack<bool>();
        static readonly Stack<bool> s_EnabledStack = new Stack<bool>();

        public static int indentLevel { get; set; }

        /// <summary>Starts a new change check: GUI.changed is cleared, and restored (or-ed with what changed) by EndChangeCheck.</summary>
        public static void BeginChangeCheck()
        {
            s_ChangedStack.Push(GUI.changed);
            GUI.changed = false;
        }

        /// <summary>True when a control changed since the matching BeginChangeCheck.</summary>
        public static bool EndChangeCheck()
        {
            bool changed = GUI.changed;
            GUI.changed |= s_ChangedStack.Pop();
            return changed;
        }

        public static void BeginDisabledGroup(bool disabled)
        {
            s_EnabledStack.Push(GUI.enabled);
            GUI.enabled &= !disabled;
        }

        public static void EndDisabledGroup() => GUI.enabled = s_EnabledStack.Pop();

        /// <summary>
        /// The label comes back unchanged and nothing is tracked for EndProperty. In the editor
        /// this pair wraps the control to mark prefab overrides and to add the property's context
        /// menu.
        /// </summary>
        public static GUIContent BeginProperty(Rect totalPosition, GUIContent label, SerializedProperty property) => label;

        public static void EndProperty()
        {
        }

        /// <summary>
        /// No control here uses its position rect, whereas in the editor that rect sets where the
        /// control is drawn.
        /// </summary>
        public static void ProgressBar(Rect position, float value, string text) => GUIDriver.Show($"ProgressBar {text}: {value:P0}");

        public static void LabelField(Rect position, string label, string label2) => GUIDriver.Show($"Label {label}: {label2}");

        /// <summary>
        /// The whole rect is returned, whereas the editor returns only the part of the rect left to
        /// the right of the label.
        /// </summary>
        public static Rect PrefixLabel(Rect totalPosition, GUIContent label)
        {
            GUIDriver.Show("Label " + label?.text);
            return totalPosition;
        }

        public static Rect PrefixLabel(Rect totalPosition, int id, GUIContent label) => PrefixLabel(totalPosition, label);

        public static int Popup(Rect position, string label, int selectedIndex, string[] displayedOptions)
            => GUIDriver.Choice("Popup", label, selectedIndex, displayedOptions);

        public static int Popup(Rect position, GUIContent label, int selectedIndex, GUIContent[] displayedOptions)
            => GUIDriver.Choice("Popup", label?.text, selectedIndex, Array.ConvertAll(displayedOptions, o => o?.text));

        public static bool PropertyField(Rect position, SerializedProperty property, GUIContent label) => PropertyField(position, property, label, false);

        /// <summary>True when the property has children, is expanded and they were not drawn (includeChildren false).</summary>
        public static bool PropertyField(Rect position, SerializedProperty property, GUIContent label, bool includeChildren)
        {
            label ??= new GUIContent(property.displayName);
            PropertyDrawer drawer = PropertyDrawer.For(property);
            if (drawer != null)
            {
                drawer.OnGUI(position, property, label);
                return false;
            }

            Type type = property.m_Type;
            string text = label.text;
            if (type == typeof(bool))
            {
                bool value = property.boolValue;
                if (GUIDriver.Toggle("Toggle", text, value) != value) property.boolValue = !value;
            }
            else if (type.IsEnum)
            {
                var value = (Enum)property.Value;
                Enum chosen = GUIDriver.EnumChoice("EnumPopup", text, value);
                if (!chosen.Equals(value)) property.Value = chosen;
            }
            else if (type == typeof(float) || type == typeof(double))
            {
                float value = property.floatValue;
                float typed = GUIDriver.Field("FloatField", text, value);
                if (!typed.Equals(value)) property.floatValue = typed;
            }
            else if (type.IsPrimitive)
            {
                long value = property.longValue;
                long typed = GUIDriver.Field("IntField", text, value);
                if (typed != value) property.longValue = typed;
            }
            else if (type == typeof(string))
            {
                string value = property.stringValue;
                string typed = GUIDriver.Field("TextField", text, value);
                if (typed != value) property.stringValue = typed;
            }
            else if (typeof(Object).IsAssignableFrom(type))
            {
                Object value = property.objectReferenceValue;
                Object chosen = EditorGUILayout.ObjectField(text, value, type, true);
                if (chosen != value) property.objectReferenceValue = chosen;
            }
            else if (type.IsValueType && type.Namespace == "UnityEngine")
            {
                object value = property.Value;
                object typed = GUIDriver.Field(type.Name + "Field", text, value);
                if (!typed.Equals(value)) property.Value = typed;
            }
            else
            {
                bool expanded = GUIDriver.Toggle("Foldout", property.isArray ? $"{text} ({property.arraySize})" : text, property.isExpanded);
                property.isExpanded = expanded;
                if (!expanded) return false;
                if (!includeChildren) return SerializedProperty.Children(property.serializedObject, property, true).Any() || property.arraySize > 0;
                GUIDriver.Group("Children");
                indentLevel++;
                if (property.isArray)
                    for (int i = 0; i < property.arraySize; i++)
                        PropertyField(position, property.GetArrayElementAtIndex(i), null, true);
                else
                    foreach (SerializedProperty child in SerializedProperty.Children(property.serializedObject, property, true))
                        PropertyField(position, child, null, true);
                indentLevel--;
                GUIDriver.EndGroup();
            }
            return false;
        }
    }
}
