using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GraphProcessor;
using UnityEditor;
using UnityEditor.Experimental.GraphView;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

/// <summary>
/// Does the editor's part for the editor parts, and no more: opens a small project, runs a menu item by
/// its path, opens windows and draws them for a few frames, draws the inspector of a component that has
/// a CustomEditor, and prints what each shows. Given steps, it does them instead, in order, as a content maker
/// at the editor does: selects an asset, runs a menu item, adds a component, clicks and types into the screen drawn
/// last, picks from a graph's right-click menu, drags an edge between two of its ports, lets a frame go by.
/// Usage: EditorExample [--project DIR] [--frames N] [--select ASSET] [--menu PATH]... [--add COMPONENT] [--click LABEL]
/// [--set LABEL=VALUE] [--context PATH] [--drag OUT->IN] [--frame]
/// </summary>
public static partial class Program
{
    public static int Main(string[] args)
    {
        // The default project is made anew each run; a project given is opened as it is.
        string project = Path.Combine(AppContext.BaseDirectory, "run", "ExampleProject");
        if (Directory.Exists(project)) Directory.Delete(project, true);
        int frames = 3;
        var steps = new List<(string Option, string Value)>();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--frame") steps.Add((args[i], null));
            else if (i + 1 == args.Length) break;
            else if (args[i] == "--project") project = args[++i];
            else if (args[i] == "--frames") frames = int.Parse(args[++i]);
            else if (args[i] is "--select" or "--menu" or "--add" or "--click" or "--set" or "--context" or "--drag") steps.Add((args[i], args[++i]));
        }

        EditorApplication.OpenProject(project);
        LoadPlugins();
        EditorApplication.isPlaying = false;
        Console.WriteLine("Project: " + Directory.GetCurrentDirectory());

        if (steps.Count > 0)
        {
            RunSteps(steps, frames);
        }
        else
        {
            RunMenuItem();
            DrawWindows(frames);
            DrawInspector();
        }

        EditorApplication.CloseProject();
        return 0;
    }

    /// <summary>
    /// The project's plug-in assemblies, loaded as the editor loads them when it opens the project: each .dll under
    /// Assets/ or Packages/ with its .meta beside it, from its file (its Location); a native one is not loaded.
    /// </summary>
    static void LoadPlugins()
    {
        foreach (string folder in new[] { "Assets", "Packages" })
        {
            if (!Directory.Exists(folder)) continue;
            foreach (string dll in Directory.GetFiles(Path.GetFullPath(folder), "*.dll", SearchOption.AllDirectories))
            {
                if (!File.Exists(dll + ".meta")) continue;
                try
                {
                    Assembly.LoadFrom(dll);
                }
                catch (BadImageFormatException)
                {
                }
            }
        }
    }

    /// <summary>A script in the project is selected and the menu item writes an inspector editor for it.</summary>
    static void RunMenuItem()
    {
        Write("Assets/Game/Runtime/Game.Runtime.asmdef", "{ \"name\": \"Game.Runtime\" }");
        Write("Assets/Game/Runtime/Props/Crate.cs", "using UnityEngine;\n\npublic class Crate : MonoBehaviour\n{\n    public float Weight;\n}\n");
        AssetDatabase.Refresh();
        Selection.activeObject = AssetDatabase.LoadMainAssetAtPath("Assets/Game/Runtime/Props/Crate.cs");

        const string item = "Assets/Editor/Create Inspector Editor for Selected";
        Heading($"Menu item \"{item}\" (selected: {AssetDatabase.GetAssetPath(Selection.activeObject)})");
        bool ran = EditorApplication.ExecuteMenuItem(item);
        Console.WriteLine(ran ? "ran" : "disabled or missing");
        string selected = AssetDatabase.GetAssetPath(Selection.activeObject);
        Console.WriteLine("selected now: " + selected);
        if (ran && selected.EndsWith(".cs"))
            Console.Write(File.ReadAllText(Path.Combine(Directory.GetCurrentDirectory(), selected)));
    }

    /// <summary>The curve generator and the thumbnail editor of a prefab are opened and drawn each frame; on the second frame a curve is drawn into the first.</summary>
    static void DrawWindows(int frames)
    {
        AnimCurveGenWindow.Init();
        var barrel = new GameObject("Barrel");
        AssetDatabase.CreateFolder("Assets", "Props");
        GameObject prefab = PrefabUtility.SaveAsPrefabAssetAndConnect(barrel, "Assets/Props/Barrel.prefab", InteractionMode.AutomatedAction);
        PrefabThumbnails.EditPrefabThumbnail.Open(prefab);

        for (int frame = 1; frame <= frames; frame++)
        {
            if (frame == 2)
                GUIDriver.Set("CurveField", new AnimationCurve(new Keyframe(0f, 0f, 0f, 2f), new Keyframe(1f, 1f, 0f, 0f)));
            foreach (EditorWindow window in EditorWindow.openWindows.ToList())
            {
                window.Repaint();
                Heading($"Frame {frame}, window \"{window.titleContent.text}{window.name}\" ({window.GetType().Name})");
                Print(GUIDriver.Shown);
            }
        }

        foreach (EditorWindow window in EditorWindow.openWindows.ToList())
            window.Close();
        Object.DestroyImmediate(barrel);
    }

    /// <summary>The inspector of a box collider (its CustomEditor), before and after its size is typed in.</summary>
    static void DrawInspector()
    {
        var crate = new GameObject("Crate");
        var box = crate.AddComponent<BounceBoxCollider>();
        Editor editor = Editor.CreateEditor(box);

        Heading($"Inspector of {box.GetType().Name} ({editor.GetType().Name})");
        Print(GUIDriver.Pass(editor.OnInspectorGUI));

        GUIDriver.Set("Size", new Vector3(2f, 0.5f, 1f));
        GUIDriver.Click("Show original");
        Heading("Same inspector, Size typed in and \"Show original\" opened");
        Print(GUIDriver.Pass(editor.OnInspectorGUI));
        Console.WriteLine($"collider size: {box.Size}, dirty: {EditorUtility.IsDirty(box)}");

        Object.DestroyImmediate(crate);
    }

    /// <summary>
    /// The steps in order. The window a step brings up (gives the focus) is drawn: one it opened or asked
    /// for (a menu item of an open window brings it back), else, when the selection changed, the inspector.
    /// Clicks and values (one after another, as in one frame) go to the window drawn last and are taken
    /// when it is drawn again; what it does not take goes on to a window it brings up, else is dropped.
    /// Then each open window is drawn for the frames.
    /// </summary>
    static void RunSteps(List<(string Option, string Value)> steps, int frames)
    {
        // The editor's scene view, which the creature editor turns to its stage.
        SceneView.lastActiveSceneView = ScriptableObject.CreateInstance<SceneView>();
        SynchronizationContext.SetSynchronizationContext(s_MainThread);
        BuildSceneToolsPrefab();
        EditorWindow last = null;
        for (int i = 0; i < steps.Count; i++)
        {
            (string option, string value) = steps[i];
            EditorWindow focused = EditorWindow.focusedWindow;
            Object selected = Selection.activeObject;
            if (option == "--select")
            {
                Selection.activeObject = AssetDatabase.LoadMainAssetAtPath(value);
                Heading($"Select \"{value}\"" + (Selection.activeObject == null ? ": no such asset" : ""));
            }
            else if (option == "--menu")
            {
                Heading($"Menu item \"{value}\"");
                Console.WriteLine(EditorApplication.ExecuteMenuItem(value) ? "ran" : "disabled or missing");
            }
            else if (option == "--add")
            {
                // The editor's Add Component: on the scene object selected, else on a new empty one; the object is selected.
                Type type = TypeCache.GetTypesDerivedFrom<Component>().FirstOrDefault(t => t.Name == value || t.FullName == value);
                var target = Selection.activeObject as GameObject;
                if (target == null || AssetDatabase.GetAssetPath(target) != "") target = new GameObject("GameObject");
                Heading($"Add Component \"{value}\" to \"{target.name}\"" + (type == null ? ": no such component" : ""));
                if (type != null) target.AddComponent(type);
                Selection.activeObject = target;
            }
            else if (option == "--context")
            {
                // The editor's right click on the graph of the window drawn last, and the menu's item at the path chosen.
                Heading($"Right click on the graph, \"{value}\"");
                var view = (last as BaseGraphWindow)?.graphView;
                var menu = new DropdownMenu();
                view?.BuildContextualMenu(new ContextualMenuPopulateEvent(menu, view, Vector2.zero));
                var action = menu.MenuItems().OfType<DropdownMenuAction>().FirstOrDefault(a => a.name == value);
                Console.WriteLine(view == null ? "no graph drawn last" : action == null ? "no such item" : "chosen");
                if (view != null && action == null) Print(menu.MenuItems().OfType<DropdownMenuAction>().Select(a => a.name));
                action?.Execute();
                if (view != null) Draw(last, "Chosen in");
            }
            else if (option == "--drag")
            {
                Drag(last as BaseGraphWindow, value);
            }
            else if (option == "--frame")
            {
                // A frame goes by: an editor tick, and the window drawn last is drawn again.
                Tick();
                if (last == null) Heading("No window drawn");
                else Draw(last, "Next frame,");
            }
            else
            {
                if (option == "--click")
                {
                    GUIDriver.Click(value);
                    s_Clicks.Add(value);
                }
                else
                {
                    int equals = value.IndexOf('=');
                    GUIDriver.Set(value.Substring(0, equals), value.Substring(equals + 1));
                }
                if (i + 1 < steps.Count && steps[i + 1].Option is "--click" or "--set") continue;
                if (last == null) Heading("No window takes the input");
                else Draw(last, "Input to");
            }

            bool inspect = Selection.activeObject != null && (option is "--select" or "--add" || Selection.activeObject != selected);
            if (EditorWindow.focusedWindow == focused && inspect)
                EditorWindow.GetWindow<Inspector>("Inspector");
            EditorWindow brought = EditorWindow.focusedWindow;
            if (brought != null && (brought != focused || (inspect && brought is Inspector)))
            {
                // A window opened from a menu item gets an editor tick first; input a window
                // did not take goes on to the one it brought up.
                if (option is "--select" or "--menu") EditorApplication.Step();
                Draw(brought, "Drawn");
                last = brought;
            }
            // A save panel's name typed in and not taken is there for the panel the next step opens.
            GUIDriver.ClearInput(option is "--click" or "--set" ? "Save As" : null);
            s_Clicks.Clear();
        }

        for (int frame = 1; frame <= frames; frame++)
        {
            Tick();
            foreach (EditorWindow window in EditorWindow.openWindows.ToList())
                Draw(window, $"Frame {frame},");
        }
        foreach (EditorWindow window in EditorWindow.openWindows.ToList())
            window.Close();
    }

    static readonly MainThread s_MainThread = new MainThread();
    static DateTime s_LastTick = DateTime.UtcNow;

    /// <summary>
    /// An editor tick, a tenth of a second after the last (the editor ticks several times a second, and the tools'
    /// waits are in real time): the work posted to the main thread since, then EditorApplication.Step.
    /// </summary>
    static void Tick()
    {
        TimeSpan left = s_LastTick.AddMilliseconds(100) - DateTime.UtcNow;
        if (left > TimeSpan.Zero) Thread.Sleep(left);
        s_LastTick = DateTime.UtcNow;
        s_MainThread.Run();
        EditorApplication.Step();
    }

    /// <summary>The editor's main thread: the continuations of the tools' async methods are posted to it and run at its next tick.</summary>
    sealed class MainThread : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> _posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => _posted.Enqueue((d, state));

        /// <summary>Runs the work posted so far; an exception is logged, as the editor does.</summary>
        public void Run()
        {
            for (int count = _posted.Count; count > 0 && _posted.TryDequeue(out var work); count--)
            {
                try
                {
                    work.Callback(work.State);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>
    /// The package's prefab the creature editor stages its creature with (not written): the scene tools with a
    /// child object for each object they refer to (the photo booth with its camera and light among them), and
    /// height markers 3 units up and just below the base.
    /// </summary>
    static void BuildSceneToolsPrefab()
    {
        var tools = Resources.Load<GameObject>("CreatureModSceneTools").AddComponent<CreatureModSceneTools>();
        GiveChildren(tools);
        tools.MaxHeightMarker.position = new Vector3(0, 3, 0);
        tools.MinHeightMarker.position = new Vector3(0, -0.1f, 0);
        tools.TargetInfos = new[] { tools.HeadTarget, tools.TorchTarget, tools.SpellTarget, tools.HitTarget }
            .Select(t => new TargetInfo { Transform = t, TargetName = t.name, ButtonText = t.name, InfoText = "" }).ToArray();
    }

    static void GiveChildren(Component component)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            bool serialized = field.IsPublic ? !field.IsDefined(typeof(NonSerializedAttribute)) : field.IsDefined(typeof(SerializeField));
            Type type = field.FieldType;
            if (!serialized || field.GetValue(component) != null || (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))) continue;
            var child = new GameObject(field.Name);
            child.transform.SetParent(component.transform);
            object value = type == typeof(GameObject) ? child : type == typeof(Transform) ? child.transform : child.AddComponent(type);
            field.SetValue(component, value);
            if (value is MonoBehaviour behaviour && type.Assembly != typeof(Component).Assembly)
                GiveChildren(behaviour);
        }
    }

    /// <summary>The labels of the buttons clicked since the last draw (a UIElements button is clicked here, when drawn).</summary>
    static readonly List<string> s_Clicks = new List<string>();

    /// <summary>Draws the window and prints what it shows: its IMGUI, and the UIElements of a graph window or inspector.</summary>
    static void Draw(EditorWindow window, string when)
    {
        Heading($"{when} window \"{window.titleContent.text}{window.name}\" ({window.GetType().Name})");
        if (!EditorWindow.openWindows.Contains(window))
        {
            Console.WriteLine("  (closed)");
            return;
        }
        window.Repaint();
        var lines = new List<string>(GUIDriver.Shown);
        var buttons = new List<Button>();
        VisualElement root = window is BaseGraphWindow graphWindow ? graphWindow.graphView : (window as Inspector)?.Root;
        if (root != null) Describe(root, 0, lines, buttons);
        Print(lines);
        foreach (Button button in buttons.Where(b => s_Clicks.Contains(b.text)))
            button.Click();
    }

    /// <summary>
    /// The editor's inspector: the editor of the selected object (its CustomEditor; built as UIElements, its
    /// root), or for a scene object its transform's fields and then its components' editors.
    /// </summary>
    sealed class Inspector : EditorWindow
    {
        Object _target;
        readonly List<Editor> _editors = new List<Editor>();

        public VisualElement Root { get; private set; }

        void OnGUI()
        {
            if (Selection.activeObject != _target || (_target is GameObject shown && shown.GetComponents<Component>().Length != _editors.Count + 1))
            {
                _target = Selection.activeObject;
                _editors.Clear();
                if (_target is GameObject go)
                    _editors.AddRange(go.GetComponents<Component>().Where(c => c is not Transform).Select(Editor.CreateEditor));
                else if (_target != null)
                    _editors.Add(Editor.CreateEditor(_target));
                Root = _target is GameObject ? null : _editors.FirstOrDefault()?.CreateInspectorGUI();
            }
            if (_target == null) return;
            if (_target is not GameObject scene)
            {
                GUILayout.Label($"{AssetDatabase.GetAssetPath(_target)} ({_editors[0].GetType().Name})");
            }
            else
            {
                GUILayout.Label($"{scene.name} (GameObject)");
                Transform t = scene.transform;
                t.localPosition = EditorGUILayout.Vector3Field("Position", t.localPosition);
                t.localEulerAngles = EditorGUILayout.Vector3Field("Rotation", t.localEulerAngles);
                t.localScale = EditorGUILayout.Vector3Field("Scale", t.localScale);
            }
            if (Root != null) return;
            foreach (Editor editor in _editors)
            {
                if (_target is GameObject) GUILayout.Label(editor.target.GetType().Name);
                editor.OnInspectorGUI();
            }
        }
    }

    /// <summary>The lines a UIElements tree shows: buttons, fields, IMGUI containers, and a graph's toolbar, nodes, ports and edges.</summary>
    static void Describe(VisualElement element, int depth, List<string> lines, List<Button> buttons)
    {
        string indent = new string(' ', 2 * depth);
        string line = element switch
        {
            BaseGraphView view => $"{view.GetType().Name} of \"{view.graph?.name}\": {view.nodeViews.Count} nodes, {view.edgeViews.Count} edges"
                + (view.graph != null && EditorUtility.IsDirty(view.graph) ? ", unsaved" : ""),
            Node node => $"Node {node.title}",
            Port port => $"Port {port.direction} {port.portName}",
            Edge edge => $"Edge {edge.output?.portName} -> {edge.input?.portName}",
            ToolbarView toolbar => $"{toolbar.GetType().Name}, buttons: {toolbar.Buttons.Count}",
            Button button => $"Button [{button.text}]",
            _ => null,
        };
        if (element is Button b) buttons.Add(b);
        if (element is IMGUIContainer imgui) lines.AddRange(imgui.Draw().Select(l => indent + l));
        if (element.GetType().GetProperty("label") is { } label && element.GetType().GetProperty("value") is { } value)
            line = $"{element.GetType().Name} {label.GetValue(element)}: {value.GetValue(element)}";
        if (line != null) lines.Add(indent + line);
        if (element is BaseNodeView nodeView)
            lines.AddRange(nodeView.nodeTarget.messages.Select((m, i) => $"{indent}  {nodeView.nodeTarget.messageTypes[i]}: {m}"));
        foreach (VisualElement child in element.Children())
            Describe(child, line != null ? depth + 1 : depth, lines, buttons);
    }

    static void Write(string assetPath, string text)
    {
        string full = Path.Combine(Directory.GetCurrentDirectory(), assetPath);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllText(full, text);
    }

    static void Heading(string text) => Console.WriteLine("\n== " + text);

    static void Print(IEnumerable<string> lines)
    {
        foreach (string line in lines)
            Console.WriteLine("  " + line);
    }
}
