// Stand-in for UnityEditor.EditorWindow (editor API): a window of the editor; GetWindow and Show open it (its OnEnable runs on creation) and give it the focus, Repaint runs one GUI pass of its OnGUI (what it drew is in GUIDriver.Shown), Close closes and destroys it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace UnityEditor
{
    public class EditorWindow : ScriptableObject
    {
        static readonly List<EditorWindow> s_Open = new List<EditorWindow>();
        bool m_Drawing;

        /// <summary>Stand-in only: the windows open in the editor, in the order they were opened.</summary>
        public static IReadOnlyList<EditorWindow> openWindows => s_Open;

        /// <summary>The window with the keyboard focus: the one shown or asked for (GetWindow with focus) last.</summary>
        public static EditorWindow focusedWindow { get; private set; }

        public GUIContent titleContent { get; set; } = new GUIContent("");

        VisualElement m_Root;

        /// <summary>The root of the window's UIElements tree, shown in the window's panel.</summary>
        public VisualElement rootVisualElement => m_Root ??= new EditorPanel(new VisualElement()).visualTree;

        public Rect position { get; set; } = new Rect(0, 0, 640, 480);

        public Vector2 minSize { get; set; }

        public Vector2 maxSize { get; set; }

        /// <summary>True when a window of the type is open.</summary>
        public static bool HasOpenInstances<T>() where T : EditorWindow => s_Open.Exists(w => w is T);

        /// <summary>The first open window of the type, or a new one, shown.</summary>
        public static T GetWindow<T>() where T : EditorWindow => (T)GetWindow(typeof(T), false, null);

        /// <summary>Always opens a new window of the type, even when one is open.</summary>
        public static T CreateWindow<T>(params Type[] desiredDockNextTo) where T : EditorWindow
        {
            var window = (T)CreateInstance(typeof(T));
            window.titleContent = new GUIContent(typeof(T).Name);
            window.Show();
            return window;
        }

        public static T GetWindow<T>(string title) where T : EditorWindow => (T)GetWindow(typeof(T), false, title);

        public static T GetWindow<T>(string title, bool focus) where T : EditorWindow => (T)GetWindow(typeof(T), false, title, focus);

        /// <summary>The window GetWindow is making; its own OnEnable, asking for a window of its type, gets it.</summary>
        static EditorWindow s_Creating;
        static Type s_CreatingType;

        public EditorWindow()
        {
            if (GetType() == s_CreatingType) s_Creating = this;
        }

        public static EditorWindow GetWindow(Type t, bool utility, string title) => GetWindow(t, utility, title, true);

        public static EditorWindow GetWindow(Type t, bool utility, string title, bool focus)
        {
            EditorWindow window = s_Open.Find(w => w.GetType() == t) ?? (s_Creating != null && s_Creating.GetType() == t ? s_Creating : null);
            if (window == null)
            {
                s_CreatingType = t;
                try
                {
                    window = (EditorWindow)CreateInstance(t);
                }
                finally
                {
                    s_Creating = null;
                    s_CreatingType = null;
                }
                window.titleContent = new GUIContent(title ?? t.Name);
                window.Show();
            }
            else if (title != null)
            {
                window.titleContent = new GUIContent(title);
            }
            if (focus) focusedWindow = window;
            return window;
        }

        public void Show()
        {
            if (!s_Open.Contains(this)) s_Open.Add(this);
            focusedWindow = this;
        }

        public void ShowUtility() => Show();

        /// <summary>Draws the window: one GUI pass of its OnGUI (a Repaint asked for while drawing is the same pass).</summary>
        public void Repaint()
        {
            if (m_Drawing || !s_Open.Contains(this)) return;
            m_Drawing = true;
            try
            {
                GUIDriver.Pass(() => Send("OnGUI"));
            }
            finally
            {
                m_Drawing = false;
            }
        }

        public void Close()
        {
            s_Open.Remove(this);
            if (focusedWindow == this) focusedWindow = null;
            DestroyImmediate(this);
        }
    }
}
