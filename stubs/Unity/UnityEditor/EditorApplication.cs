// Stand-in for UnityEditor.EditorApplication (editor API): keeps the play mode handlers, which are told when play mode is left or entered through isPlaying; runs menu items by their path (also the Assets/Create items of [CreateAssetMenu]); opens a project folder; Step runs one editor tick.
using System;
using System.IO;
using System.Reflection;

namespace UnityEditor
{
    public static class EditorApplication
    {
        public static event Action<PlayModeStateChange> playModeStateChanged;

        public delegate void CallbackFunction();

        /// <summary>Called on every editor tick; plain: the stand-in keeps the handlers.</summary>
        public static CallbackFunction update;


        /// <summary>
        /// Setting it leaves or enters play mode as the editor does: the handlers are told before and
        /// after Application.isPlaying changes.
        /// </summary>
        public static bool isPlaying
        {
            get => UnityEngine.Application.isPlaying;
            set
            {
                if (value == UnityEngine.Application.isPlaying)
                    return;
                ChangePlayModeState(value ? PlayModeStateChange.ExitingEditMode : PlayModeStateChange.ExitingPlayMode);
                UnityEngine.Application.s_IsPlaying = value;
                ChangePlayModeState(value ? PlayModeStateChange.EnteredPlayMode : PlayModeStateChange.EnteredEditMode);
            }
        }

        /// <summary>
        /// Runs the menu item at the path (its static MenuItem method) as the editor does when it is chosen;
        /// false when there is no such item or its validate function disables it.
        /// </summary>
        public static bool ExecuteMenuItem(string menuItemPath)
        {
            MethodInfo item = null;
            MethodInfo validate = null;
            foreach (MethodInfo method in TypeCache.GetMethodsWithAttribute<MenuItem>())
                foreach (MenuItem attribute in method.GetCustomAttributes<MenuItem>(false))
                    if (attribute.menuItem == menuItemPath && method.IsStatic)
                    {
                        if (attribute.validate) validate ??= method;
                        else item ??= method;
                    }
            if (item == null)
                return CreateAssetMenuItem(menuItemPath);
            if (validate != null && !(bool)validate.Invoke(null, null))
                return false;
            try
            {
                item.Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                // As in the editor, an exception of the menu item is logged.
                UnityEngine.Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        /// <summary>
        /// The Assets/Create item the editor makes for a ScriptableObject's [CreateAssetMenu] (its menuName, else its
        /// type's name): creates the asset (its fileName, else "New " and the type's name) and selects it.
        /// </summary>
        static bool CreateAssetMenuItem(string menuItemPath)
        {
            foreach (Type type in TypeCache.GetTypesWithAttribute<UnityEngine.CreateAssetMenuAttribute>())
            {
                var attribute = type.GetCustomAttribute<UnityEngine.CreateAssetMenuAttribute>();
                if ("Assets/Create/" + (attribute.menuName ?? type.Name) != menuItemPath) continue;
                ProjectWindowUtil.CreateAsset(UnityEngine.ScriptableObject.CreateInstance(type), (attribute.fileName ?? "New " + type.Name) + ".asset");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the project in the folder (made if missing): it becomes the current directory, Application.dataPath
        /// is its Assets folder, and nothing of the project open before stays loaded or selected.
        /// </summary>
        public static void OpenProject(string projectPath, params string[] args)
        {
            string full = Path.GetFullPath(projectPath);
            s_StartDirectory ??= Directory.GetCurrentDirectory();
            Directory.CreateDirectory(Path.Combine(full, "Assets"));
            Directory.SetCurrentDirectory(full);
            UnityEngine.Application.s_DataPath = Path.Combine(full, "Assets").Replace('\\', '/');
            AssetDatabase.Reset();
            Selection.activeObject = null;
        }

        /// <summary>
        /// Stand-in only: closes the open project: the program's own folders again (Application.dataPath under
        /// run/), the directory the program started in, nothing loaded or selected.
        /// </summary>
        public static void CloseProject()
        {
            if (s_StartDirectory != null) Directory.SetCurrentDirectory(s_StartDirectory);
            UnityEngine.Application.s_DataPath = null;
            AssetDatabase.Reset();
            Selection.activeObject = null;
        }

        static string s_StartDirectory;

        /// <summary>
        /// Stand-in only: one tick of the editor, as it runs several times a second: the update callbacks,
        /// then the Update of each open window.
        /// </summary>
        public static void Step()
        {
            update?.Invoke();
            foreach (EditorWindow window in new System.Collections.Generic.List<EditorWindow>(EditorWindow.openWindows))
                window.Send("Update");
        }

        /// <summary>
        /// Stand-in only: what the editor does when play mode changes, i.e. tells the handlers.
        /// </summary>
        internal static void ChangePlayModeState(PlayModeStateChange state)
        {
            playModeStateChanged?.Invoke(state);
        }
    }
}
