/*
 * Generates editor-script boilerplate from the Project window's context menu. For a selected
 * script it finds the nearest .asmdef above it and writes a matching editor class under an
 * "Editors" folder. That folder sits beside the asmdef, or one level higher when the asmdef folder
 * is named "Runtime", and keeps the script's subfolder layout. After writing, the asset database
 * is refreshed and the new script is selected. A separate item writes an editor-window template at
 * a path picked in a save dialog. Each menu action has a validation twin with the same path that
 * enables it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEditor;
using UnityEngine;

/// <summary>
/// This is a small helper scripts that allows you to create custom editors for for scriptable objects and components
///
/// Simply select a component or a scritpable object script in the project window, right mouseclick and select Create Custom Editor
/// 
/// If no folder structure exsits it'll crate a corresponding editor folder and save the editor script to this folder
/// </summary>
public class EditorCreateHelper : Editor
{
    public static string MakeFullPathFromLocalPath(string localPath)
    {
         // Every "Assets" occurrence is removed, so "Assets/Foo/Bar.cs" becomes dataPath +
         // "/Foo/Bar.cs".
         return Application.dataPath+localPath.Replace("Assets", "");
    }

    [MenuItem("Assets/Editor/Create Inspector Editor for Selected")]
    private static void LogSelectedTransformName()
    {
        CreateCustomEditorForSelectedFile();
    }

    /// <summary>
    /// Validation function: the menu entry is enabled only when the selected asset's path contains
    /// ".cs" and does not contain "editor", ignoring case, and an asmdef lies above it.
    /// </summary>
    [MenuItem("Assets/Editor/Create Inspector Editor for Selected",true)]
    private static bool CheckIfAssetIsScriptFile()
    {
        if (Selection.activeObject != null)
        {
            var path = AssetDatabase.GetAssetPath(Selection.activeObject);
            if (path.ToLower().Contains(".cs")&&!path.ToLower().Contains("editor")&&SearchUpwardForAsmdef(path)!=null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Example: folder "&lt;project&gt;/Assets/Game/Editors/UI" and file "FooEditor.cs" give
    /// "Assets/Game/Editors/UI/FooEditor.cs" once dataPath and its separator are cut off.
    /// </summary>
    static string RelativeEditorFilePathForSelected()
    {
        var localPath = AssetDatabase.GetAssetPath(Selection.activeObject);
        var folderPath = EditorFolderPathForScript(localPath);
        var fileName = MakeEditorFileName(localPath);
        var fullFilePath = Path.Combine(folderPath, fileName);
        return Path.Combine("Assets",
            fullFilePath.Substring(Application.dataPath.Length + 1));
    }
    
    /// <summary>
    /// The path is read again from the current selection. Example: Assets/Game/Runtime/UI/Foo.cs
    /// with an asmdef in Game/Runtime gives subFolder "UI", moves up to Game because the folder is
    /// named "Runtime", and returns ".../Game/Editors/UI". Returns "" when the file is missing or
    /// no asmdef is found.
    /// </summary>
    static string EditorFolderPathForScript(string localPath)
    {
        var path = AssetDatabase.GetAssetPath(Selection.activeObject);
        // The asset path is relative and resolves against the editor's working directory, the
        // project root.
        if (File.Exists(path))
        {
            var selectedFolder = Directory.GetParent(path)?.FullName;
            var asmDef = SearchUpwardForAsmdef(path);

            var asmDefScriptFolder = asmDef == null ? null : Directory.GetParent(asmDef)?.FullName; 
            if (asmDef != null)
            {
                var asmFolder = Path.GetFileName(asmDefScriptFolder); 
      
                // Mathf.Min keeps Substring in range when the script sits directly in the asmdef
                // folder, where both lengths are equal and subFolder becomes empty.
                var subFolder = selectedFolder.Substring(Mathf.Min(selectedFolder.Length,asmDefScriptFolder.Length+1));
                if(asmFolder=="Runtime")
                    asmDefScriptFolder = Directory.GetParent(asmDefScriptFolder)?.FullName;
                return Path.Combine(asmDefScriptFolder, "Editors", subFolder);
            }
        }
      
        return "";
    }

    /// <summary>
    /// Walks from the file's folder up through its parents and returns the full path of the first
    /// file ending in "asmdef". Returns null once GetParent runs out at the filesystem root.
    /// </summary>
    static string SearchUpwardForAsmdef(string localPath )
    {
        var currentTestedFolder = localPath == null ? null : Directory.GetParent(localPath)?.FullName;
        while (currentTestedFolder!=null&&Directory.Exists(currentTestedFolder))
        {
            var separator = Directory.GetFiles(currentTestedFolder)
                .Where(x => x.EndsWith("asmdef")).ToArray();
            if (separator.Length > 0)
            {
                return separator[0];
            }

            currentTestedFolder = Directory.GetParent(currentTestedFolder)?.FullName;
        }

        return null;
    }

    
    /// <summary>
    /// Example: "Assets/UI/Foo.cs" becomes "FooEditor.cs".
    /// </summary>
    static string MakeEditorFileName(string path)
    {
        return Path.GetFileNameWithoutExtension(path) + "Editor" + Path.GetExtension(path);
    }

    /// <summary>
    /// The asset name is used as the type name in the generated CustomEditor attribute and generic
    /// base, so the script's file name must match its class name.
    /// </summary>
    static void CreateCustomEditorForSelectedFile()
    {
        var localPath = AssetDatabase.GetAssetPath(Selection.activeObject);
        var folderPath = EditorFolderPathForScript(localPath);
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        var fileName = MakeEditorFileName(localPath);
        var newPathForAssetToBeSaved = Path.Combine(folderPath, fileName);
        var sb = new StringBuilder();
        sb.AppendLine("using UnityEngine;");
        sb.AppendLine("using UnityEditor;");
        sb.AppendLine("using System.Collections;");
        sb.AppendLine("using System.Collections.Generic;");
        sb.AppendLine("");
        sb.AppendLine("[CustomEditor(typeof(" + Selection.activeObject.name + "))]");
        sb.AppendLine("public class " + Path.GetFileNameWithoutExtension(newPathForAssetToBeSaved) +
                      " : BounceInspectorEditor<" + Selection.activeObject.name + ">");
        sb.AppendLine("{");
        sb.AppendLine("");
        sb.AppendLine("     public override void OnInspectorGUI()");
        sb.AppendLine("     {");
        sb.AppendLine("     ");
        sb.AppendLine("         base.OnInspectorGUI();");
        sb.AppendLine("     }");
        sb.AppendLine("     ");
        sb.AppendLine("}");

        WriteNewFileAtLocation(newPathForAssetToBeSaved, sb.ToString());

        // This runs after WriteNewFileAtLocation has refreshed the asset database, so the new
        // script can be loaded and selected.
        GotoEditorFolder();
    }

    [MenuItem("Assets/Editor/Goto Editor Folder")]
    private static void GotoEditorFolder()
    {
        // If nothing exists at the computed path, LoadMainAssetAtPath returns null and the
        // selection is cleared.
        var myLoadPath = RelativeEditorFilePathForSelected();
        Debug.Log("Foo="+myLoadPath);
        Selection.activeObject = AssetDatabase.LoadMainAssetAtPath(myLoadPath);
    }

    [MenuItem("Assets/Editor/Goto Editor Folder", true)]
    private static bool CheckForEditorFolder()
    {
        bool folderIsAvailable = false;
        // Any exception from the path work disables the menu item instead of reporting an error.
        try
        {
            var localPath = AssetDatabase.GetAssetPath(Selection.activeObject);
            folderIsAvailable = Directory.Exists(EditorFolderPathForScript(localPath));
        }
        catch (Exception)
        {
        }
        return folderIsAvailable;
    }

    /// <summary>
    /// Same as CreateCustomEditorForSelectedFile, but the template also adds a menu item that
    /// creates an asset of the type through ScriptableObjectUtility.CreateAsset.
    /// </summary>
    static void CreateCustomEditorForSelectedScriptableObject()
    {
        var localPath = AssetDatabase.GetAssetPath(Selection.activeObject);
        var folderPath = EditorFolderPathForScript(localPath);
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        var fileName = MakeEditorFileName(localPath);
        var newPathForAssetToBeSaved = Path.Combine(folderPath, fileName);
        var sb = new StringBuilder();
        sb.AppendLine("using UnityEngine;");
        sb.AppendLine("using UnityEditor;");
        sb.AppendLine("using System.Collections;");
        sb.AppendLine("using System.Collections.Generic;");
        sb.AppendLine("");
        sb.AppendLine("[CustomEditor(typeof(" + Selection.activeObject.name + "))]");
        sb.AppendLine("public class " + Path.GetFileNameWithoutExtension(newPathForAssetToBeSaved) +
                      " : BounceInspectorEditor<" + Selection.activeObject.name + ">");
        sb.AppendLine("{");
        sb.AppendLine("[MenuItem(\"Assets/ScriptableObjects/" + Selection.activeObject.name + "\")]");
        sb.AppendLine("static void CreateAtLocation()");
        sb.AppendLine("{");
        sb.AppendLine(" ScriptableObjectUtility.CreateAsset<" + Selection.activeObject.name + ">();");
        sb.AppendLine("}");
        sb.AppendLine("");
        sb.AppendLine("     public override void OnInspectorGUI()");
        sb.AppendLine("     {");
        sb.AppendLine("     ");
        sb.AppendLine("         base.OnInspectorGUI();");
        sb.AppendLine("     }");
        sb.AppendLine("     ");
        sb.AppendLine("}");

        WriteNewFileAtLocation(newPathForAssetToBeSaved, sb.ToString());
        GotoEditorFolder();
    }

    [MenuItem("Assets/Editor/Create Inspector Editor for Selected ScriptableObject")]
    private static void LogSelectedTransformNameScriptableObject()
    {
        CreateCustomEditorForSelectedScriptableObject();
    }

    [MenuItem("Assets/Editor/Create Inspector Editor for Selected ScriptableObject", true)]
    private static bool CheckIfAssetIsScriptFileScriptableObject()
    {
        if (Selection.activeObject != null)
        {
            var path = AssetDatabase.GetAssetPath(Selection.activeObject);
            if (path.ToLower().Contains(".cs") && !path.ToLower().Contains("editor") && SearchUpwardForAsmdef(path) != null)
            {
                return true;
            }
        }

        return false;
    }
    
      [MenuItem("Assets/Editor/Create Editor Window at location")]
    private static void CreateEditorWindowAtLocation()
    {
        CreateEditorWindowAtLocation(AssetDatabase.GetAssetPath(Selection.activeObject));
    }

    [MenuItem("Assets/Editor/Create Editor Window at location", true)]
    private static bool CheckIfIsInEditorLocation()
    {
        // Enabled only for a selected folder whose path contains "editor", ignoring case.
        var localPath = AssetDatabase.GetAssetPath(Selection.activeObject);

        if (Directory.Exists(localPath)&&localPath.ToLower().Contains("editor"))
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// The dialog opens at the selected folder. The chosen file name becomes the class name, the
    /// window type and the menu entry under "BOUNCE/EditoWindows/".
    /// </summary>
    private static void CreateEditorWindowAtLocation(string path)
    {
        var pathToBeSaved = EditorUtility.SaveFilePanel("Create EditorWindow",path, "EditorWindowName", "cs");
        Debug.Log(pathToBeSaved);

        var sb = new StringBuilder();
        sb.AppendLine("using UnityEngine;");
        sb.AppendLine("using UnityEditor;");
        sb.AppendLine("using System.Collections;");
        sb.AppendLine("using System.Collections.Generic;");
        sb.AppendLine("");
        sb.AppendLine("public class " + Path.GetFileNameWithoutExtension(pathToBeSaved) +
                      " : "+"BounceEditorWindow");
        sb.AppendLine("{");
        sb.AppendLine("");
        sb.AppendLine("     [MenuItem(\"BOUNCE/EditoWindows/" + Path.GetFileNameWithoutExtension(pathToBeSaved) + "\")]");
        sb.AppendLine("     public static void Init()");
        sb.AppendLine("     {");
        sb.AppendLine("         EditorWindow.GetWindow(typeof(" + Path.GetFileNameWithoutExtension(pathToBeSaved) +
                      "), true, \" Window Title\");");
        sb.AppendLine("     }");
        sb.AppendLine("");
        sb.AppendLine("     void OnGUI()");
        sb.AppendLine("     {");
        sb.AppendLine("      ");
        sb.AppendLine("     }");
        sb.AppendLine("");
        sb.AppendLine("");
        sb.AppendLine("");
        sb.AppendLine("}");

        WriteNewFileAtLocation(pathToBeSaved, sb.ToString());
    }
      
      /// <summary>
      /// An existing file is never overwritten: the method logs a rich-text warning and returns
      /// false. After a write, the refresh makes Unity import and compile the new script.
      /// </summary>
      private static bool WriteNewFileAtLocation(string path, string content)
    {
        if (File.Exists(path))
        {
            Debug.Log("<color=orange>Editor File Already Exsists (it's at " + path + ")</color>");
            return false;
        }
        StreamWriter writer = new StreamWriter(path);
        writer.Write(content);
        writer.Close();
        writer.Dispose();

        AssetDatabase.Refresh();
        return true;
    }
}
