// Stand-in for UnityEditor.EditorGUILayout (editor API): plain; controls record what they show through GUIDriver and return their value, or the value GUIDriver gives them; groups nest what they hold.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class EditorGUILayout
    {
        public static Rect BeginHorizontal(params GUILayoutOption[] options)
        {
            GUIDriver.Group("Horizontal");
            return new Rect();
        }

        /// <summary>
        /// The style is ignored and nothing is drawn, while Unity paints the style as the group's
        /// background.
        /// </summary>
        public static Rect BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => BeginHorizontal(options);

        public static void EndHorizontal() => GUIDriver.EndGroup();

        public static Rect BeginVertical(params GUILayoutOption[] options)
        {
            GUIDriver.Group("Vertical");
            return new Rect();
        }

        public static Rect BeginVertical(GUIStyle style, params GUILayoutOption[] options) => BeginVertical(options);

        public static void EndVertical() => GUIDriver.EndGroup();

        /// <summary>The faded content is drawn while the fade value is above zero.</summary>
        public static bool BeginFadeGroup(float value)
        {
            GUIDriver.Group("FadeGroup");
            return value > 0f;
        }

        public static void EndFadeGroup() => GUIDriver.EndGroup();

        public static bool BeginFoldoutHeaderGroup(bool foldout, string content, GUIStyle style = null, Action<Rect> menuAction = null, GUIStyle menuIcon = null)
        {
            // The style, menuAction and menuIcon are ignored, while Unity shows a menu icon in the
            // header that calls menuAction.
            foldout = GUIDriver.Toggle("Foldout", content, foldout);
            GUIDriver.Group("FoldoutHeaderGroup");
            return foldout;
        }

        public static void EndFoldoutHeaderGroup() => GUIDriver.EndGroup();

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            GUIDriver.Group("ScrollView");
            // The position comes back unchanged because no scrolling happens here, while Unity
            // returns the position after the user scrolls.
            return scrollPosition;
        }

        public static void EndScrollView() => GUIDriver.EndGroup();

        /// <summary>The group's controls are enabled only while its toggle is on.</summary>
        public static bool BeginToggleGroup(string label, bool toggle)
        {
            toggle = GUIDriver.Toggle("ToggleGroup", label, toggle);
            GUIDriver.Group("ToggleGroup");
            s_ToggleGroupEnabled.Push(GUI.enabled);
            GUI.enabled &= toggle;
            return toggle;
        }

        public static void EndToggleGroup()
        {
            GUI.enabled = s_ToggleGroupEnabled.Pop();
            GUIDriver.EndGroup();
        }

        static readonly System.Collections.Generic.Stack<bool> s_ToggleGroupEnabled = new System.Collections.Generic.Stack<bool>();

        /// <summary>
        /// Space, Space(width) and Separator reserve no room here, while Unity adds space to the
        /// layout.
        /// </summary>
        public static void Space()
        {
        }

        public static void Space(float width)
        {
        }

        public static void Separator()
        {
        }

        /// <summary>
        /// The rect has zero position and width and only the asked height, while Unity reserves the
        /// rect in the layout and gives its real place.
        /// </summary>
        public static Rect GetControlRect(bool hasLabel, float height, params GUILayoutOption[] options) => new Rect(0, 0, 0, height);

        public static void LabelField(string label, params GUILayoutOption[] options) => GUIDriver.Show("Label " + label);

        public static void LabelField(string label, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Show("Label " + label);

        public static bool Foldout(bool foldout, string content) => GUIDriver.Toggle("Foldout", content, foldout);

        public static bool Toggle(string label, bool value, params GUILayoutOption[] options) => GUIDriver.Toggle("Toggle", label, value);

        /// <summary>Text fields and areas show no text (null) as empty text, and give it back so.</summary>
        public static string TextField(string label, string text, params GUILayoutOption[] options) => GUIDriver.Field("TextField", label, text ?? "");

        public static string TextField(string text, params GUILayoutOption[] options) => GUIDriver.Field("TextField", null, text ?? "");

        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Field("TextField", null, text ?? "");

        public static string TextArea(string text, params GUILayoutOption[] options) => GUIDriver.Field("TextArea", null, text ?? "");

        public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Field("TextArea", null, text ?? "");

        public static float FloatField(string label, float value, params GUILayoutOption[] options) => GUIDriver.Field("FloatField", label, value);

        /// <summary>The value is committed as the user finishes typing; given by GUIDriver, it is committed at once.</summary>
        public static float Slider(string label, float value, float leftValue, float rightValue, params GUILayoutOption[] options)
            => Mathf.Clamp(GUIDriver.Field("Slider", label, value), leftValue, rightValue);

        public static int IntField(string label, int value, params GUILayoutOption[] options) => GUIDriver.Field("IntField", label, value);

        /// <summary>
        /// This gives the new value back at once and records it as a plain FloatField, while
        /// Unity's delayed field returns it only after Enter or a loss of focus.
        /// </summary>
        public static float DelayedFloatField(string label, float value, params GUILayoutOption[] options) => GUIDriver.Field("FloatField", label, value);

        public static int IntSlider(int value, int leftValue, int rightValue, params GUILayoutOption[] options)
            => Math.Clamp(GUIDriver.Field("IntSlider", null, value), leftValue, rightValue);

        public static Vector3 Vector3Field(string label, Vector3 value, params GUILayoutOption[] options) => GUIDriver.Field("Vector3Field", label, value);

        public static Vector4 Vector4Field(string label, Vector4 value, params GUILayoutOption[] options) => GUIDriver.Field("Vector4Field", label, value);

        public static AnimationCurve CurveField(AnimationCurve value, params GUILayoutOption[] options) => GUIDriver.Field("CurveField", null, value);

        public static int Popup(int selectedIndex, string[] displayedOptions, params GUILayoutOption[] options)
            => GUIDriver.Choice("Popup", null, selectedIndex, displayedOptions);

        public static void HelpBox(string message, MessageType type) => GUIDriver.Show("HelpBox " + type + " " + message);

        public static int Popup(string label, int selectedIndex, string[] displayedOptions, params GUILayoutOption[] options)
            => GUIDriver.Choice("Popup", label, selectedIndex, displayedOptions);

        public static Enum EnumPopup(Enum selected, params GUILayoutOption[] options) => GUIDriver.EnumChoice("EnumPopup", null, selected);

        public static Enum EnumPopup(Enum selected, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.EnumChoice("EnumPopup", null, selected);

        public static Enum EnumPopup(string label, Enum selected, params GUILayoutOption[] options) => GUIDriver.EnumChoice("EnumPopup", label, selected);

        public static Enum EnumPopup(string label, Enum selected, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.EnumChoice("EnumPopup", label, selected);

        public static Enum EnumPopup(GUIContent label, Enum selected, params GUILayoutOption[] options) => GUIDriver.EnumChoice("EnumPopup", label?.text, selected);

        public static Enum EnumPopup(GUIContent label, Enum selected, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.EnumChoice("EnumPopup", label?.text, selected);

        /// <summary>A value the check does not enable cannot be chosen: the selection stays.</summary>
        public static Enum EnumPopup(GUIContent label, Enum selected, Func<Enum, bool> checkEnabled, bool includeObsolete, params GUILayoutOption[] options)
        {
            // includeObsolete is ignored, while Unity leaves obsolete enum values out of the menu
            // unless it is true.
            Enum chosen = GUIDriver.EnumChoice("EnumPopup", label?.text, selected);
            return checkEnabled == null || checkEnabled(chosen) ? chosen : selected;
        }

        public static Enum EnumPopup(GUIContent label, Enum selected, Func<Enum, bool> checkEnabled, bool includeObsolete, GUIStyle style, params GUILayoutOption[] options)
            => EnumPopup(label, selected, checkEnabled, includeObsolete, options);

        public static Object ObjectField(Object obj, Type objType, bool allowSceneObjects, params GUILayoutOption[] options) => ObjectField((string)null, obj, objType, allowSceneObjects, options);

        public static Object ObjectField(GUIContent label, Object obj, Type objType, bool allowSceneObjects, params GUILayoutOption[] options) => ObjectField(label?.text, obj, objType, allowSceneObjects, options);

        /// <summary>An object of another type than objType cannot be dropped in: the field keeps its value.</summary>
        public static Object ObjectField(string label, Object obj, Type objType, bool allowSceneObjects, params GUILayoutOption[] options)
        {
            // allowSceneObjects is ignored, so scene objects are taken even when it is false,
            // unlike Unity.
            Object chosen = GUIDriver.Field("ObjectField", label, obj);
            return chosen == null || objType.IsInstanceOfType(chosen) ? chosen : obj;
        }

        public static bool DropdownButton(GUIContent content, FocusType focusType, params GUILayoutOption[] options) => GUIDriver.Button("DropdownButton", content?.text);

        public static bool PropertyField(SerializedProperty property, params GUILayoutOption[] options) => EditorGUI.PropertyField(new Rect(), property, null, false);

        public static bool PropertyField(SerializedProperty property, bool includeChildren, params GUILayoutOption[] options) => EditorGUI.PropertyField(new Rect(), property, null, includeChildren);

        public static bool PropertyField(SerializedProperty property, GUIContent label, params GUILayoutOption[] options) => EditorGUI.PropertyField(new Rect(), property, label, false);
    }
}
