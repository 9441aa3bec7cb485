// Stand-in for UnityEngine.GUILayout (IMGUI): plain; controls record what they show through GUIDriver and return their value, or the value GUIDriver gives them.
namespace UnityEngine
{
    /// <summary>
    /// Every GUILayoutOption and GUIStyle argument is ignored here, while Unity uses them to size
    /// and draw each control.
    /// </summary>
    public class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption("Width", width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption("Height", height);
        public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption("MaxWidth", maxWidth);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption("ExpandWidth", expand ? 1f : 0f);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption("ExpandHeight", expand ? 1f : 0f);
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption("MinWidth", minWidth);
        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption("MinHeight", minHeight);
        public static GUILayoutOption MaxHeight(float maxHeight) => new GUILayoutOption("MaxHeight", maxHeight);

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
            => Mathf.Clamp(GUIDriver.Field("HorizontalSlider", null, value), leftValue, rightValue);

        /// <summary>
        /// Unlike Unity, which adds stretchable space to the layout, this adds none and leaves no
        /// record in GUIDriver.
        /// </summary>
        public static void FlexibleSpace()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => BeginScrollView(scrollPosition, false, false, options);

        /// <summary>
        /// The position comes back exactly as it was given, so scrolling never moves here, while
        /// Unity returns it changed by the user's scrolling; the two always-show flags are ignored.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
        {
            GUIDriver.Group("ScrollView");
            return scrollPosition;
        }

        public static void EndScrollView() => GUIDriver.EndGroup();

        /// <summary>
        /// The gap is neither added nor recorded through GUIDriver, unlike Unity, which inserts it
        /// into the layout.
        /// </summary>
        public static void Space(float pixels)
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) => GUIDriver.Group("Horizontal");
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Group("Horizontal");
        public static void BeginHorizontal(string text, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Group("Horizontal " + text);
        public static void BeginHorizontal(Texture image, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Group("Horizontal");
        public static void BeginHorizontal(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Group("Horizontal " + content?.text);
        public static void EndHorizontal() => GUIDriver.EndGroup();

        public static void BeginVertical(params GUILayoutOption[] options) => GUIDriver.Group("Vertical");
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Group("Vertical");
        public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Group("Vertical " + text);
        public static void BeginVertical(Texture image, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Group("Vertical");
        public static void BeginVertical(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Group("Vertical " + content?.text);
        public static void EndVertical() => GUIDriver.EndGroup();

        public static void BeginArea(Rect screenRect) => GUIDriver.Group("Area");
        public static void EndArea() => GUIDriver.EndGroup();

        public static void Label(string text, params GUILayoutOption[] options) => GUIDriver.Show("Label " + text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Show("Label " + text);
        public static void Label(GUIContent content, params GUILayoutOption[] options) => GUIDriver.Show("Label " + content?.text);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Show("Label " + content?.text);

        public static void Box(string text, params GUILayoutOption[] options) => GUIDriver.Show("Box " + text);
        public static void Box(Texture image, params GUILayoutOption[] options) => GUIDriver.Show("Box " + GUIDriver.Text(image));

        public static bool Button(string text, params GUILayoutOption[] options) => GUIDriver.Button("Button", text);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Button("Button", text);
        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Button("Button", GUIDriver.Text(image));
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Button("Button", content?.text);

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GUIDriver.Toggle("Toggle", text, value);

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => GUIDriver.Toggle("Toggle", text, value);

        public static string TextArea(string text, params GUILayoutOption[] options) => GUIDriver.Field("TextArea", null, text ?? "");

        /// <summary>No text (null) shows and comes back as empty text.</summary>
        public static string TextField(string text, params GUILayoutOption[] options) => GUIDriver.Field("TextField", null, text ?? "");

        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) => TextField(text, options);
    }
}
