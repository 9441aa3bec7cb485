/*
 * Thin wrappers over Unity's immediate-mode editor GUI: typed versions of ObjectField and
 * EnumPopup that cast results back to the caller's type, and scope helpers that open a layout
 * group or change GUI state and return a ref struct marker whose Dispose closes or restores it.
 * The markers are meant for a `using` statement, which C# allows for ref structs that have a
 * public Dispose, so the matching End call runs when the block exits. Each Begin helper returns
 * the marker type whose Dispose calls the End of the same API, GUILayout or EditorGUILayout, that
 * opened the group. Nested scopes must therefore be disposed in reverse order of opening.
 */
using System;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

public static class ImguiUtils
{
    #region Object field

    /// <summary>
    /// Passing typeof(T) limits the object picker and drag-and-drop to T, and the cast hands the
    /// value back as T, so callers need no cast of their own.
    /// </summary>
    public static T ObjectField<T>(T obj, bool allowSceneObjects, params GUILayoutOption[] options) where T : Object
    {
        return (T)EditorGUILayout.ObjectField(obj, typeof(T), allowSceneObjects, options);
    }

    public static T ObjectField<T>(string label, T obj, bool allowSceneObjects, params GUILayoutOption[] options)
        where T : Object
    {
        return (T)EditorGUILayout.ObjectField(label, obj, typeof(T), allowSceneObjects, options);
    }

    public static T ObjectField<T>(GUIContent label, T obj, bool allowSceneObjects, params GUILayoutOption[] options)
        where T : Object
    {
        return (T)EditorGUILayout.ObjectField(label, obj, typeof(T), allowSceneObjects, options);
    }

    #endregion

    #region Enum popup

    /// <summary>
    /// Each EnumPopup overload forwards to EditorGUILayout.EnumPopup, which returns the choice
    /// boxed as Enum; the cast unboxes it to T.
    /// </summary>
    public static T EnumPopup<T>(T selected, GUIStyle style, params GUILayoutOption[] options) where T : Enum
    {
        return (T)EditorGUILayout.EnumPopup(selected, style, options);
    }

    public static T EnumPopup<T>(string label, T selected, params GUILayoutOption[] options) where T : Enum
    {
        return (T)EditorGUILayout.EnumPopup(label, selected, options);
    }

    public static T EnumPopup<T>(string label, T selected, GUIStyle style, params GUILayoutOption[] options)
        where T : Enum
    {
        return (T)EditorGUILayout.EnumPopup(label, selected, style, options);
    }

    public static T EnumPopup<T>(GUIContent label, T selected, params GUILayoutOption[] options) where T : Enum
    {
        return (T)EditorGUILayout.EnumPopup(label, selected, options);
    }

    public static T EnumPopup<T>(GUIContent label, T selected, GUIStyle style, params GUILayoutOption[] options)
        where T : Enum
    {
        return (T)EditorGUILayout.EnumPopup(label, selected, style, options);
    }

    public static T EnumPopup<T>(GUIContent label, T selected, Func<T, bool> checkEnabled, bool includeObsolete,
        params GUILayoutOption[] options) where T : Enum
    {
        // The editor API asks for a predicate over Enum, so the lambda casts each candidate value
        // to T before calling the caller's typed checkEnabled.
        return (T)EditorGUILayout.EnumPopup(label, selected, x => checkEnabled((T)x), includeObsolete, options);
    }

    public static T EnumPopup<T>(GUIContent label, T selected, Func<T, bool> checkEnabled, bool includeObsolete,
        GUIStyle style,
        params GUILayoutOption[] options) where T : Enum
    {
        return (T)EditorGUILayout.EnumPopup(label, selected, x => checkEnabled((T)x), includeObsolete, style, options);
    }


    public static T EnumPopup<T>(T selected, params GUILayoutOption[] options) where T : Enum
    {
        return (T)EditorGUILayout.EnumPopup(selected, options);
    }

    #endregion

    #region Indent

    /// <summary>
    /// Closes, in reverse order, the content column and the row that Indent opens.
    /// </summary>
    public ref struct IndentMarker
    {
        public void Dispose()
        {
            EditorGUILayout.EndVertical();
            EditorGUILayout.EndHorizontal();
        }
    }

    /// <summary>
    /// Builds a row with a fixed-width empty column on the left, then opens a second column for the
    /// caller's content. The spacer is 10 pixels per level: size 2 gives a 20-pixel column. The row
    /// and the content column both stay open until the marker is disposed.
    /// </summary>
    public static IndentMarker Indent(int size = 1, params GUILayoutOption[] options)
    {
        EditorGUILayout.BeginHorizontal();
        EditorGUILayout.BeginVertical(GUILayout.Width(10 * size));
        EditorGUILayout.Space();
        EditorGUILayout.EndVertical();
        // The caller's layout options apply only to the content column, not to the spacer.
        EditorGUILayout.BeginVertical(options);

        // The marker holds no data, so the default value carries everything Dispose needs.
        return default;
    }

    #endregion

    #region matching defaults

    #region enabled state

    /// <summary>
    /// Keeps the GUI.enabled value that was in force before EnabledState changed it, and puts it
    /// back on Dispose, so nested scopes unwind to the right state.
    /// </summary>
    public ref struct EnabledMarker
    {
        private readonly bool _oldState;
        public EnabledMarker(bool oldState) => _oldState = oldState;

        public void Dispose() => GUI.enabled = _oldState;
    }

    /// <summary>
    /// Widgets drawn inside the scope are enabled or greyed out according to state; the previous
    /// value is restored when the marker is disposed.
    /// </summary>
    public static EnabledMarker EnabledState(bool state)
    {
        var oldState = GUI.enabled;
        GUI.enabled = state;
        return new EnabledMarker(oldState);
    }

    #endregion

    #region horizontal

    /// <summary>
    /// GUILayout and EditorGUILayout have separate Begin/End calls, so each gets its own marker
    /// type; the overload chosen determines which End runs.
    /// </summary>
    public ref struct EGLHorizontalMarker
    {
        public void Dispose()
        {
            EditorGUILayout.EndHorizontal();
        }
    }

    public ref struct GLHorizontalMarker
    {
        public void Dispose()
        {
            GUILayout.EndHorizontal();
        }
    }

    public static GLHorizontalMarker Horizontal(GUIStyle style, params GUILayoutOption[] options)
    {
        GUILayout.BeginHorizontal(style, options);
        return default;
    }

    public static GLHorizontalMarker Horizontal(params GUILayoutOption[] options)
    {
        GUILayout.BeginHorizontal(options);
        return default;
    }

    public static GLHorizontalMarker Horizontal(string text, GUIStyle style, params GUILayoutOption[] options)
    {
        GUILayout.BeginHorizontal(text, style, options);
        return default;
    }

    public static GLHorizontalMarker Horizontal(Texture image, GUIStyle style, params GUILayoutOption[] options)
    {
        GUILayout.BeginHorizontal(image, style, options);
        return default;
    }

    public static GLHorizontalMarker Horizontal(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
    {
        GUILayout.BeginHorizontal(content, style, options);
        return default;
    }

    /// <summary>
    /// Only the EditorGUILayout variant reports the group's Rect, so the overloads with an out rect
    /// use it and return the EditorGUILayout marker.
    /// </summary>
    public static EGLHorizontalMarker Horizontal(out Rect rect, GUIStyle style, params GUILayoutOption[] options)
    {
        rect = EditorGUILayout.BeginHorizontal(style, options);
        return default;
    }

    public static EGLHorizontalMarker Horizontal(out Rect rect, params GUILayoutOption[] options)
    {
        rect = EditorGUILayout.BeginHorizontal(options);
        return default;
    }

    #endregion

    #region vertical

    /// <summary>
    /// Vertical mirrors Horizontal: plain overloads use GUILayout, and the out-rect overloads use
    /// EditorGUILayout and report the group's Rect.
    /// </summary>
    public ref struct EGLVerticalMarker
    {
        public void Dispose()
        {
            EditorGUILayout.EndVertical();
        }
    }

    public ref struct GLVerticalMarker
    {
        public void Dispose()
        {
            GUILayout.EndVertical();
        }
    }

    public static GLVerticalMarker Vertical(GUIStyle style, params GUILayoutOption[] options)
    {
        GUILayout.BeginVertical(style, options);
        return default;
    }

    public static GLVerticalMarker Vertical(params GUILayoutOption[] options)
    {
        GUILayout.BeginVertical(options);
        return default;
    }

    public static GLVerticalMarker Vertical(string text, GUIStyle style, params GUILayoutOption[] options)
    {
        GUILayout.BeginVertical(text, style, options);
        return default;
    }

    public static GLVerticalMarker Vertical(Texture image, GUIStyle style, params GUILayoutOption[] options)
    {
        GUILayout.BeginVertical(image, style, options);
        return default;
    }

    public static GLVerticalMarker Vertical(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
    {
        GUILayout.BeginVertical(content, style, options);
        return default;
    }

    public static EGLVerticalMarker Vertical(out Rect rect, GUIStyle style, params GUILayoutOption[] options)
    {
        rect = EditorGUILayout.BeginVertical(style, options);
        return default;
    }

    public static EGLVerticalMarker Vertical(out Rect rect, params GUILayoutOption[] options)
    {
        rect = EditorGUILayout.BeginVertical(options);
        return default;
    }

    #endregion

    #region area

    public ref struct AreaMarker
    {
        public void Dispose()
        {
            GUILayout.EndArea();
        }
    }

    public static AreaMarker Area(Rect area)
    {
        GUILayout.BeginArea(area);
        return default;
    }

    #endregion

    #region fadeGroup

    public ref struct FadeGroupMarker
    {
        public void Dispose()
        {
            EditorGUILayout.EndFadeGroup();
        }
    }

    /// <summary>
    /// The result tells the caller whether the faded contents are visible, but the marker ends the
    /// group either way, so a using block stays balanced even when nothing is drawn.
    /// </summary>
    public static FadeGroupMarker FadeGroup(out bool result, float value)
    {
        result = EditorGUILayout.BeginFadeGroup(value);
        return default;
    }

    #endregion

    #region foldoutHeaderGroup

    public ref struct FoldoutHeaderGroupMarker
    {
        public void Dispose()
        {
            EditorGUILayout.EndFoldoutHeaderGroup();
        }
    }

    public static FoldoutHeaderGroupMarker FoldoutHeaderGroup(ref bool foldout, string content, GUIStyle style = null,
        Action<Rect> menuAction = null, GUIStyle menuIcon = null)
    {
        // The ref parameter lets the header's click toggle the caller's stored foldout flag
        // directly.
        foldout = EditorGUILayout.BeginFoldoutHeaderGroup(foldout, content, style, menuAction, menuIcon);
        return default;
    }

    #endregion

    #region scrollView

    public ref struct ScrollViewMarker
    {
        public void Dispose()
        {
            EditorGUILayout.EndScrollView();
        }
    }

    public static ScrollViewMarker ScrollView(ref Vector2 scrollPosition, params GUILayoutOption[] options)
    {
        // The new scroll offset is written back through the ref, so the caller's field keeps the
        // position between GUI passes.
        scrollPosition = EditorGUILayout.BeginScrollView(scrollPosition, options);
        return default;
    }

    #endregion

    #region toggleGroup

    public ref struct ToggleGroupMarker
    {
        public void Dispose()
        {
            EditorGUILayout.EndToggleGroup();
        }
    }

    public static ToggleGroupMarker ToggleGroup(ref bool toggle, string label)
    {
        // The label is passed before the flag, in the order EditorGUILayout expects; the ref gets
        // the toggle's new state.
        toggle = EditorGUILayout.BeginToggleGroup(label, toggle);
        return default;
    }

    #endregion

    #endregion

    #region misc helpers

    public static void Separator(int extensionInPixels = 15) => Separator(Color.gray, extensionInPixels);

    /// <summary>
    /// Uses an empty horizontal group only to learn the current layout position, then draws a line
    /// along its top edge. With the default extension of 15 and a rect at x 4, width 300, the line
    /// runs from x -11 to x 315.
    /// </summary>
    public static void Separator(Color color, int extensionInPixels = 15)
    {
        var rect = EditorGUILayout.BeginHorizontal();
        Handles.color = color;
        Handles.DrawLine(new Vector2(rect.x - extensionInPixels, rect.y),
            new Vector2(rect.width + extensionInPixels, rect.y));
        EditorGUILayout.EndHorizontal();
        // Adds standard spacing below the line so the next control does not sit on it.
        EditorGUILayout.Space();
    }

    #endregion
}
