/*
 * Saves every selected transform's GameObject as a prefab in a folder the user picks, and connects
 * each object to its new prefab. The chosen absolute path is turned into an "Assets/…" path, one
 * .prefab file per object named after it, and the asset database is refreshed at the end.
 */
using System;
using System.IO;
using UnityEditor;
using UnityEngine;

public class BouncePrefabUtility
{
    private static void DoCreateSimplePrefab()
    {
        Transform[] objs = Selection.transforms;
        string localFilePath = EditorUtility.OpenFolderPanel("Folder to save Prefabs", "", "CONTENT");
        if(!String.IsNullOrEmpty(localFilePath))
        {
            // Removing the project's Assets path leaves a relative part such as "/Prefabs", which
            // is then prefixed with "Assets/".
            localFilePath = localFilePath.Replace(Application.dataPath, "");
            Debug.Log(localFilePath);
            foreach (var item in objs)
            {
                PrefabUtility.SaveAsPrefabAssetAndConnect(item.gameObject, "Assets/"+ Path.Combine(localFilePath, item.gameObject.name + ".prefab"),
                    InteractionMode.AutomatedAction);
            }
            
            AssetDatabase.Refresh();
        }

    }
}
