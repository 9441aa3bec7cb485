// Stand-in for UnityEditor.EditorUtility (editor API): keeps which objects are dirty (until the assets are saved); a save panel answers with the name typed into it (else the one it suggests), a folder panel with the path it suggests, as a user accepting it; progress bars and dialogs are printed (a dialog is answered with its ok); an open-file panel is closed without a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class EditorUtility
    {
        static readonly HashSet<Object> s_Dirty = new HashSet<Object>();

        public static void SetDirty(Object target)
        {
            lock (s_Dirty) s_Dirty.Add(target);
        }

        public static bool IsDirty(Object target)
        {
            lock (s_Dirty) return s_Dirty.Contains(target);
        }

        /// <summary>The objects that were dirty; none is any longer.</summary>
        internal static Object[] ClearDirty()
        {
            lock (s_Dirty)
            {
                var dirty = new Object[s_Dirty.Count];
                s_Dirty.CopyTo(dirty);
                s_Dirty.Clear();
                return dirty;
            }
        }

        public static void FocusProjectWindow()
        {
        }

        /// <summary>
        /// The name typed into the panel's "Save As" field (GUIDriver.Set) is saved under, else the one suggested;
        /// printed, and answered as a user pressing Save. As the editor's panel, it adds the extension where the name lacks it.
        /// </summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            string name = UnityEngine.GUIDriver.TryTake("Save As", out object typed) ? typed.ToString() : defaultName;
            if (!name.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase))
                name += "." + extension;
            string path = Path.Combine(directory, name).Replace('\\', '/');
            Console.WriteLine($"[{title}] Save As: {name}");
            return path;
        }

        public static string OpenFolderPanel(string title, string folder, string defaultName)
            => Path.GetFullPath(Path.Combine(folder, defaultName)).Replace('\\', '/');

        /// <summary>Copies every field of the source (below the engine's Object) onto the destination, an object of the same type.</summary>
        public static void CopySerialized(Object source, Object dest)
        {
            // A texture's pixels are in native memory of its own: they are copied, not shared.
            if (source is UnityEngine.Texture2D sourceTexture && dest is UnityEngine.Texture2D destTexture)
            {
                destTexture.CopyFrom(sourceTexture);
                return;
            }
            for (Type t = source.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(dest, field.GetValue(source));
        }

        /// <summary>Printed; answered with ok, as a user pressing it.</summary>
        public static bool DisplayDialog(string title, string message, string ok)
        {
            Console.WriteLine($"[{title}] {message} ({ok})");
            return true;
        }

        /// <summary>No file is suggested, so the panel is closed without one (empty path).</summary>
        public static string OpenFilePanel(string title, string directory, string extension) => "";

        /// <summary>Keeps the pixels as they are (nothing is compressed).</summary>
        public static void CompressTexture(UnityEngine.Texture2D texture, UnityEngine.TextureFormat format, UnityEditor.TextureCompressionQuality quality)
        {
        }

        public static void DisplayProgressBar(string title, string info, float progress) => Console.WriteLine($"[{title}] {info} ({progress:P0})");

        public static void ClearProgressBar()
        {
        }
    }
}
