// Stand-in only (no engine counterpart): the person at the IMGUI stand-ins. A test or example queues clicks and typed values by a control's label; each control drawn records a line of what it shows.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class GUIDriver
    {
        static readonly List<string> s_Shown = new List<string>();
        static readonly Dictionary<string, Queue<object>> s_Input = new Dictionary<string, Queue<object>>();
        static readonly List<Action> s_AfterPass = new List<Action>();
        static int s_Depth;

        /// <summary>The lines the current (or last) GUI pass drew, indented by layout group.</summary>
        public static IReadOnlyList<string> Shown => s_Shown;

        /// <summary>The next enabled button, toggle or foldout with this label (or menu item with this text) is clicked.</summary>
        public static void Click(string label) => Set(label, s_Click);

        static readonly object s_Click = new object();

        /// <summary>The next enabled field with this label (or, for an unlabelled field, its kind, e.g. "TextArea") is given this value.</summary>
        public static void Set(string label, object value)
        {
            if (!s_Input.TryGetValue(label, out var queue))
                s_Input[label] = queue = new Queue<object>();
            queue.Enqueue(value);
        }

        /// <summary>Input queued and not yet taken by a control is dropped, but for the label kept (if one is given).</summary>
        public static void ClearInput(string keep = null)
        {
            foreach (string label in new List<string>(s_Input.Keys))
                if (label != keep) s_Input.Remove(label);
        }

        /// <summary>Runs one GUI pass (as the editor does for a window or an inspector) and returns what it drew; menu choices run after the pass.</summary>
        public static List<string> Pass(Action onGUI)
        {
            s_Shown.Clear();
            s_Depth = 0;
            GUI.changed = false;
            GUI.enabled = true;
            try
            {
                onGUI();
            }
            finally
            {
                var after = s_AfterPass.ToArray();
                s_AfterPass.Clear();
                foreach (var action in after)
                    action();
            }
            return new List<string>(s_Shown);
        }

        internal static void Show(string line) => s_Shown.Add(new string(' ', 2 * Math.Max(0, s_Depth)) + line + (GUI.enabled ? "" : " (disabled)"));

        internal static void Group(string kind)
        {
            Show(kind);
            s_Depth++;
        }

        internal static void EndGroup() => s_Depth--;

        internal static void Later(Action action) => s_AfterPass.Add(action);

        /// <summary>Takes queued input for the label; a disabled control takes none.</summary>
        internal static bool TryTake(string label, out object value)
        {
            value = null;
            if (!GUI.enabled || label == null || !s_Input.TryGetValue(label, out var queue) || queue.Count == 0)
                return false;
            value = queue.Dequeue();
            if (queue.Count == 0) s_Input.Remove(label);
            return true;
        }

        internal static T Field<T>(string kind, string label, T value)
        {
            if (TryTake(label ?? kind, out object input))
            {
                value = To<T>(input);
                GUI.changed = true;
            }
            Show(string.IsNullOrEmpty(label) ? $"{kind}: {Text(value)}" : $"{kind} {label}: {Text(value)}");
            return value;
        }

        internal static bool Button(string kind, string label)
        {
            Show($"{kind} [{label}]");
            if (!TryTake(label ?? "", out _)) return false;
            GUI.changed = true;
            return true;
        }

        internal static bool Toggle(string kind, string label, bool value)
        {
            if (TryTake(label ?? "", out object input))
            {
                value = input == s_Click ? !value : To<bool>(input);
                GUI.changed = true;
            }
            Show($"{kind} {label}: {(value ? "on" : "off")}");
            return value;
        }

        internal static int Choice(string kind, string label, int selected, string[] options)
        {
            if (TryTake(label ?? kind, out object input))
            {
                selected = input is string s ? Array.IndexOf(options, s) : To<int>(input);
                GUI.changed = true;
            }
            string shown = selected >= 0 && selected < options.Length ? options[selected] : "";
            Show($"{kind} {label}: {shown}");
            return selected;
        }

        internal static Enum EnumChoice(string kind, string label, Enum selected)
        {
            if (TryTake(label ?? kind, out object input))
            {
                selected = input is string s ? (Enum)Enum.Parse(selected.GetType(), s) : (Enum)Enum.ToObject(selected.GetType(), input);
                GUI.changed = true;
            }
            Show($"{kind} {label}: {selected}");
            return selected;
        }

        internal static bool IsClick(object input) => input == s_Click;

        static T To<T>(object input)
        {
            if (input is T t) return t;
            // Typed as text: an object field takes the project's asset at that path (as one dropped on it), a vector "x,y,z".
            if (input is string path && typeof(Object).IsAssignableFrom(typeof(T)))
                return (T)(object)UnityEditor.AssetDatabase.LoadAssetAtPath(path, typeof(T));
            if (input is string xyz && typeof(T) == typeof(Vector3))
            {
                float[] v = Array.ConvertAll(xyz.Split(','), c => float.Parse(c, CultureInfo.InvariantCulture));
                return (T)(object)new Vector3(v[0], v[1], v[2]);
            }
            if (typeof(T).IsEnum)
                return input is string s ? (T)Enum.Parse(typeof(T), s) : (T)Enum.ToObject(typeof(T), input);
            return (T)Convert.ChangeType(input, typeof(T), CultureInfo.InvariantCulture);
        }

        internal static string Text(object value) => value switch
        {
            null => "None",
            Object o => (object)o == null || !o ? "None" : o.name,
            float f => f.ToString(CultureInfo.InvariantCulture),
            AnimationCurve curve => $"curve of {curve.keys.Length} keys",
            _ => value.ToString(),
        };
    }
}
