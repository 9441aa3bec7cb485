/*
 * Custom inspector for TsAsset that lists its scripts and, in prefab mode, previews the asset live
 * in the scene view. OnEnable hooks EditorUpdate and limits visible layers; OnDisable undoes both
 * and frees cached data. EditorUpdate loads packed asset data once per inspected asset, keeps a
 * PrivateState for the script chosen in the inspector, and draws a frame each tick. The inspector
 * sets _activeScriptIndex and _resetPrivateState, which the next update consumes to restart the
 * preview.
 */
using Bounce.TaleSpire;
using Bounce.TaleSpire.AssetManagement;
using Spaghet;
using Spaghet.VM;
using System;
using System.Linq;
using Unity.Collections;
using UnityEditor;
using UnityEngine;
using Random = Unity.Mathematics.Random;

[CustomEditor(typeof(TsAsset))]
public class TsAssetEditor : BounceInspectorEditor<TsAsset>
{
    /// <summary>
    /// The object the current PrivateState was built for; when the inspected object differs, the
    /// state is rebuilt.
    /// </summary>
    private object _lastPreviewed;

    private PrivateState _privateState;
    private bool _resetPrivateState;
    private bool _previewing;

    /// <summary>
    /// Holds the packed asset data loaded with a persistent allocator, so Dispose must run before
    /// the cache is dropped.
    /// </summary>
    private class CachedAssetData
    {
        public readonly TsAsset SrcAsset;
        public BSR.Root<TsAsset.Packed> PackedData { get; private set; }
        public readonly AssetMeshRenderer[] Renderers;

        public CachedAssetData(TsAsset srcAsset, BSR.Root<TsAsset.Packed> packedData, AssetMeshRenderer[] renderers)
        {
            SrcAsset = srcAsset;
            PackedData = packedData;
            Renderers = renderers;
        }

        public void Dispose()
        {
            PackedData.Dispose();
            // Clearing the property keeps the disposed data from being reached again through this
            // object.
            PackedData = default;
        }
    }

    private CachedAssetData _cachedAssetData;
    
    /// <summary>
    /// Stays -1 until the first preview of an object sets it to 0.
    /// </summary>
    private int _activeScriptIndex = -1;
    private bool HaveLinkToPrefab => AssetDatabase.GetAssetPath(InspectedObject) != null;
    private bool CurrentlyEditingPrefab => BSceneTools.ObjectIsInPreviewScene(InspectedObject.gameObject);

    private void OnSceneGUI()
    {
        DisableSceneSelection();
    }

    private void OnEnable()
    {
        // The live preview only runs while the prefab is open in its own preview scene.
        if (CurrentlyEditingPrefab)
        {
            _previewing = true;

            _cachedLayerVisibility = Tools.visibleLayers;
            // A mask of 1 << 8 (256) leaves only layer 8 visible; the previous mask is saved for
            // OnDisable.
            Tools.visibleLayers = 1 << 8;

            // Removing before adding keeps a repeated OnEnable from hooking EditorUpdate twice.
            EditorApplication.update -= EditorUpdate;
            EditorApplication.update += EditorUpdate;

            var lastWindow = SceneView.lastActiveSceneView;
            if (lastWindow != null) lastWindow.Repaint();
        }
    }

    private void OnDisable()
    {
        EditorApplication.update -= EditorUpdate;

        if (_previewing)
        {
            _previewing = false;
            // Restores the layer mask saved in OnEnable.
            Tools.visibleLayers = _cachedLayerVisibility;

            var lastWindow = SceneView.lastActiveSceneView;
            if (lastWindow != null) lastWindow.Repaint();
        }

        // Frees the packed data so its memory does not outlive the inspector.
        _cachedAssetData?.Dispose();
        _cachedAssetData = null;
    }

    private int _cachedLayerVisibility = -1;

    private void EditorUpdate()
    {
        // Preview drawing stops in play mode.
        if (Application.isPlaying) return;

        DisableSceneSelection();
        var lastWindow = SceneView.lastActiveSceneView;
        Camera camera;
        // With no scene view camera, null is passed to the draw call.
        if (lastWindow == null || lastWindow.camera == null)
        {
            Debug.Log("didn't find it");
            camera = null;
        }
        else camera = lastWindow.camera;

        // Reloads when nothing is cached or the cache belongs to another asset, after freeing the
        // old data.
        if (_cachedAssetData == null || _cachedAssetData.SrcAsset != InspectedObject)
        {
            _cachedAssetData?.Dispose();
            _cachedAssetData = null;

            InspectedObject.Rebuild();
            // If loading fails, the cache stays null, nothing is drawn this tick, and the load is
            // tried again next update.
            if (InspectedObject.TryLoad(Allocator.Persistent, out var packed))
            {
                // The renderer array itself is copied, so later changes to the asset's array do
                // not alter the cache.
                var rendererInfoClone = (AssetMeshRenderer[])InspectedObject.SubAssetRenderInfo.Clone();
                _cachedAssetData = new CachedAssetData(InspectedObject, packed, rendererInfoClone);
            }
        }

        if (_cachedAssetData != null)
        {
            var time = Time.realtimeSinceStartup;
            if (_resetPrivateState || _lastPreviewed != InspectedObject)
            {
                // A new object starts at the first script, while a requested reset keeps the
                // chosen script.
                if (!_resetPrivateState)
                {
                    _activeScriptIndex = 0;
                }

                _resetPrivateState = false;
                _lastPreviewed = InspectedObject;
                // Local script time is measured from now, so the preview restarts from zero.
                _privateState = new PrivateState()
                {
                    LocalTimeStartTime = time,
                    PlaceableData = default
                };
            }

            // State and script index are passed by ref, so the draw call can update them between
            // ticks.
            if (InspectedObject != null)
                AssetDebugTool.DebugDrawAsset(InspectedObject.transform, time, ref _privateState, ref _activeScriptIndex,
                    ref _cachedAssetData.PackedData.GetValue(),
                    _cachedAssetData.Renderers, camera);
        }

        // Repainting every tick keeps the preview animating without user input.
        if (lastWindow != null) lastWindow.Repaint();
    }

    public override void OnInspectorGUI()
    {
        if (!HaveLinkToPrefab)
        {
            EditorGUILayout.HelpBox("This element does not seem to be on a prefab object", MessageType.Warning);
        }
        else if (CurrentlyEditingPrefab && InspectedObject.gameObject.transform.parent != null)
        {
            EditorGUILayout.HelpBox("This element must be placed on the root object in the hierarchy",
                MessageType.Warning);
        }
        else
        {
            if (!CurrentlyEditingPrefab)
            {
                EditorGUILayout.HelpBox("This element can only be edited in prefab mode", MessageType.Info);
                // Outside prefab mode the script controls are drawn disabled; enabling is restored
                // before the base inspector.
                GUI.enabled = false;
            }
            
            if (GUILayout.Button("Rebuild"))
            {
                InspectedObject.Rebuild();
            }

            GUILayout.Label("Scripts", EditorStyles.boldLabel);

            ScriptsWidget();
            GUI.enabled = true;

            base.OnInspectorGUI();
        }
    }

    private string[] _tempScriptNames;

    private void ScriptsWidget()
    {
        var scripts = InspectedObject.Scripts;
        if (scripts == null)
        {
            GUILayout.Label("n/a");
            return;
        }

        // The names array is only reallocated when the script count changes.
        if (_tempScriptNames == null || _tempScriptNames.Length != scripts.Count)
            _tempScriptNames = new string[scripts.Count];

        // Deletion waits until the loop ends so the list is not changed while it is being drawn.
        TsAssetScript deleteMe = null;
        for (var i = 0; i < scripts.Count; i++)
        {
            var rtScript = scripts[i];
            _tempScriptNames[i] = rtScript.Name;

            using (ImguiUtils.Vertical(ToolkitStyles.skin.box))
            {
                using (ImguiUtils.Horizontal(ToolkitStyles.skin.box))
                {
                    GUILayout.Label("Name", GUILayout.Width(80));
                    rtScript.Name = EditorGUILayout.TextField(rtScript.Name);
                    if (GUILayout.Button("x", GUILayout.Width(25)))
                    {
                        deleteMe = rtScript;
                    }
                }

                if (GUILayout.Button("Open Script For Editing"))
                {
                    // Opens the script's graph, bound to this asset's transform, in a new graph
                    // window.
                    var graph = rtScript.OpenGraph(InspectedObject.transform);
                    RealtimeGraphWindow.OpenTmpGraphWindow(graph);
                }
            }

            EditorGUILayout.Separator();
        }

        if (deleteMe != null)
        {
            scripts.Remove(deleteMe);
        }
        
        if (GUILayout.Button("Add New Script"))
        {
            scripts.Add(new TsAssetScript());
        }

        EditorGUILayout.Separator();
        GUILayout.Label("Preview", EditorStyles.boldLabel);

        var previousActive = _activeScriptIndex;
        // The popup lists the names gathered in the loop above.
        _activeScriptIndex = EditorGUILayout.Popup(_activeScriptIndex, _tempScriptNames);

        // The flag is consumed by the next EditorUpdate, which rebuilds PrivateState for the
        // chosen script.
        if (GUILayout.Button("Reset State") || _activeScriptIndex != previousActive)
        {
            _resetPrivateState = true;
        }
    }
}
