/*
 * Inspector for the thumbnail collection asset: shows how many prefab previews are stored and,
 * behind a foldout, a button that deletes them all.
 */
using UnityEditor;
using UnityEngine;

[CustomEditor(typeof(PrefabThumbnailCollection))]
public class PrefabTumbnailCollectionEditor : Editor
{
    private bool _options;

    public override void OnInspectorGUI()
    {
        var myTarget = target as PrefabThumbnailCollection;

        GUILayout.Label("Prefab Previews Catched: " + myTarget._assetGUID.Count, EditorStyles.largeLabel);
        _options = EditorGUILayout.Foldout(_options, "Options (Causion)");
        if (_options)
            if (GUILayout.Button("CLEAR"))
                PrefabThumbnails.DeleteAllAssets();
    }
}
