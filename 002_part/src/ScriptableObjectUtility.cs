/*
 * Editor helpers for creating and loading ScriptableObject assets. CreateAsset places a new
 * instance beside the current selection, and GetAssetAtLocation loads an asset or creates it and
 * its folders. MakeLocalAssetPath turns absolute paths into project-relative ones.
 */
using System.IO;
using UnityEditor;
using UnityEngine;

public static class ScriptableObjectUtility
{
    public static void CreateAsset<T>() where T : ScriptableObject
    {
        var path = AssetDatabase.GetAssetPath(Selection.activeObject);
        CreateAsset<T>(path, "");
    }

    public static void CreateAsset<T>(string name) where T : ScriptableObject
    {
        var path = AssetDatabase.GetAssetPath(Selection.activeObject);
        CreateAsset<T>(path, name);
    }

    public static void CreateAsset<T>(string path, string name) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();

        // No selection gives an empty path, so the asset goes to the Assets root.
        if (path == "")
        {
            path = "Assets";
        }
        else if (Path.GetExtension(path) != "")
        {
            // A selected file is reduced to its folder by cutting off the file name.
            path = path.Substring(0, path.Length - Path.GetFileName(path).Length);
        }

        string assetPathAndName = "";

        if (string.IsNullOrEmpty(name))
        {
            // Without a name, the path is made unique. For folder "Assets/Data" and type Foo,
            // "Assets/Data/New Foo.asset" gets a number appended if already taken. ToString
            // includes any namespace.
            assetPathAndName = AssetDatabase.GenerateUniqueAssetPath(path + "/New " + typeof(T).ToString() + ".asset");
        }
        else
        {
            assetPathAndName = path + "/" + name + ".asset";
        }

        Debug.Log(assetPathAndName);

        AssetDatabase.CreateAsset(asset, assetPathAndName);
        AssetDatabase.SaveAssets();
        EditorUtility.FocusProjectWindow();
        Selection.activeObject = asset;
    }

    public static T GetAssetAtLocation<T>(string path) where T : ScriptableObject
    {
        var asset = AssetDatabase.LoadAssetAtPath(path, typeof(T)) as T;
        if (asset == null)
        {
            T asset2 = ScriptableObject.CreateInstance<T>();
            // Creates each missing folder along the path. For "Assets/Data/Sub/x.asset" it creates
            // Data and then Data/Sub under Application.dataPath. Segments containing "." or
            // "Assets" are skipped.
            var folders = path.Split('/');
            var currentUpdatePath = "";
            foreach (var folder in folders)
                if (!folder.Contains(".") && !folder.Contains("Assets"))
                {
                    currentUpdatePath += "/" + folder;
                    if (!Directory.Exists(Application.dataPath + currentUpdatePath))
                        Directory.CreateDirectory(Application.dataPath + currentUpdatePath);
                }
            AssetDatabase.CreateAsset(asset2, path);
            AssetDatabase.SaveAssets();
            // Reloaded from disk, so the asset returned is the saved one.
            asset = AssetDatabase.LoadAssetAtPath(path, typeof(T)) as T;
        }

        return asset;
    }

    public static string MakeLocalAssetPath(string path)
    {
        // Application.dataPath ends in the project's Assets folder, so "/proj/Assets/Tex/a.png"
        // becomes "Assets/Tex/a.png"; other paths are returned unchanged.
        if (path.StartsWith(Application.dataPath))
            return "Assets" + path.Substring(Application.dataPath.Length);
        return path;
    }
}
