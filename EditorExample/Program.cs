using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Does the editor's part for the editor parts, and no more: opens a small project, runs a menu item by
/// its path, opens windows and draws them for a few frames, draws the inspector of a component that has
/// a CustomEditor, and prints what each shows.
/// Usage: EditorExample [--project DIR] [--frames N]
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // The default project is made anew each run; a project given is opened as it is.
        string project = Path.Combine(AppContext.BaseDirectory, "run", "ExampleProject");
        if (Directory.Exists(project)) Directory.Delete(project, true);
        int frames = 3;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--project") project = args[++i];
            else if (args[i] == "--frames") frames = int.Parse(args[++i]);
        }

        EditorApplication.OpenProject(project);
        EditorApplication.isPlaying = false;
        Console.WriteLine("Project: " + Directory.GetCurrentDirectory());

        RunMenuItem();
        DrawWindows(frames);
        DrawInspector();

        EditorApplication.CloseProject();
        return 0;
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
