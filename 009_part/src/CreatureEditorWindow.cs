/*
 * Runs an editor window that builds a creature model from a user-picked mesh and textures inside a
 * dedicated scene, checks it against a list of requirements, and saves it to or loads it from a
 * packed binary mod file. On each editor tick, Update calls PrepForDraw to keep the scene and the
 * scene-tools object alive, and OnGUI then calls DrawPanel. DrawPanel copies UI choices into the
 * tools object, rebuilds the preview creature when its inputs change, and collects unmet
 * requirements in _stuffThatNeedsWork, which decides whether saving is allowed. Saving bakes the
 * creature's scene transform into one combined mesh and writes a header followed by builder data.
 * Loading reads that header, upgrades older formats to CreatureModV3, and restores the
 * content-flag and questionnaire UI state kept in static fields. Two nested classes, both advanced
 * from the draw pass, check a remote package.json for a newer version and then download, unpack
 * and reinstall the package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Security;
using System.Reflection;
using System.Text;
using BounceData;
using Bounce;
using Bounce.IO;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using BSR;
using Newtonsoft.Json.Linq;
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

// ReSharper disable once CheckNamespace

public class CreatureEditorWindow : EditorWindow {
    public const string ROOT_FILE_NAME = "root.tsMod";
    
    
    private CreatureModSceneTools? _tools;
    private static CreatureModSceneTools? _storedTools;
    public static bool _unsavedChanges = false;
    
    /// <summary>
    /// Makes the scene name unique for each loaded domain. The first GUID component is cast through
    /// int to uint, so a failed GUID generation gives -1, which becomes 4294967295 as a uint.
    /// PrepForDraw matches scene 0 by this exact name. A domain reload re-runs this initializer, so
    /// the next tick after a reload builds a new scene.
    /// </summary>
    private static readonly string SCENE_NAME = "ModdingScene" + (uint)(NGuid.TryGenerateNewGuid(out NGuid value) ? (int)value.Data.x : -1);
    private const string REPO = "com.lansarex.taleweaver";
    private const string PACKAGE_NAME = "com.lansarex.taleweaver";
    /// <summary>
    /// The folder sits beside the project's Assets folder and receives the downloaded package.
    /// Unity's asset importer skips folders whose names end in '~'. The installer registers the
    /// folder as a file: dependency.
    /// </summary>
    private const string PACKAGE_DIR_NAME = "com.lansarex.taleweaver~";
    
    public const string UNKNOWN_VERSION_STR = "0.0.0";
    
    /// <summary>
    /// Both layers are hidden by clearing bit (1 &lt;&lt; id) in Tools.visibleLayers. For id 3 that
    /// clears mask value 8. The ortho-only layer is cleared in PrepForDraw and the scale-helper
    /// layer in OnGUI.
    /// </summary>
    private const int ORTHO_ONLY_LAYER_ID = 3;
    private const int SCALE_HELPER_LAYER_ID = 31;
    /// <summary>
    /// DrawPanel marks the Mesh section as unfinished when the working mesh has more vertices than
    /// this, and that disables SAVE.
    /// </summary>
    private const int VERT_LIMIT = 60000;
    
    /// <summary>
    /// Holds the IsDevBuild answer once it has been computed, so the assembly scan runs only once
    /// per loaded domain.
    /// </summary>
    private static bool? _isDevBuildCached = null;
    
    
    private static bool _importSettingsOpen;
    
    /// <summary>
    /// One questionnaire is shared by all window instances. OnEnable replaces it, the load paths
    /// fill it, and DrawPanel copies its answers and tags into the tools object on every draw,
    /// before the SAVE button is handled.
    /// </summary>
    private static TagQuestionnaire _questionnaire;
    
    
    private static string GetProjectRootDir() {
        return Path.GetDirectoryName(Application.dataPath);
    }
    
    
    private static string GetPackageDirPath() {
        return Path.Combine(GetProjectRootDir(), PACKAGE_DIR_NAME);
    }
    
    
    /// <summary>
    /// Searches the loaded assemblies from last to first for a type named BuildRelease and returns
    /// the first match.
    /// </summary>
    static bool IsDevBuild {
        get {
            static Type? ByName(string name) {
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                for (int i = assemblies.Length - 1; i >= 0; i--) {
                    Type type = assemblies[i].GetType(name);
                    if (type != null) {
                        return type;
                    }
                }
                return null;
            }

            // When no BuildRelease type exists, the ?. chain yields null, and == true turns that
            // into false. The result is true only when the type is found and its assembly's full
            // name contains the given marker.
            return _isDevBuildCached ?? (_isDevBuildCached = ByName("BuildRelease")?.Assembly.FullName.Contains("tw-build-tools") == true).Value;
        }
    }
    
    
    /// <summary>
    /// Opens or focuses the window. OnEnable runs when the window is created and reads the version,
    /// initializes settings and creates the questionnaire.
    /// </summary>
    [MenuItem("TaleSpire/Creature Modding")]
    public static void Init() {
        GetWindow<CreatureEditorWindow>("Creature Mod");
    }
    
    
    /// <summary>
    /// Clearing the request makes the next MaybeDrawUpdateInfo call create a new
    /// NeedsUpdateRequest, which restarts the remote version check.
    /// </summary>
    [MenuItem("TaleSpire/Check For TaleWeaver Updates")]
    private static void MaybeCheckForUpdates() {
        if (ValidateMaybeCheckForUpdates()) {
            _needsUpdateRequest = null;
        }
    }
    
    
    /// <summary>
    /// This validator for the same menu path greys the item out while a version request is still in
    /// flight.
    /// </summary>
    [MenuItem("TaleSpire/Check For TaleWeaver Updates", true)]
    private static bool ValidateMaybeCheckForUpdates() {
        return _needsUpdateRequest == null || _needsUpdateRequest.HasCompleted;
    }

    /// <summary>
    /// Any tools object left from an earlier enable is destroyed, so PrepForDraw builds a new one.
    /// The version comes from the local package.json and falls back to 0.0.0 when that file can't
    /// be read.
    /// </summary>
    private void OnEnable() {
        if (_tools != null) {
            _tools.Destroy();
            _tools = null;
        }

        CurrentVersion = TryReadCurrentVersion(out string version) ? version : UNKNOWN_VERSION_STR;
        _whatsNew = new WhatsNew();

        RemoteIdCache.Init();
        TaleWeaverSettings.Init();
        Tags.InitTags();
        
        _questionnaire = new TagQuestionnaire(DbContentKind.Creature);
    }

    private void OnDisable() {
        if (_tools != null) {
            _tools.Destroy();
            _tools = null;
        }
    }

    /// <summary>
    /// Errors raised while drawing are swallowed for normal users but rethrown in a dev build.
    /// EndScrollView is in finally, so the scroll view is closed even when DrawPanel throws.
    /// </summary>
    private void OnGUI() {
        try {
            Tools.visibleLayers &= ~(1 << SCALE_HELPER_LAYER_ID);
            _scrollPos = GUILayout.BeginScrollView(_scrollPos, false, false);
            if (_tools != null) {
                DrawPanel(_tools);
            }
        } catch {
            if (IsDevBuild) {
                throw;
            }
        } finally {
            GUILayout.EndScrollView();
        }
    }

    /// <summary>
    /// Runs on every editor tick. It first clears the flag that hides update messages on the pass
    /// that advanced the version request. It then repairs the scene if needed and forces a repaint,
    /// so the window redraws continuously.
    /// </summary>
    private void Update() {
        _justCheckedForUpdate = false;
        PrepForDraw();
        Repaint();
    }

    /// <summary>
    /// May return null before the first PrepForDraw, or after OnDisable has destroyed the tools
    /// object.
    /// </summary>
    public CreatureModSceneTools GetTools() {
        return _tools;
    }
    

    /// <summary>
    /// Returns a new dictionary, so callers can change its entries without changing the window's
    /// state. The GUIContent objects inside are still shared.
    /// </summary>
    public Dictionary<NGuid, (GUIContent, ToolkitStyles.RadioBoolState)> GetContentFlagUiStates() {
        return new(_contentFlagUiStates);
    }
    

    /// <summary>
    /// Keeps the editor on one scene named SCENE_NAME with a live tools object in it. A new scene
    /// is made when no scene is loaded or when scene 0 has another name, and every other loaded
    /// scene is then closed and removed. The tools prefab is re-instantiated into a cleared scene
    /// whenever the tools object or its creature parent is gone.
    /// </summary>
    private void PrepForDraw() {
        Scene scene;
        // If there is no scene or the first one isn't the correct scene, setup the scene right
        if (EditorSceneManager.loadedSceneCount == 0 || SceneManager.GetSceneAt(0).name != SCENE_NAME) {
            // The project is switched to the Linear color space before the scene is built.
            if (PlayerSettings.colorSpace != ColorSpace.Linear) {
                PlayerSettings.colorSpace = ColorSpace.Linear;
            }
            // NewScene in its default single mode replaces the scenes that are currently loaded.
            scene = EditorSceneManager.NewScene(NewSceneSetup.EmptyScene);
            scene.name = SCENE_NAME;
        } else {
            // Otherwise the correct scene is just #0
            scene = SceneManager.GetSceneAt(0);
        }
        
        // Close any scenes that aren't the correct one
        for (int i = EditorSceneManager.loadedSceneCount - 1; i >= 0; i--) {
            // The loop runs backwards because closing a scene lowers loadedSceneCount and shifts
            // the later indices.
            Scene knownScene = SceneManager.GetSceneAt(i);
            if (knownScene.name != SCENE_NAME) {
                EditorSceneManager.CloseScene(knownScene, true);
            }
        }
        
        // Ensure the correct scene is setup for use
        if (_tools == null || _tools.WipCreatureParent == null) {
            // First time setup
            
            ClearScene(scene);
            
            // The creature parent held by this prefab instance is what the null check above tests
            // on later ticks.
            _tools = Instantiate(Resources.Load<GameObject>("CreatureModSceneTools")).GetComponent<CreatureModSceneTools>();

            // Setup the custom scene visuals
            GizmoUtils.SetupEditorUi();
            
            // Copy the camera angles
            Transform cameraTransform = _tools.DefaultSceneCameraTransform;
            // Frames the scene view on a point half a unit above the origin, looking along the
            // prefab's default camera direction, with a view size of 3.
            SceneView sceneView = SceneView.lastActiveSceneView;
            sceneView.pivot = new Vector3(0, 0.5f, 0);
            sceneView.rotation = Quaternion.LookRotation(cameraTransform.forward);
            sceneView.size = 3;
        }
        
        // Initialize tools based on current environment
        _tools.EnsureInitialized();

        // Ensure creature root is zeroed
        _tools.WipCreatureParent.position = Vector3.zero;

        // Hide the ortho-only layer in the scene view
        Tools.visibleLayers &= ~(1 << ORTHO_ONLY_LAYER_ID);
        
        // Disable scene view selection
        SceneVisibilityManager.instance.DisablePicking(_tools.ImplObjects, true);
    }
    
    /// <summary>
    /// Starts a version check lazily and advances it from the draw pass. Nothing is shown while the
    /// request runs. On the pass that advances it, _justCheckedForUpdate is set, so the failure or
    /// update message appears only after Update has cleared the flag on the next tick. When an
    /// update exists, a button starts FetchAndInstallUpdate, which is advanced here and shown as a
    /// progress bar. Once it completes, both objects are dropped, so the next pass begins a fresh
    /// version check.
    /// </summary>
    private static void MaybeDrawUpdateInfo() {
        if (_needsUpdateRequest == null) {
            _needsUpdateRequest = new NeedsUpdateRequest();
        }

        if (!_needsUpdateRequest.HasCompleted) {
            _needsUpdateRequest.Update();
            _justCheckedForUpdate = true;
            return;
        }

        // A failed request shows only a notice, and the install button is not offered.
        if (!_needsUpdateRequest.HasSucceeded && !_justCheckedForUpdate) {
            ToolkitStyles.InfoLabel("Failed to find TaleWeaverLite package info");
            return;
        }

        if (_needsUpdateRequest.NeedsUpdate && !_justCheckedForUpdate) {
            ToolkitStyles.InfoLabel("TaleWeaverLite has an update waiting");
            // The install button is disabled while an install is running, so at most one
            // FetchAndInstallUpdate exists at a time.
            GUI.enabled = _update == null;
            if (GUILayout.Button("Start install")) {
                _update = new FetchAndInstallUpdate();
            }

            if (_update != null) {
                EditorGUI.ProgressBar(GUILayoutUtility.GetRect(100, 1000, 16, 16), _update.Progress, "Updating");
                _update.Update();
                if (_update.HasCompleted) {
                    _update = null;
                    _needsUpdateRequest = null;
                }
            }

            GUILayout.Space(20);
        }
    }
    
    
    /// <summary>
    /// Returns null when there is no mesh, and ReplaceCreature turns that into showing the ghost
    /// placeholder. The textures are set on the passed material object itself, so every renderer
    /// that shares it shows them. The mesh is assigned as a shared mesh.
    /// </summary>
    private static GameObject? CreateCreature(Mesh mesh, Texture2D? albedoTexture, Texture2D? normalTexture, Texture2D? metallicGlossTexture, Texture2D paintNoiseGloss, Texture2D paintNoiseBump, Material material) {
        if (mesh == null) return null;
        GameObject creature = new GameObject("Creature");
        MeshFilter meshFilter = creature.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = creature.AddComponent<MeshRenderer>();

        material.SetTexture("_MainTex", albedoTexture);
        material.SetTexture("_BumpMap", normalTexture);
        material.SetTexture("_MetallicGlossMap", metallicGlossTexture);
        material.SetTexture("_PaintNoiseGloss", paintNoiseGloss);
        material.SetTexture("_PaintNoiseBump", paintNoiseBump);

        meshFilter.sharedMesh = mesh;
        meshRenderer.sharedMaterial = material;
        
        return creature;
    }

    /// <summary>
    /// Resets the stage and the parent to the origin, destroys every child of the parent, and gives
    /// the new creature the local pose of the last child destroyed. For example, a creature the
    /// user moved to (0, 0.2, 0) and turned 90 degrees keeps that pose when its texture is swapped.
    /// When there was no earlier child, the new creature gets the origin, the identity rotation and
    /// unit scale. A null creature turns the ghost on instead.
    /// </summary>
    private static void ReplaceCreature(CreatureModSceneTools tools, GameObject? creature) {
        Transform stage = tools.Stage;
        Transform parent = tools.WipCreatureParent;

        stage.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
        parent.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

        Vector3 oldPos = Vector3.zero;
        Quaternion oldRot = Quaternion.identity;
        Vector3 oldScale = Vector3.one;

        // DestroyImmediate removes the child at once, so index 0 always holds the next remaining
        // child, and the loop ends when the parent has none.
        while (parent.childCount != 0) {
            GameObject go = parent.GetChild(0).gameObject;
            Transform tr = go.transform;

            oldPos = tr.localPosition;
            oldRot = tr.localRotation;
            oldScale = tr.localScale;
            DestroyImmediate(go);
        }

        if (creature == null) {
            tools.Ghost.SetActive(true);
            return;
        }
        
        tools.Ghost.SetActive(false);
        creature.transform.SetParent(parent);
        
        Transform ct = creature.transform;
        ct.SetLocalPositionAndRotation(oldPos, oldRot);
        ct.localScale = oldScale;
    }
    
    /// <summary>
    /// Clears the remembered metallic texture used by the smoothness toggle, destroys the tools
    /// object's contents, and sets every content flag back to Unset, so the user must answer them
    /// again before saving.
    /// </summary>
    public static void ResetCreature(CreatureModSceneTools tools) {
        _originalMetallicGloss = null;
        tools.Destroy();
        ResetContentFlagStates();
        _questionnaire.ResetQuestionnaire();
    }
    
    
    
    /// <summary>
    /// Prompts for a target path, starting at the last saved path or at the project root. It saves
    /// with a newly generated ID, so both a first SAVE and CLONE get a new ID. When the dialog is
    /// cancelled it returns an empty string and nothing is saved.
    /// </summary>
    private static bool SaveBoardAssetAs(CreatureModSceneTools tools) {
        if (EditorUtility.SaveFilePanel("Save Creature", string.IsNullOrEmpty(tools.LastFilePath) ? Path.Combine(Application.dataPath, "..") : tools.LastFilePath, "", "tsMod") is { } path && !string.IsNullOrEmpty(path)) {
            SaveBoardAsset(tools, path, true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Hard-asserts that the creature parent holds exactly one child, which is the creature that
    /// ReplaceCreature placed there.
    /// </summary>
    public static void SaveBoardAsset(CreatureModSceneTools tools, string path, bool forceNewId) {
        Transform creatureRoot = tools.WipCreatureParent;
        BDebug.AssertHard(creatureRoot.childCount == 1);
        Transform creature = creatureRoot.GetChild(0);
        // A new GUID is made when the asset has no ID yet, or when the caller forces one for
        // save-as and clone.
        if (tools.Id == default(ContentGuid) || forceNewId) {
            BDebug.AssertHard(NGuid.TryGenerateNewGuid(out NGuid value));
            tools.Id = new(value);
        }

        // An unset height is taken from the top of all renderers' combined bounds. For example, a
        // creature whose top reaches y = 1.8 gets a Height of 1.8.
        if (tools.Height == 0) {
            Bounds combinedBounds = GetCombinedRendererBounds(creatureRoot.gameObject);
            tools.Height = combinedBounds.max.y;
        }
        
        bool cancel = false;
        // Before an existing file is overwritten, it is read without touching the content-flag or
        // questionnaire UI. An unreadable file, or one holding a different ID, asks for
        // confirmation, and closing the dialog counts as cancel. The loaded root is disposed at
        // the end of this block.
        if (File.Exists(path)) {
            using Root<CreatureModV3> root = LoadAssetData(path, false).Data;
            if (!root.IsCreated) {
                cancel = !EditorUtility.DisplayDialog("ERROR!", $"The file you are looking to replace ({path}) does not seem to be a TaleWeaver-compatible .tsMod file!", "Overwrite Anyways");
            } else if (root.GetValue().Id != tools.Id) {
                cancel = !EditorUtility.DisplayDialog("ERROR!", $"The asset in the file you are looking to replace ({path}) has a different ID!\n\nThis indicates a different asset than the one you are trying to save. Close the window if you do not want that.", "Overwrite Anyways");
            }
        }

        if (cancel) {
            return;
        }
        
        // The 128x128 thumbnail is stored on the tools object and packed into the mod. The
        // 1280x720 photo is only written as a PNG beside the mod file.
        tools.ThumbnailTexture = tools.PhotoBooth.TakeSelfie(tools.Stage, tools.ThumbnailTransform, new int2(128, 128));
        Texture2D photoTexture = tools.PhotoBooth.TakeSelfie(tools.Stage, tools.PhotoTransform, new int2(1280, 720));

        // Builds the CreatureModV3 record in a builder with persistent allocation. The raw data it
        // produces is disposed in the finally block below.
        ref var creatureMod = ref BSR.Builder<CreatureModV3>.Create(Allocator.Persistent, out var builder);

        creatureMod.Id = tools.Id;
        creatureMod.HeadPosition = tools.HeadTarget.position;
        creatureMod.TorchPosition = tools.TorchTarget.position;
        creatureMod.SpellPosition = tools.SpellTarget.position;
        creatureMod.HitPosition = tools.HitTarget.position;
        creatureMod.Height = tools.Height;
        creatureMod.EncodedDefaultScale = CreatureModV3.EncodeScale(tools.DefaultScale);
        // The paint toggle decides which of the two shader kinds the saved creature uses.
        creatureMod.Shading = tools.UsePaint ? CreatureModV3.ShaderKind.StandardWithPaint : CreatureModV3.ShaderKind.StandardNoPaint;
        builder.Pack(ref creatureMod.Name, tools.DisplayName);
        builder.Pack(ref creatureMod.Description, tools.Description);
        
        // Generate combined mesh
        {
            // Builds one CombineInstance per sub-mesh of the working mesh, all using the
            // creature's local-to-world matrix. With mergeSubMeshes and useMatrices both true,
            // CombineMeshes produces a single sub-mesh whose vertices already include the moves,
            // rotations and scaling the user applied in the scene. For this reason
            // LoadCreatureImpl resets the creature transform to identity after loading.
            Mesh combinedMesh = new Mesh();

            Mesh wipMesh = tools.WipMesh;

            int subMeshCount = wipMesh.subMeshCount;
            Matrix4x4 worldToLocal = creature.localToWorldMatrix; 
            
            var combine = new CombineInstance[subMeshCount];
            
            for (int i = 0; i < subMeshCount; i++) {
                combine[i] = new CombineInstance {
                    lightmapScaleOffset = default,
                    mesh = wipMesh,
                    realtimeLightmapScaleOffset = default,
                    subMeshIndex = i,
                    transform = worldToLocal
                };
            }

            // Bounds and tangents are recomputed after the bake, because the matrix changes both
            // positions and normals.
            combinedMesh.CombineMeshes(combine, true, true);
            combinedMesh.RecalculateBounds();

            // Compute the tangents
            combinedMesh.RecalculateTangents();
        
            // The mesh and all four textures are packed with no compression.
            builder.PackMesh(ref builder.Allocate(ref creatureMod.Mesh), combinedMesh, UnMesh.Compression.None);
        }

        builder.PackTexture(ref builder.Allocate(ref creatureMod.AlbedoTexture), tools.AlbedoTexture, UnTex2d.Compression.None);
        builder.PackTexture(ref builder.Allocate(ref creatureMod.NormalTexture), tools.NormalTexture, UnTex2d.Compression.None);
        builder.PackTexture(ref builder.Allocate(ref creatureMod.MetallicAoRoughnessTexture), tools.MetallicGlossTexture, UnTex2d.Compression.None);
        builder.PackTexture(ref builder.Allocate(ref creatureMod.ThumbnailTexture), tools.ThumbnailTexture, UnTex2d.Compression.None);

        creatureMod.ThumbnailCapturePosition = tools.ThumbnailTransform.position;
        creatureMod.ThumbnailCaptureRotation = tools.ThumbnailTransform.rotation;
        creatureMod.PhotoCapturePosition = tools.PhotoTransform.position;
        creatureMod.PhotoCaptureRotation = tools.PhotoTransform.rotation;

        // Content flags and final tags are packed as flat arrays of IDs.
        builder.Pack(ref creatureMod.TsContentFlags, tools.ContentFlags.ToArray());
        builder.Pack(ref creatureMod.TsTags, tools.Tags.ToArray());
        
        // Custom tags are packed element by element. The array is allocated first, then each slot
        // gets its text packed and its language copied.
        var customTagsArray = builder.Allocate(ref creatureMod.CustomTags, tools.CustomTags.Count);
        for (int i = 0; i < tools.CustomTags.Count; i++) {
            builder.Pack(ref customTagsArray.ElementRef(i).Text, tools.CustomTags[i].Text);
            customTagsArray.ElementRef(i).Language = tools.CustomTags[i].Language;
        }

        // Each entry of tools.QuestionnaireAnswers becomes one inner array, giving an array of
        // arrays that InitializeQuestionnaire reads back.
        var questionnaireAnswersArray = builder.Allocate(ref creatureMod.QuestionnaireAnswers, tools.QuestionnaireAnswers.Count);
        for (int i = 0; i < creatureMod.QuestionnaireAnswers.Length; i++) {
            builder.Pack(ref questionnaireAnswersArray.ElementRef(i), tools.QuestionnaireAnswers[i].ToArray());
        }
        
        builder.Pack(ref creatureMod.QuestionnaireManualTags, tools.QuestionnaireManualTags.ToArray());
        builder.Pack(ref creatureMod.QuestionnaireExcludedTags, tools.QuestionnaireExcludedTags.ToArray());

        // Finishes the build and returns the raw bytes together with the offset of the root
        // record, which the header has to point to.
        var data = builder.CompleteRaw(Allocator.Persistent, out uint rootByte);

        try {
            // LoadAssetDataFromStream checks this header version of 1 and the CreatureMod3 format
            // ID when the file is loaded.
            FileHeader fHeader = FileHeader.Create<CreatureModV3>(1, rootByte, (uint)BounceData.Format.CreatureMod3);
        
            using FileStream stream = File.Create(path);
        
            // The file holds the unmanaged header struct followed directly by the builder bytes.
            // File.Create truncates any existing file first.
            stream.WriteUnmanaged(ref fHeader);
            stream.Write(data);
            
            // The photo's name comes from the mod path. For example, C:/mods/goblin.tsMod produces
            // C:/mods/goblin.png in the same folder.
            File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(path)!, $"{Path.GetFileNameWithoutExtension(path)}.png"), photoTexture.EncodeToPNG());

            // Recording the path makes later SAVE clicks overwrite this file. The copy becomes the
            // baseline that HasChanged compares against, which clears _unsavedChanges and enables
            // PUBLISH.
            tools.LastFilePath = path;
            _storedTools = tools.Copy();
        } finally {
            data.Dispose();
        }
    }

    /// <summary>
    /// Asks for a .tsMod file, starting at the last path or at the project root. A cancelled dialog
    /// returns the default tuple, and LoadCreature treats its null path as nothing to load.
    /// </summary>
    private static (Root<CreatureModV3> Data, string FilePath) LoadAssetData(CreatureModSceneTools tools) {
        string path = EditorUtility.OpenFilePanel(".tsMod", string.IsNullOrEmpty(tools.LastFilePath) ? Path.Combine(Application.dataPath, "..") : tools.LastFilePath, "tsMod");
        if (string.IsNullOrEmpty(path)) {
            return default;
        }

        return LoadAssetData(path, true);
    }

    /// <summary>
    /// The stream is disposed when this method returns. initContentFlagUi is false for the
    /// pre-overwrite check in SaveBoardAsset, so the window's flag and questionnaire state stay as
    /// they are.
    /// </summary>
    private static (Root<CreatureModV3> Data, string FilePath) LoadAssetData(string path, bool initContentFlagUi = true) {
        BDebug.AssertHard(!string.IsNullOrEmpty(path));
        using FileStream stream = File.OpenRead(path);
        return (LoadAssetDataFromStream(stream, initContentFlagUi), path);
    }

    /// <summary>
    /// Decides whether the scale-helper figures are shown in the orthographic preview; DrawPanel
    /// toggles it.
    /// </summary>
    private static bool _showBardForScale = false;
    
    /// <summary>
    /// This list is reused on every draw to collect the names of targets that are still at the
    /// origin.
    /// </summary>
    private static readonly List<string> tempTargetInfoStrs = new List<string>();

    private int _defaultScaleIndex = 0;
    /// <summary>
    /// The popup shows the name at an index, and DefaultScale receives the value at that same
    /// index.
    /// </summary>
    private static readonly float[] _defaultScales = { 0.5f, 1f, 2f, 3f, 4f };
    private static readonly string[] _defaultScaleNames = { "0.5", "1", "2", "3", "4" };
    private Vector2 _scrollPos = new Vector2(0, 0);
    /// <summary>
    /// _invertSmoothness is the toggle state. _pendingInvertSmoothness marks that the texture must
    /// be recomputed on this draw.
    /// </summary>
    private static bool _invertSmoothness;
    private static bool _pendingInvertSmoothness;
    /// <summary>
    /// Holds the texture the user picked, before any inversion, so turning the toggle off can
    /// restore it.
    /// </summary>
    private static Texture2D? _originalMetallicGloss;
    /// <summary>
    /// DrawPanel clears this set at the start of each draw and fills it with section names. A
    /// non-empty set disables SAVE and becomes its tooltip.
    /// </summary>
    private static readonly HashSet<string> _stuffThatNeedsWork = new HashSet<string>();

    /// <summary>
    /// Shared by the menu items and MaybeDrawUpdateInfo. A null value means the next draw starts a
    /// new check.
    /// </summary>
    private static NeedsUpdateRequest? _needsUpdateRequest;
    private static bool _justCheckedForUpdate;

    public static string CurrentVersion;
    
    private static WhatsNew? _whatsNew;
    private static FetchAndInstallUpdate? _update;

    /// <summary>
    /// While false, maturity tags are left out of the content-flag UI.
    /// </summary>
    private static readonly bool SHOW_MATURITY = false;
    /// <summary>
    /// Holds the UI state for each content flag, keyed by flag ID. Every flag starts Unset, and
    /// DrawContentFlagsUi walks the keys by position.
    /// </summary>
    private static Dictionary<NGuid, (GUIContent, ToolkitStyles.RadioBoolState)> _contentFlagUiStates = new(new [] {
        new KeyValuePair<NGuid, (GUIContent, ToolkitStyles.RadioBoolState)>(new NGuid("694bf16a-9b5f-4524-8449-40ddbe7f2fea"), (new GUIContent("Model is 2D ⓘ", "A mostly flat/2D/standee-type model"), ToolkitStyles.RadioBoolState.Unset)),
        new KeyValuePair<NGuid, (GUIContent, ToolkitStyles.RadioBoolState)>(new NGuid("005f38a1-81d9-48e8-81f2-6c33a1d7536d"), (new GUIContent("Model is unpainted ⓘ", "Model has no or just one flat color"), ToolkitStyles.RadioBoolState.Unset)),
        new KeyValuePair<NGuid, (GUIContent, ToolkitStyles.RadioBoolState)>(new NGuid("1e4b6a8e-e91a-44fa-b52c-959709f92831"), (new GUIContent("Created using AI"), ToolkitStyles.RadioBoolState.Unset)),
        new KeyValuePair<NGuid, (GUIContent, ToolkitStyles.RadioBoolState)>(Tags.MATURE_ALCOHOL, (new GUIContent("Depicts Alcohol Use"), ToolkitStyles.RadioBoolState.Unset)),
        new KeyValuePair<NGuid, (GUIContent, ToolkitStyles.RadioBoolState)>(Tags.MATURE_DRUGS, (new GUIContent("Depicts Recreational Drugs"), ToolkitStyles.RadioBoolState.Unset)),
        new KeyValuePair<NGuid, (GUIContent, ToolkitStyles.RadioBoolState)>(Tags.MATURE_VIOLENCE, (new GUIContent("Depicts Violence/Gore"), ToolkitStyles.RadioBoolState.Unset)),
        new KeyValuePair<NGuid, (GUIContent, ToolkitStyles.RadioBoolState)>(Tags.MATURE_NUDE, (new GUIContent("Depicts Nudity/Explicit"), ToolkitStyles.RadioBoolState.Unset))
    });
    
    /// <summary>
    /// Draws a Yes/No row for each flag and writes the chosen state back into the dictionary.
    /// Answered rows are mirrored into contentFlags: Yes adds the ID and No removes it. The method
    /// returns true if any visible row is still Unset. Maturity flags are skipped while
    /// SHOW_MATURITY is false, so they neither block saving nor change contentFlags.
    /// </summary>
    public static bool DrawContentFlagsUi(Dictionary<NGuid, (GUIContent, ToolkitStyles.RadioBoolState)> contentFlagStates, List<NGuid> contentFlags) {
        GUILayout.BeginVertical();
        ToolkitStyles.LabelRadioBoolHeader("Yes", "No");
        bool hasMissingFlags = false;
        for (int i = 0; i < contentFlagStates.Keys.Count; i++) {
            NGuid id = contentFlagStates.Keys.ElementAt(i);
            var (content, state) = contentFlagStates[id];
            if (!SHOW_MATURITY && Tags.IsMaturityTag(id)) {
                continue;
            }
            
            state = ToolkitStyles.LabelRadioBool(content, state);
            contentFlagStates[id] = (content, state);
            // An Unset row leaves contentFlags as it is, so a loaded flag list keeps its entry for
            // that ID until the user answers.
            if (state == ToolkitStyles.RadioBoolState.Unset) {
                hasMissingFlags = true;
            } else {
                SyncContentFlag(contentFlags, id, state == ToolkitStyles.RadioBoolState.Yes);
            }
        }
        GUILayout.EndVertical();
        return hasMissingFlags;
    }
    
    private static readonly string PUBLISHER_OPEN_NOTE = "Creature cannot be edited while Publisher is open";

    /// <summary>
    /// Draws the whole editor in sections. Each section adds its name to _stuffThatNeedsWork when
    /// its requirement fails, and the set is cleared at the start of every draw, so the SAVE gate
    /// at the bottom reflects only this pass. Along the way, the method copies questionnaire
    /// results and import settings into the tools object and rebuilds the preview creature when any
    /// input has changed.
    /// </summary>
    private static void DrawPanel(CreatureModSceneTools tools) {
        bool enabled = GUI.enabled;
        GUILayout.Space(4);

        // The version label is drawn disabled so that it looks greyed out. The guide link turns
        // enabled back on for its own button.
        GUI.enabled = false;
        GUILayout.BeginHorizontal();
        GUILayout.Label("version: " + (_needsUpdateRequest == null ? "-pending-" : _needsUpdateRequest.CurrentVersion), ToolkitStyles.skin.label);
        DrawGuideLink();
        GUILayout.EndHorizontal();
        GUI.enabled = enabled;

        // Compares the tools object with the last saved or loaded snapshot. The result gates
        // PUBLISH further down.
        _unsavedChanges = tools.HasChanged(_storedTools);
        _whatsNew.MaybeShowWhatsNew();
        
        _stuffThatNeedsWork.Clear();

        MaybeDrawUpdateInfo();

        // Disable editing while the publisher is open
        if (HasOpenInstances<Publisher>()) {
            ToolkitStyles.InfoLabel(PUBLISHER_OPEN_NOTE);
        }
        // While any Publisher window is open, every control below is disabled.
        GUI.enabled = !HasOpenInstances<Publisher>() && GUI.enabled;

        EditorGUILayout.LabelField("CREATURE INFO", EditorStyles.centeredGreyMiniLabel);
        tools.DisplayName = ToolkitStyles.LabelTextField("Display Name:", tools.DisplayName);
        // For example, a one-letter name such as "X" fails this check and "Ox" passes.
        if (tools.DisplayName.Length < 2) {
            ToolkitStyles.InfoLabel("Name must be at least 2 characters!");
            _stuffThatNeedsWork.Add("Name");
        }

        EditorGUILayout.LabelField("TAGS", EditorStyles.centeredGreyMiniLabel);

        // The button text changes from Add to Edit once any tag exists. The questionnaire window
        // receives this shared questionnaire object.
        int totalTags = _questionnaire.DrawAllTags();
        _questionnaire.AssetNames = new() { tools.DisplayName };
        if (ToolkitStyles.Button(totalTags == 0 ? " Add Tags " : " Edit Tags ", GUILayout.ExpandWidth(false))) {
            GetWindow<QuestionnaireTagWindow>("Tag Questionnaire");
            QuestionnaireTagWindow.Questionnaire = _questionnaire;
        }
        
        // These copies happen on every draw, so the tools object always holds the questionnaire's
        // latest answers and tags when SAVE is handled.
        tools.QuestionnaireAnswers = _questionnaire.SerializeQuestions();
        tools.Tags = _questionnaire.FinalTags;
        tools.QuestionnaireManualTags = _questionnaire.ManualTags;
        tools.QuestionnaireExcludedTags = _questionnaire.ExcludedTags;
        tools.CustomTags = _questionnaire.CustomTags;

        
        EditorGUILayout.LabelField("CONTENT FLAGS", EditorStyles.centeredGreyMiniLabel);
        bool hasMissingFlags = DrawContentFlagsUi(_contentFlagUiStates, tools.ContentFlags);

        if (hasMissingFlags) {
            ToolkitStyles.InfoLabel("All Content Flags must be set!");
            _stuffThatNeedsWork.Add("Content Flags");
        }

        EditorGUILayout.LabelField("MESH", EditorStyles.centeredGreyMiniLabel);
        tools.OriginalMesh = ImguiUtils.ObjectField("Mesh", tools.OriginalMesh, true);
        
        // The auto scale and auto position flags are read from the stored import settings on every
        // draw. ApplyInitialTransform uses them only when the source mesh changes.
        tools.ShouldAutoScale = CreatureModSettings.ModelAutoScale;
        tools.ShouldAutoPosition = CreatureModSettings.ModelAutoPosition;
        
        // Names the auto-import steps that are off. Both off gives "scaling and position", only
        // scaling off gives "scaling", and only position off gives "position".
        string missingImportSettingsString = "";
        if (!tools.ShouldAutoScale) {
            missingImportSettingsString = "scaling";
        }
        if (!tools.ShouldAutoPosition) {
            if (!tools.ShouldAutoScale) {
                missingImportSettingsString += " and ";
            }
            missingImportSettingsString += "position";
        }
        
        if (!string.IsNullOrWhiteSpace(missingImportSettingsString)) {
            GUILayout.BeginHorizontal();
            GUILayout.Label($"Auto {missingImportSettingsString} on import is disabled!", ToolkitStyles.skin.label);
            GUILayout.FlexibleSpace();
            // Turns both auto steps back on and stores the settings. A mesh picked later is
            // transformed with them.
            if (ToolkitStyles.Button("  Reset Import Settings  ")) {
                CreatureModSettings.ModelAutoScale = true;
                CreatureModSettings.ModelAutoPosition = true;
                TaleWeaverSettings.StoreSettings();
            }
            GUILayout.EndHorizontal();
        }
        
        // Each sub-mesh that is not made of triangles adds a warning. When no mesh is set at all,
        // the Mesh section also counts as unfinished.
        if (tools.OriginalMesh) {
            for (int i = 0; i < tools.OriginalMesh.subMeshCount; i++) {
                MeshTopology topology = tools.OriginalMesh.GetTopology(i);
                if (topology != MeshTopology.Triangles) {
                    ToolkitStyles.InfoLabel("Creature mods currently only support triangle meshes. " + $"Found a sub-mesh using {topology}");
                    _stuffThatNeedsWork.Add("Mesh");
                }
            }
        } else {
            _stuffThatNeedsWork.Add("Mesh");
        }

        if (tools.WipMesh) {
            int vertexCount = tools.WipMesh.vertexCount;
            // Shows the working mesh's vertex count, which after decimation is the reduced count.
            EditorGUILayout.IntField("VertexCount", vertexCount);
            if (vertexCount > VERT_LIMIT) {
                ToolkitStyles.InfoLabel($"Creature has {vertexCount} vertices which exceeds the max allowed count of {VERT_LIMIT}");
                _stuffThatNeedsWork.Add("Mesh");
            }

            // The decimation options appear only when a working mesh and the creature parent both
            // exist.
            if (tools.WipCreatureParent) {
                tools.UseDecimation = GUILayout.Toggle(tools.UseDecimation, "Reduce mesh complexity");
                if (tools.UseDecimation) {
                    using ImguiUtils.GLVerticalMarker _ = ImguiUtils.Vertical(ToolkitStyles.framedBackground);
                    OnLowMeshGui(tools);
                }
            }
        }

        GUILayout.Space(10);
        EditorGUILayout.LabelField("TEXTURES AND MATERIAL", EditorStyles.centeredGreyMiniLabel);

        // hasIssues is passed by reference through all three texture fields. Any problem in one of
        // them adds the Textures section and shows the fix button.
        bool hasIssues = false;
        using (ImguiUtils.Vertical(ToolkitStyles.framedBackground)) {
            tools.AlbedoTexture = UnTexField("Albedo Texture", tools.AlbedoTexture, true, ref hasIssues);
        }

        using (ImguiUtils.Vertical(ToolkitStyles.framedBackground)) {
            tools.NormalTexture = UnTexField("Normal Texture", tools.NormalTexture, false, ref hasIssues);
        }
        
        using (ImguiUtils.Vertical(ToolkitStyles.framedBackground)) {
            var tex = UnTexField("Metallic, AO, Smoothness Texture", tools.MetallicGlossTexture, false, ref hasIssues);
            // A newly picked texture becomes the original used for inversion and marks a pending
            // update, so the current toggle state is applied to it.
            if (tex != tools.MetallicGlossTexture) {
                _originalMetallicGloss = tex;
                _pendingInvertSmoothness = true;
            }

            GUILayout.BeginHorizontal(EditorStyles.helpBox);
            var newInvertSmoothness = ToolkitStyles.LabelToggle("Invert smoothness", _invertSmoothness);
            if (newInvertSmoothness != _invertSmoothness) {
                _pendingInvertSmoothness = true;
            }

            GUILayout.EndHorizontal();
            _invertSmoothness = newInvertSmoothness;
        }
        
        // The inversion runs once per change. With invert on, the texture is rebuilt from the
        // original as described below. With no original, the texture is cleared and the pending
        // flag stays set. With invert off, the original is restored.
        if (_pendingInvertSmoothness && _invertSmoothness) {
            if (_originalMetallicGloss == null) {
                tools.MetallicGlossTexture = null;
            } else {
                _pendingInvertSmoothness = false;
                Color[] colors = _originalMetallicGloss!.GetPixels();
                Texture2D tex = new Texture2D(_originalMetallicGloss.width, _originalMetallicGloss.height, TextureFormat.RGBAFloat, false);
                
                for (int i = 0; i < colors.Length; i++) {
                    // Smoothness is held in the alpha channel. For example, a pixel with alpha 0.8
                    // ends at 0.2, and one at 1 ends at 0.
                    colors[i].a = 1 - colors[i].a;
                }
                
                tex.SetPixels(colors);
                tex.Apply();
                
                tex.Compress(true);
                
                EditorUtility.CompressTexture(tex, TextureFormat.DXT5, TextureCompressionQuality.Best);
                
                // The compressed pixels are copied into a new texture created with the
                // RGBA_DXT5_UNorm graphics format, and that texture replaces the tools texture.
                var srgbTex = new Texture2D(tex.width, tex.height, GraphicsFormat.RGBA_DXT5_UNorm, TextureCreationFlags.None);
                Graphics.CopyTexture(tex, srgbTex);
                tools.MetallicGlossTexture = srgbTex;
            }
        } else if (_pendingInvertSmoothness && !_invertSmoothness) {
            _pendingInvertSmoothness = false;
            tools.MetallicGlossTexture = _originalMetallicGloss;
        }
        
        if (hasIssues) {
            _stuffThatNeedsWork.Add("Textures");
            // Only textures that come from project assets can have their importer changed. Size
            // problems are not changed by this button.
            if (GUILayout.Button("Attempt to change texture import settings to fix the issues")) {
                AttemptToFixTextureImportSettings(tools.AlbedoTexture, true);
                AttemptToFixTextureImportSettings(tools.NormalTexture, false);
                AttemptToFixTextureImportSettings(tools.MetallicGlossTexture, false);
            }
        }

        {
            var lastUsePaint = tools.UsePaint;
            tools.UsePaint = ToolkitStyles.LabelToggle("Add paint wash", tools.UsePaint);
            // The creature is rebuilt when the paint toggle, the source mesh, any texture or any
            // decimation setting differs from the last build. It is also rebuilt when a mesh is
            // set but the parent holds no creature.
            if (lastUsePaint != tools.UsePaint || tools.LastOriginalMesh != tools.OriginalMesh || tools.LastAlbedoTexture != tools.AlbedoTexture || tools.LastNormalTexture != tools.NormalTexture || tools.LastMetallicGlossTexture != tools.MetallicGlossTexture || tools.OriginalMesh != null && tools.WipCreatureParent.childCount == 0 || tools.LastUseDecimation != tools.UseDecimation || tools.LastMeshQuality != tools.MeshQuality || tools.LastMeshPush != tools.MeshPush) {
                // Only a new source mesh re-runs the initial auto scale and position transform.
                // Decimation and texture changes reuse the mesh that was already transformed.
                if (tools.LastOriginalMesh != tools.OriginalMesh) {
                    tools.OriginalTransformedMesh = tools.ApplyInitialTransform(tools.OriginalMesh ?? new Mesh(), tools.ShouldAutoScale, tools.ShouldAutoPosition);
                }
                // With decimation on and a transformed mesh present, the working mesh is a reduced
                // copy. Otherwise it is the transformed mesh itself.
                tools.WipMesh = tools.UseDecimation && tools.OriginalTransformedMesh ? LowMeshHelpers.GenerateLowMesh(tools.OriginalTransformedMesh, tools.MeshQuality, tools.MeshPush) : tools.OriginalTransformedMesh;

                ReplaceCreature(tools, CreateCreature(tools.WipMesh, tools.AlbedoTexture, tools.NormalTexture, tools.MetallicGlossTexture, tools.PaintNoiseGloss, tools.PaintNoiseBump, tools.ActiveMaterial));
                // Recording the inputs just used stops the next draw from rebuilding again.
                tools.LastOriginalMesh = tools.OriginalMesh;
                tools.LastUseDecimation = tools.UseDecimation;
                tools.LastMeshPush = tools.MeshPush;
                tools.LastMeshQuality = tools.MeshQuality;
                tools.LastAlbedoTexture = tools.AlbedoTexture;
                tools.LastNormalTexture = tools.NormalTexture;
                tools.LastMetallicGlossTexture = tools.MetallicGlossTexture;
                tools.UpdateAndPhotoThumbnail();
            }
        }

        // The dev-only button writes each texture as a PNG next to the last saved path, with the
        // suffixes _albedo, _normal and _maos.
        if (IsDevBuild && ToolkitStyles.Button("Dump Textures")) {
            if (tools.AlbedoTexture != null) {
                Color[] pixels = tools.AlbedoTexture.GetPixels();
                Texture2D tex = new Texture2D(tools.AlbedoTexture!.width, tools.AlbedoTexture!.height, TextureFormat.RGBA32, false);
                tex.SetPixels(pixels);
                tex.Apply();
                File.WriteAllBytes(tools.LastFilePath + "_albedo.png", tex.EncodeToPNG());
            }

            if (tools.NormalTexture != null) {
                Color[] pixels = tools.NormalTexture.GetPixels();
                Texture2D tex = new Texture2D(tools.NormalTexture!.width, tools.NormalTexture!.height, TextureFormat.RGBA32, false);
                tex.SetPixels(pixels.ToArray());
                tex.Apply();
                File.WriteAllBytes(tools.LastFilePath + "_normal.png", tex.EncodeToPNG());
            }
            
            if (tools.MetallicGlossTexture != null) {
                Color[] pixels = tools.MetallicGlossTexture.GetPixels();
                Texture2D tex = new Texture2D(tools.MetallicGlossTexture!.width, tools.MetallicGlossTexture!.height, TextureFormat.RGBA32, false);
                tex.SetPixels(pixels.ToArray());
                tex.Apply();
                File.WriteAllBytes(tools.LastFilePath + "_maos.png", tex.EncodeToPNG());
            }
        }
        

        GUILayout.Space(10);
        EditorGUILayout.LabelField("ORIENTATION AND SCALE", EditorStyles.centeredGreyMiniLabel);
        
        bool oldEnabled = GUI.enabled;
        // The focus buttons are disabled when there is no creature or when Publisher is open. The
        // previous enabled state is restored in finally.
        GUI.enabled = GUI.enabled && tools.WipCreatureParent.childCount != 0 && !HasOpenInstances<Publisher>();
        try {            
            var tool = Tools.current;
            // A button turns green when the creature is the current selection and the active tool
            // matches. Transform mode lights all three buttons.
            GUI.color = GUI.enabled && Selection.activeTransform == tools.WipCreatureParent.GetChild(0) && tool is Tool.Move or Tool.Transform  ? BounceColors.green : Color.white;
            if (ToolkitStyles.Button("Focus creature for translation")) {
                Selection.activeTransform = tools.WipCreatureParent.GetChild(0);
                Tools.current = Tool.Move;
            }

            GUI.color = GUI.enabled && Selection.activeTransform == tools.WipCreatureParent.GetChild(0) && tool is Tool.Rotate or Tool.Transform  ? BounceColors.green : Color.white;
            if (ToolkitStyles.Button("Focus creature for rotation")) {
                Selection.activeTransform = tools.WipCreatureParent.GetChild(0);
                Tools.current = Tool.Rotate;
            }

            GUI.color = GUI.enabled && Selection.activeTransform == tools.WipCreatureParent.GetChild(0) && tool is Tool.Scale or Tool.Rect or Tool.Transform ? BounceColors.green : Color.white;
            if (ToolkitStyles.Button("Focus creature for scaling")) {
                Selection.activeTransform = tools.WipCreatureParent.GetChild(0);
                Tools.current = Tool.Scale;
            }

            GUI.color = Color.white;
        } finally {
            GUI.enabled = oldEnabled;
        }

        // Each height marker is shown only when the creature's combined bounds pass it. With no
        // creature, both markers are hidden.
        if (tools.WipCreatureParent.childCount == 0) {
            tools.MaxHeightMarker.gameObject.SetActive(false);
            tools.MinHeightMarker.gameObject.SetActive(false);
        } else {
            Bounds bounds = GetCombinedRendererBounds(tools.WipCreatureParent.GetChild(0));
            bool tooHigh = bounds.max.y > tools.MaxHeightMarker.position.y;
            bool tooLow = bounds.min.y < tools.MinHeightMarker.position.y;
            
            tools.MaxHeightMarker.gameObject.SetActive(tooHigh);
            tools.MinHeightMarker.gameObject.SetActive(tooLow);

            string scaleWarning = "";
            if (tooHigh) {
                scaleWarning += "\nCreature extends to far upwards";
            }
            if (tooLow) {
                scaleWarning += "\nCreature extends below the base";
            }
            // The footprint limit is 1.1 units on either side of the origin. For example, a
            // creature reaching x = 1.2 or z = -1.3 gets a warning.
            if (bounds.max.x > 1.1 || bounds.min.x < -1.1) {
                scaleWarning += "\nCreature extends to far in the x axis";
            }
            if (bounds.max.z > 1.1 || bounds.min.z < -1.1) {
                scaleWarning += "\nCreature extends to far in the z axis";
            }

            if (scaleWarning != "") {
                _stuffThatNeedsWork.Add("Scale");
                ToolkitStyles.InfoLabel(scaleWarning.TrimStart());
            }
        }

        // Flooring the scale gives its popup index: 0.5 floors to 0, which names "0.5", and 1, 2,
        // 3 and 4 floor to their own indices 1 to 4.
        int defaultScaleIndex = Mathf.FloorToInt(tools.DefaultScale);
        defaultScaleIndex = EditorGUILayout.Popup("Default Scale", defaultScaleIndex, _defaultScaleNames);
        tools.DefaultScale = _defaultScales[defaultScaleIndex];
        
        using (ImguiUtils.Vertical(ToolkitStyles.framedBackground)) {
            Rect rect = GUILayoutUtility.GetRect(400, 400, 400, 400);

            Event e = Event.current;
            // A press inside the preview starts scrubbing the helper figures. A release anywhere
            // stops it.
            if (e.isMouse && e.button == 0 && e.type == EventType.MouseDown && rect.Contains(e.mousePosition)) {
                tools.ScrubScaleCreatures = true;
            }

            if (e.isMouse && e.button == 0 && e.type == EventType.MouseDrag && tools.ScrubScaleCreatures) {
                // Dragging moves the figures against the mouse at 0.006 units per pixel. For
                // example, 100 pixels to the right moves them by -0.6, clamped to the range -9 to
                // 9.
                tools.ScaleCreaturesPosition = math.clamp(tools.ScaleCreaturesPosition - (e.delta.x * 0.006f), -9f, 9f);
            }

            if (e.isMouse && e.button == 0 && e.type == EventType.MouseUp) {
                tools.ScrubScaleCreatures = false;
            }

            // The orthographic camera renders into a temporary 400x400 render texture, which is
            // drawn and then released on the same pass.
            RenderTexture rt = RenderTexture.GetTemporary(400, 400);

            tools.OrthoCam.targetTexture = rt;
            tools.OrthoCam.Render();
            using (ImguiUtils.Horizontal()) {
                DrawTexInBox(rt, rect, new Vector2(400, 400));
            }

            RenderTexture.ReleaseTemporary(rt);

            _showBardForScale = GUILayout.Toggle(_showBardForScale, "Show creatures for scale");
            tools.ScaleHelper.gameObject.SetActive(_showBardForScale);
            if (_showBardForScale) {
                tools.ScaleCreaturesPosition = GUILayout.HorizontalSlider(tools.ScaleCreaturesPosition, -9f, 9f);
                GUILayout.Space(20);

                float defaultScale = tools.DefaultScale;
                // The helper is scaled and placed inversely to the default scale. At a default
                // scale of 2, the figures are half size and half as far along x.
                tools.ScaleHelper.localScale = tools.ScaleHelperDefaultScale / defaultScale;
                Vector3 sh = tools.ScaleHelper.position;
                sh.x = tools.ScaleCreaturesPosition / defaultScale;
                sh.y = tools.ScaleHelperDefaultPosition.y / defaultScale;
                tools.ScaleHelper.position = sh;
            }
        }

        GUILayout.Space(20);

        EditorGUILayout.LabelField("POINTS OF INTEREST", EditorStyles.centeredGreyMiniLabel);

        tempTargetInfoStrs.Clear();
        foreach (TargetInfo targetInfo in tools.TargetInfos) {
            // A target still at exactly the world origin counts as unset. Unset targets block
            // saving only once a mesh is set.
            if (targetInfo.Transform.position == Vector3.zero) {
                tempTargetInfoStrs.Add(targetInfo.TargetName);
            }

            bool isActive = Selection.activeTransform == targetInfo.Transform;
            if (isActive) {
                GUI.color = BounceColors.green;
            }

            // Clicking the button of a selected target deselects it. Otherwise it selects the
            // target with the Move tool.
            if (ToolkitStyles.Button(targetInfo.ButtonText)) {
                if (Selection.activeTransform == targetInfo.Transform) {
                    Selection.activeTransform = null;
                } else {
                    Selection.activeTransform = targetInfo.Transform;
                    Tools.current = Tool.Move;
                }
            }
            
            if (isActive) {
                ToolkitStyles.InfoLabel(targetInfo.InfoText);
            }
            GUI.color = Color.white;
        }

        if (tools.OriginalMesh != null && tempTargetInfoStrs.Count != 0) {
            _stuffThatNeedsWork.Add("Targets");
            ToolkitStyles.InfoLabel("The following targets need to be set: " + string.Join(", ", tempTargetInfoStrs));
        }

        GUILayout.Space(10);
        EditorGUILayout.LabelField("IMAGE SETTINGS", EditorStyles.centeredGreyMiniLabel);

        {
            // The thumbnail camera button toggles its selection the same way, and its last 128x128
            // capture is drawn in an 84x84 box.
            Transform t = tools.ThumbnailTransform;
            if (Selection.activeTransform == t) {
                GUI.color = BounceColors.green;
            }

            if (ToolkitStyles.Button("Select Thumbnail Camera")) {
                if (Selection.activeTransform == t) {
                    Selection.activeTransform = null;
                } else {
                    Selection.activeTransform = t;
                    Tools.current = Tool.Move;
                }
            }

            GUI.color = Color.white;

            using (ImguiUtils.Horizontal()) {
                DrawTexInBox(tools.ThumbnailTexture, new Vector2(84, 84));
            }
        }
        
        {
            Transform t = tools.PhotoTransform;
            if (Selection.activeTransform == t) {
                GUI.color = BounceColors.green;
            }

            if (ToolkitStyles.Button("Select Photo Camera")) {
                if (Selection.activeTransform == t) {
                    Selection.activeTransform = null;
                } else {
                    Selection.activeTransform = t;
                    Tools.current = Tool.Move;
                }
            }
            
            GUI.color = Color.white;

            using (ImguiUtils.Horizontal()) {
                // The photo preview is laid out at 16:9, matching the 1280x720 capture made on
                // save.
                Rect r = GUILayoutUtility.GetAspectRect(16 / 9f);
            
                GUI.Box(r, "", EditorStyles.helpBox);
                GUI.DrawTexture(r, tools.ScreenshotTexture, ScaleMode.ScaleToFit, true, 16 / 9f);
            }

            if (HasOpenInstances<Publisher>()) {
                bool oldGuiEnabled = GUI.enabled;
                GUI.enabled = true;
                ToolkitStyles.InfoLabel(PUBLISHER_OPEN_NOTE);
                GUI.enabled = oldGuiEnabled;
            }

            GUILayout.Space(10);
            using (ImguiUtils.Vertical(ToolkitStyles.framedBackground)) {
                ToolkitStyles.DataLabel("GUID", tools.Id.ToString());
                ToolkitStyles.DataLabel("File Path", tools.LastFilePath);
                using (ImguiUtils.Horizontal()) {
                    // NEW clears the tools object and the flag and questionnaire UI. LOAD also
                    // stores the loaded state as the unsaved-changes baseline.
                    if (ToolkitStyles.Button("NEW")) {
                        ResetCreature(tools);
                    }

                    if (ToolkitStyles.Button("LOAD")) {
                        LoadCreature(tools, true);
                    }

                    // SAVE needs a mesh, no section with outstanding work, and no open Publisher.
                    // Otherwise its tooltip lists the sections that still need work.
                    GUI.enabled = tools.OriginalMesh != null && _stuffThatNeedsWork.Count == 0 && !HasOpenInstances<Publisher>();
                    // @formatter:off
                    string? savingHelp = _stuffThatNeedsWork.Count == 0 ?
                        null :
                        "Some sections have outstanding tasks: " + string.Join(", ", _stuffThatNeedsWork);
                    // @formatter:on
                    if (ToolkitStyles.Button(new GUIContent("SAVE", savingHelp))) {
                        // With no file path yet, SAVE acts as save-as and creates a new ID.
                        // Otherwise it overwrites the last file and keeps the ID.
                        if (string.IsNullOrWhiteSpace(tools.LastFilePath)) {
                            SaveBoardAssetAs(tools);
                        } else {
                            CreatureEditorWindow.SaveBoardAsset(tools, tools.LastFilePath, false);
                        }
                    }
                }
                
                using (ImguiUtils.Horizontal()) {
                    // CLONE always asks for a path and saves under a new ID.
                    if (ToolkitStyles.Button("CLONE CREATURE WITH NEW ID")) {
                        SaveBoardAssetAs(tools);
                    }

                    // PUBLISH is also disabled while there are unsaved changes, so only a state
                    // matching the last save or load is passed on.
                    GUI.enabled = !_unsavedChanges && GUI.enabled;
                    if (ToolkitStyles.Button(new GUIContent("PUBLISH", _unsavedChanges ? "You have unsaved changes! Save before publishing" : ""))) {
                        GetWindow<Publisher>("Publisher").PassData(ref tools);
                    }
                }
                
                GUI.enabled = true;
            }
        }
    }


    /// <summary>
    /// Shows the quality and push sliders for decimation. It renders a 300x300 preview that
    /// overlays the decimated mesh on the original one, and the user can turn the preview by
    /// dragging.
    /// </summary>
    private static void OnLowMeshGui(CreatureModSceneTools tools) {
        tools.MeshQuality = EditorGUILayout.Slider("Quality", tools.MeshQuality, 0, 1);
        tools.MeshPush = EditorGUILayout.Slider("Push", tools.MeshPush, 0, 0.05f);


        Rect rect = GUILayoutUtility.GetRect(300, 300, 300, 300);

        if (tools.WipMesh) {
            Event e = Event.current;
            if (e.isMouse && e.button == 0 && e.type == EventType.MouseDown && rect.Contains(e.mousePosition)) {
                tools.RotateLowMesh = true;
            }

            if (e.isMouse && e.button == 0 && e.type == EventType.MouseDrag && tools.RotateLowMesh) {
                // A horizontal drag turns the model about its vertical axis, and a vertical drag
                // pitches the camera.
                tools.LowMeshRotation.x -= e.delta.x;
                tools.LowMeshRotation.y += e.delta.y;
            }

            if (e.isMouse && e.button == 0 && e.type == EventType.MouseUp) {
                tools.RotateLowMesh = false;
            }

            Bounds modelBounds = tools.OriginalTransformedMesh.bounds;

            float boundsMag = modelBounds.extents.magnitude;
            // The camera distance scales with the model. For example, with an extent magnitude of
            // 0.5 the camera sits 3 units out and the far plane is at 3.55.
            float camDist = 6 * boundsMag;

            PreviewRenderUtility g = tools.PreviewRenderUtility;

            g.BeginPreview(rect, GUIStyle.none);
            try {
                g.camera.clearFlags = CameraClearFlags.Color;
                g.camera.backgroundColor = Color.grey;
                Matrix4x4 m = new Matrix4x4();
                Quaternion rot = Quaternion.Euler(tools.LowMeshRotation.y, 0, 0);
                m.SetTRS(Vector3.zero, rot, Vector3.one);
                Vector3 camOfs = new Vector3(0, 0, 1);
                g.camera.transform.rotation = rot;
                // The camera is placed by rotating a point behind the origin by the pitch, so it
                // orbits around the origin.
                g.camera.transform.position = m.MultiplyPoint3x4(-camOfs * camDist);
                g.camera.nearClipPlane = 0.3f;
                g.camera.farClipPlane = camDist + (boundsMag * 1.1f);

                Vector3 oldCenter = tools.WipMesh!.bounds.center;
                Quaternion rot2 = Quaternion.Euler(0, tools.LowMeshRotation.x, 0);
                m.SetTRS(Vector3.zero, rot2, Vector3.one);
                // Both meshes are offset by the rotated negative center of the working mesh's
                // bounds, so the model spins about its own center.
                Vector3 ofs = m.MultiplyPoint3x4(-oldCenter);
                // The first pass draws the transformed original with the backdrop material over a
                // grey clear. The second pass clears only depth, so the decimated mesh is drawn in
                // the same image.
                g.DrawMesh(tools.OriginalTransformedMesh, ofs, rot2, tools.BackdropMat, 0);
                g.Render(false, true);

                g.camera.clearFlags = CameraClearFlags.Depth;
                // The light is moved to the camera and aimed at the origin for the second pass.
                g.lights[0].transform.LookAt(Vector3.zero);
                g.lights[0].transform.position = g.camera.transform.position;
                g.DrawMesh(tools.WipMesh, ofs, rot2, tools.ActiveMaterial, 0);
                g.Render(false, true);
            } finally {
                // EndAndDrawPreview is in finally, so the preview begun above is always closed and
                // drawn.
                g.EndAndDrawPreview(rect);
            }

            int oldCount = tools.OriginalTransformedMesh.vertexCount;
            int newCount = tools.WipMesh.vertexCount;

            GUILayout.Label($"Original: {oldCount} vers, Generated: {newCount} verts");
            ToolkitStyles.InfoLabel("Note: Changing the mesh will almost certainly make your normals incorrect, so generally it's best" + "to fix this in your model authoring software of choice.");
        }
    }

    /// <summary>
    /// Drops keyboard focus first, so a focused text field does not keep showing its old edit text
    /// over the loaded values. A cancelled file dialog loads nothing.
    /// </summary>
    private static void LoadCreature(CreatureModSceneTools tools, bool addAsCompare = false) {
        GUI.FocusControl(null);

        var (data, path) = LoadAssetData(tools);
        if (!string.IsNullOrEmpty(path)) {
            LoadCreatureImpl(tools, data, path, addAsCompare);
        }
    }
    
    /// <summary>
    /// Loads from an open stream with no file path. The loaded state is not stored as the
    /// unsaved-changes baseline.
    /// </summary>
    public static void LoadCreatureFromStream(CreatureModSceneTools tools, Stream stream) {
        var data = LoadAssetDataFromStream(stream, true);
        LoadCreatureImpl(tools, data, null, false);
    }
    
    /// <summary>
    /// For a valid root, it fills the tools object, builds the creature from the transformed mesh,
    /// and resets both the parent and the creature transforms to identity, because the saved mesh
    /// already has its placement baked in. An invalid root resets the tools object instead.
    /// </summary>
    private static void LoadCreatureImpl(CreatureModSceneTools tools, Root<CreatureModV3> root, string? path, bool addAsCompare) {
        if (root.IsCreated) {
            tools.Replace(root, path);
            ReplaceCreature(tools, CreateCreature(tools.OriginalTransformedMesh!, tools.AlbedoTexture, tools.NormalTexture, tools.MetallicGlossTexture, tools.PaintNoiseGloss, tools.PaintNoiseBump, tools.ActiveMaterial));

            // The loaded metallic texture becomes the original used by the smoothness-inversion
            // toggle.
            _originalMetallicGloss = tools.MetallicGlossTexture;
            
            Transform creatureParent = tools.WipCreatureParent!;
            creatureParent.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            creatureParent.localScale = Vector3.one;
            
            Transform creature = creatureParent.GetChild(0);
            creature.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            creature.localScale = Vector3.one;
            tools.UpdateAndPhotoThumbnail();
            // With addAsCompare set, the loaded state becomes the baseline, so a freshly loaded
            // creature shows no unsaved changes.
            if (addAsCompare) {
                _storedTools = tools.Copy();
            }
        } else {
            tools.Reset();
        }
    }

    /// <summary>
    /// Destroys every root object in the scene before the tools prefab is instantiated again.
    /// </summary>
    private static void ClearScene(Scene scene) {
        List<GameObject> roots = new();
        scene.GetRootGameObjects(roots);
        for (int i = 0; i < roots.Count; i++) {
            DestroyImmediate(roots[i]);
        }
    }

    private static Bounds GetCombinedRendererBounds(Transform transform) {
        return GetCombinedRendererBounds(transform.gameObject);
    }
    
    /// <summary>
    /// Starts from the first renderer's bounds rather than from the default, so the combined box is
    /// not stretched to include the origin. With no renderers, it returns zero-size bounds at the
    /// origin.
    /// </summary>
    private static Bounds GetCombinedRendererBounds(GameObject go) {
        Renderer[] bits = go.GetComponentsInChildren<Renderer>();
        Bounds combinedBounds = default;
        for (int i = 0; i < bits.Length; i++) {
            if (i == 0) {
                combinedBounds = bits[i].bounds;
            } else {
                combinedBounds.Encapsulate(bits[i].bounds);
            }
        }
        
        return combinedBounds;
    }

    /// <summary>
    /// Draws a texture field and lists problems under it: an unsupported format, an unreadable
    /// texture, sRGB where it is not allowed, or a side longer than 2048. Any problem sets
    /// hasIssues.
    /// </summary>
    private static Texture2D UnTexField(string label, Texture2D tex, bool allowSrgb, ref bool hasIssues) {
        GUILayout.Label(label);
        Texture2D ret = ImguiUtils.ObjectField("", tex, true);
        if (ret != null) {
            string problems = "";
            UnTex2d.UnTexFormat format;
            if (!UnTex2d.TryGetFormat(ret!.graphicsFormat, out format)) {
                problems += "- Invalid texture format\n";
                hasIssues = true;
            }

            if (!ret.isReadable) {
                problems += "- Texture is not readable\n";
                hasIssues = true;
            }

            if (!allowSrgb && UnTex2d.FormatIsSrgb(format)) {
                problems += "- SRGB is not valid for this texture\n";
                hasIssues = true;
            }

            // For example, a 4096x1024 texture fails this check because its width exceeds 2048,
            // and 2048x2048 passes.
            if (math.any(new float2(ret.width, ret.height) > 2048)) {
                problems += $"- Texture has dimension that is greater than 2048. Size is {ret.width}x{ret.height}\n";
                hasIssues = true;
            }

            if (problems != "") {
                ToolkitStyles.InfoLabel(problems.Trim());
            }
        }

        return ret;
    }

    /// <summary>
    /// Changes a texture's importer for each problem found: it turns on compression for an
    /// unsupported format, enables readability and turns sRGB off where it is not allowed. It
    /// reimports only when something changed, and it does nothing for textures without an asset
    /// path.
    /// </summary>
    private static void AttemptToFixTextureImportSettings(Texture2D tex, bool allowSrgb) {
        string assetPath = AssetDatabase.GetAssetPath(tex);
        if (!string.IsNullOrEmpty(assetPath)) {
            TextureImporter importer = (TextureImporter)AssetImporter.GetAtPath(assetPath);
            bool hasChanges = false;
            
            UnTex2d.UnTexFormat format;
            if (!UnTex2d.TryGetFormat(tex.graphicsFormat, out format)) {
                importer.textureCompression = TextureImporterCompression.Compressed;
                hasChanges = true;
            }

            if (!tex!.isReadable) {
                importer.isReadable = true;
                hasChanges = true;
            }

            if (!allowSrgb && UnTex2d.FormatIsSrgb(format)) {
                importer.sRGBTexture = false;
                hasChanges = true;
            }

            if (hasChanges) {
                importer.SaveAndReimport();
            }
        }
    }

    /// <summary>
    /// Forces GUI.enabled on so the guide button stays clickable while the rest of the header is
    /// disabled, and then restores the previous state.
    /// </summary>
    private static void DrawGuideLink() {
        bool enabled = GUI.enabled;
        GUI.enabled = true;
        GUILayout.FlexibleSpace();
        if (ToolkitStyles.Button("Open TaleWeaver Lite Guide", GUILayout.ExpandWidth(false))) {
            Application.OpenURL("https://guide.example/taleweaverlite-guide");
        }

        GUI.enabled = enabled;
    }
    
    
    /// <summary>
    /// Adds the flag only when it is missing and removes it only when it is present, so repeated
    /// draws never create duplicates.
    /// </summary>
    private static void SyncContentFlag(List<NGuid> contentFlags, NGuid flagId, bool value) {
        if (value && !contentFlags.Contains(flagId)) {
            contentFlags.Add(flagId);
        } else if (!value && contentFlags.Contains(flagId)) {
            contentFlags.Remove(flagId);
        }
    }
    

    private static void DrawTexInBox(Texture? tex, Vector2 size) {
        DrawTexInBox(tex, GUILayoutUtility.GetRect(size.x, size.x, size.y, size.y), size);
    }
    
    /// <summary>
    /// Centers a box of the given size in the rect. For example, a rect centered at (200, 200) with
    /// size 84x84 gives a box at (158, 158). The texture's position is rounded up and its size
    /// rounded down to whole pixels, and its aspect comes from the size.
    /// </summary>
    private static void DrawTexInBox(Texture? tex, Rect rect, float2 size) {
        var halfSize = size / 2;
        Rect r = new Rect(((float2)rect.center - halfSize), (Vector2)size);

        GUI.Box(r, "", EditorStyles.helpBox);

        if (tex) {
            GUI.DrawTexture(new Rect(math.ceil((float2)r.position), math.floor((float2)r.size)), tex, ScaleMode.ScaleToFit, true, size.x / size.y);
        }
    }
    
    /// <summary>
    /// Reads the version field of package.json in the package folder beside Assets. Any exception,
    /// such as a missing file, returns false with a null version.
    /// </summary>
    private static bool TryReadCurrentVersion(out string version) {
        try {
            string pkgJsonPath = Path.Combine(GetPackageDirPath(), "package.json");
            Pkg pkg = JsonUtility.FromJson<Pkg>(File.ReadAllText(pkgJsonPath));
            version = pkg.version;
            return true;
        } catch {
            version = null;
            return false;
        }
    }
    
    /// <summary>
    /// Sets every known flag to Yes if it is in the list and to No otherwise. A loaded creature
    /// therefore has no Unset rows and passes the missing-flag check.
    /// </summary>
    private static void InitializeContentFlagStates(NGuid[] contentFlags) {
        for (int i = 0; i < _contentFlagUiStates.Keys.Count; i++) {
            var flagId = _contentFlagUiStates.Keys.ElementAt(i);
            if (contentFlags.Contains(flagId)) {
                _contentFlagUiStates[flagId] = (_contentFlagUiStates[flagId].Item1, ToolkitStyles.RadioBoolState.Yes);
            } else {
                _contentFlagUiStates[flagId] = (_contentFlagUiStates[flagId].Item1, ToolkitStyles.RadioBoolState.No);
            }
        }
    }
    
    private static void ResetContentFlagStates() {
        for (int i = 0; i < _contentFlagUiStates.Keys.Count; i++) {
            var flagId = _contentFlagUiStates.Keys.ElementAt(i);
            _contentFlagUiStates[flagId] = (_contentFlagUiStates[flagId].Item1, ToolkitStyles.RadioBoolState.Unset);
        }
    }
    
    /// <summary>
    /// Only the answers array is checked for validity. When it is invalid, the warning logs the
    /// validity of all four arrays and the questionnaire is reset.
    /// </summary>
    private static void InitializeQuestionnaire(ref Array<Array<NGuid>> data, ref Array<NGuid> manualTags, ref Array<NGuid> excludedTags, ref Array<CustomTagV3> customTags) {
        if (data.IsValid) {
            var customTagsRebuild = new CustomTag[customTags.Length];
            for (int i = 0; i < customTags.Length; i++) {
                customTagsRebuild[i] = new CustomTag(customTags[i].Text.GetString(), customTags[i].Language);
            }
            
            // The manual, excluded and custom tags are loaded before the answers are deserialized.
            _questionnaire.LoadDeserializedTags(manualTags.ToArray(), excludedTags.ToArray(), customTagsRebuild.ToArray());

            var deserializedIds = new List<List<NGuid>>();
            for (int i = 0; i < data.Length; i++) {
                deserializedIds.Add(new List<NGuid>(data[i].ToArray()));
            }
            _questionnaire.DeserializeQuestions(deserializedIds);
        } else {
            Debug.LogWarning($"Tried initializing questionnaire with invalid data: {data.IsValid} {manualTags.IsValid} {excludedTags.IsValid} {customTags.IsValid}");
            _questionnaire.ResetQuestionnaire();
        }
    }

    
    /// <summary>
    /// Reads the file header and checks that its version is 1. It then chooses a reader by format
    /// ID and upgrades older formats to CreatureModV3. Rejected formats return the default root,
    /// which callers detect through IsCreated.
    /// </summary>
    private static Root<CreatureModV3> LoadAssetDataFromStream(Stream stream, bool initContentFlagUi) {
        FileHeader unpacked;
        stream.ReadUnmanaged(out unpacked);

        if (unpacked.Version != 1) {
            Debug.LogError($"Invalid file header version detected: {unpacked.Version}");
            return default;
        }

        switch (unpacked.ThirdPartyValue) {
            // V0 data is upgraded, and its flags are set back to Unset, because the upgrade packs
            // no content flags.
            case (uint)BounceData.Format.CreatureMod0: {
                var data = Root<CreatureModV0>.CreateFromDataFromStream(stream, unpacked.RootByte);
                var upgradedData = UpgradeCreatureFormat(data);
                if (initContentFlagUi) {
                    ResetContentFlagStates();
                    _questionnaire.ResetQuestionnaire();
                }
                return upgradedData;
            }
            // V1 files can't be converted and are rejected with a warning.
            case (uint)BounceData.Format.CreatureMod1: {
                Debug.LogWarning($"Creature Mod format v1 is not compatible with TaleWeaver!");
                return default;
            }
            // V2 data is upgraded. Its flags are restored, but the questionnaire is reset because
            // V2 stores no answers.
            case (uint)BounceData.Format.CreatureMod2: {
                var data = Root<CreatureModV2>.CreateFromDataFromStream(stream, unpacked.RootByte);
                var upgradedData = UpgradeCreatureFormat(data);
                if (initContentFlagUi) {
                    InitializeContentFlagStates(upgradedData.GetValue().TsContentFlags.ToArray());
                    _questionnaire.ResetQuestionnaire();
                }
                return upgradedData;
            }
            // V3 data is used as it is, and both the flags and the questionnaire are restored from
            // the file.
            case (uint)BounceData.Format.CreatureMod3: {
                var data = Root<CreatureModV3>.CreateFromDataFromStream(stream, unpacked.RootByte);
                if (initContentFlagUi) {
                    InitializeContentFlagStates(data.GetValue().TsContentFlags.ToArray());
                    InitializeQuestionnaire(ref data.GetValue().QuestionnaireAnswers, ref data.GetValue().QuestionnaireManualTags, ref data.GetValue().QuestionnaireExcludedTags, ref data.GetValue().CustomTags);
                }
                return data;
            }
            default:
                break;
        }
        
        Debug.LogError($"Encountered invalid file format: {(BounceData.Format)unpacked.ThirdPartyValue}");
        return default;
    }
    
    /// <summary>
    /// Copies every V2 field into a new V3 record, repacks the mesh and the textures, and leaves
    /// the custom tags empty. The questionnaire arrays are not packed.
    /// </summary>
    public static Root<CreatureModV3> UpgradeCreatureFormat(Root<CreatureModV2> oldData) {
        Debug.Log("Upgrading creature format from v2 to newest");
        ref var oldCreature = ref oldData.GetValue();
        ref var newCreature = ref BSR.Builder<CreatureModV3>.Create(Allocator.Persistent, out var builder);
        
        newCreature.Id = oldCreature.Id;
        newCreature.HeadPosition = oldCreature.HeadPosition;
        newCreature.TorchPosition = oldCreature.TorchPosition;
        newCreature.SpellPosition = oldCreature.SpellPosition;
        newCreature.HitPosition = oldCreature.HitPosition;
        newCreature.Height = oldCreature.Height;
        newCreature.EncodedDefaultScale = oldCreature.EncodedDefaultScale;
        newCreature.Shading = oldCreature.Shading;
        builder.Pack(ref newCreature.Name, ref oldCreature.Name);
        builder.Pack(ref newCreature.Description, ref oldCreature.Description);
        builder.Pack(ref newCreature.TsContentFlags, oldCreature.TsContentFlags.ToArray());
        builder.Pack(ref newCreature.TsTags, oldCreature.TsTags.ToArray());
        builder.Pack(ref newCreature.CustomTags, Array.Empty<CustomTagV3>());
        builder.Pack(ref newCreature.GroupTag, ref oldCreature.GroupTag);
        builder.PackMesh(ref builder.Allocate(ref newCreature.Mesh), ref oldCreature.Mesh.GetValue());
        builder.PackTexture(ref builder.Allocate(ref newCreature.AlbedoTexture), ref oldCreature.AlbedoTexture.GetValue());
        builder.PackTexture(ref builder.Allocate(ref newCreature.NormalTexture), ref oldCreature.NormalTexture.GetValue());
        builder.PackTexture(ref builder.Allocate(ref newCreature.MetallicAoRoughnessTexture), ref oldCreature.MetallicAoRoughnessTexture.GetValue());
        builder.PackTexture(ref builder.Allocate(ref newCreature.ThumbnailTexture), ref oldCreature.ThumbnailTexture.GetValue());
        newCreature.ThumbnailCapturePosition = oldCreature.ThumbnailCapturePosition;
        newCreature.ThumbnailCaptureRotation = oldCreature.ThumbnailCaptureRotation;
        newCreature.PhotoCapturePosition = oldCreature.PhotoCapturePosition;
        newCreature.PhotoCaptureRotation = oldCreature.PhotoCaptureRotation;

        // The new root is built by reading the builder's bytes back through a stream. The raw data
        // is disposed in finally.
        var data = builder.CompleteRaw(Allocator.Persistent, out uint rootByte);
        try {
            var ms = data.AsUnmanagedReadStream();
            return Root<CreatureModV3>.CreateFromDataFromStream(ms, rootByte);
        } finally {
            data.Dispose();
        }
    }
    
    /// <summary>
    /// Copies the shared fields from V0 in the same way as the V2 upgrade, but packs no content
    /// flags or tags.
    /// </summary>
    public static Root<CreatureModV3> UpgradeCreatureFormat(Root<CreatureModV0> oldData) {
        Debug.Log("Upgrading creature format from v0 to newest");
        ref var oldCreature = ref oldData.GetValue();
        ref var newCreature = ref BSR.Builder<CreatureModV3>.Create(Allocator.Persistent, out var builder);
        
        newCreature.Id = oldCreature.Id;
        newCreature.HeadPosition = oldCreature.HeadPosition;
        newCreature.TorchPosition = oldCreature.TorchPosition;
        newCreature.SpellPosition = oldCreature.SpellPosition;
        newCreature.HitPosition = oldCreature.HitPosition;
        newCreature.Height = oldCreature.Height;
        newCreature.EncodedDefaultScale = oldCreature.EncodedDefaultScale;
        newCreature.Shading = oldCreature.Shading;
        builder.Pack(ref newCreature.Name, ref oldCreature.Name);
        builder.Pack(ref newCreature.Description, ref oldCreature.Description);
        builder.Pack(ref newCreature.CustomTags, Array.Empty<CustomTagV3>());
        builder.Pack(ref newCreature.GroupTag, ref oldCreature.GroupTag);
        builder.PackMesh(ref builder.Allocate(ref newCreature.Mesh), ref oldCreature.Mesh.GetValue());
        builder.PackTexture(ref builder.Allocate(ref newCreature.AlbedoTexture), ref oldCreature.AlbedoTexture.GetValue());
        builder.PackTexture(ref builder.Allocate(ref newCreature.NormalTexture), ref oldCreature.NormalTexture.GetValue());
        builder.PackTexture(ref builder.Allocate(ref newCreature.MetallicAoRoughnessTexture), ref oldCreature.MetallicAoRoughnessTexture.GetValue());
        builder.PackTexture(ref builder.Allocate(ref newCreature.ThumbnailTexture), ref oldCreature.ThumbnailTexture.GetValue());
        newCreature.ThumbnailCapturePosition = oldCreature.ThumbnailCapturePosition;
        newCreature.ThumbnailCaptureRotation = oldCreature.ThumbnailCaptureRotation;
        newCreature.PhotoCapturePosition = oldCreature.PhotoCapturePosition;
        newCreature.PhotoCaptureRotation = oldCreature.PhotoCaptureRotation;

        var data = builder.CompleteRaw(Allocator.Persistent, out uint rootByte);
        try {
            var ms = data.AsUnmanagedReadStream();
            return Root<CreatureModV3>.CreateFromDataFromStream(ms, rootByte);
        } finally {
            data.Dispose();
        }
    }

    /// <summary>
    /// A state machine that the draw pass advances once per call. It downloads the package archive
    /// into a temp folder, unpacks it, removes the installed package, copies the files into the '~'
    /// folder, adds that folder back as a local package, and then tries to clear Burst's cache.
    /// </summary>
    private class FetchAndInstallUpdate {
        private const string MASTER_ZIP_URL = "https://github.com/Lansarex/com.lansarex.taleweaver/archive/refs/heads/master.zip";
        
        private State _state;
        private DumberDownloader.Request _fetch;
        private string _dstFilePath;
        private UnityEditor.PackageManager.Requests.RemoveRequest? _uninstalledRequest;
        private UnityEditor.PackageManager.Requests.AddRequest? _installedRequest;
        private string _unzippedDir;
        

        public bool HasCompleted => _state is State.Failed or State.Succeeded;
        public bool HasSucceeded => _state is State.Succeeded;
        public float Progress { get; private set; }

        public FetchAndInstallUpdate() {
            _state = State.Initializing;
        }

        public void Update() {
            switch (_state) {
                case State.Initializing: {
                    Progress = 0;
                    // The download target is a file named by a new GUID inside the temp directory.
                    // If either the GUID or the temp directory can't be obtained, the install
                    // fails at once.
                    if (NGuid.TryGenerateNewGuid(out NGuid value) && FileUtilities.TryGetTempDir(out var tempDir) == FileUtilities.GetTempDirResult.Success) {
                        _dstFilePath = Path.Combine(tempDir, value.ToString());
                        _fetch = new DumberDownloader.Request(MASTER_ZIP_URL, _dstFilePath);
                        _state = State.Downloading;
                    } else {
                        MaybeCleanup();
                        _state = State.Failed;
                    }
                    
                    break;
                }
                case State.Downloading: {
                    if (_fetch.HasCompleted) {
                        // Progress jumps to 1 once the download finishes, whether it succeeded or
                        // not.
                        _state = _fetch.CompletedSuccessfully ? State.UnpackForInstall : State.Failed;
                        Progress = 1;
                    } else {
                        try {
                            // When the size is unknown, the bar sits at one half. Any error while
                            // computing progress shows zero.
                            Progress = _fetch.SizeKnown ? (_fetch.BytesDownloaded / _fetch.TotalByteSize) : 0.5f;
                        } catch {
                            Progress = 0;
                        }
                    }

                    break;
                }
                case State.UnpackForInstall: {
                    string path = Path.GetDirectoryName(_dstFilePath);
                    // Extracts the archive into the same directory as the downloaded file, and
                    // then expects the repository's folder name with "-master" appended.
                    ZipFile.ExtractToDirectory(_dstFilePath, path);
                    _unzippedDir = Path.Combine(path, REPO + "-master");
                    // A dev build stops here and reports success without touching the installed
                    // package.
                    if (IsDevBuild) {
                        Debug.Log("Skipping install as it would flatten the source version");
                        MaybeCleanup();
                        _state = State.Succeeded;
                    } else if (!Directory.Exists(_unzippedDir)) {
                        Debug.Log("Can't find unzipped data: " + _unzippedDir);
                        MaybeCleanup();
                        _state = State.Failed;
                    } else {
                        _uninstalledRequest = UnityEditor.PackageManager.Client.Remove(PACKAGE_NAME);
                        _state = State.WaitingOnUninstall;
                    }

                    break;
                }
                case State.WaitingOnUninstall: {
                    if (_uninstalledRequest!.IsCompleted) {
                        if (_uninstalledRequest!.Status == UnityEditor.PackageManager.StatusCode.Success) {
                            // After the package is removed, the old local copy is deleted and
                            // replaced by the unpacked files before the package is added again
                            // from that folder.
                            FileUtilities.DeleteDirectoryRecursively(GetPackageDirPath());
                            FileUtilities.CopyDirectory(_unzippedDir, GetPackageDirPath(), true, true);
                            
                            // The file: path is relative to the project's Packages folder, so
                            // "../" points at the folder beside Assets.
                            _installedRequest = UnityEditor.PackageManager.Client.Add($"file:../{PACKAGE_DIR_NAME}");
                            _state = State.WaitingOnInstall;
                        } else {
                            Debug.LogError("Library uninstall failed: " + _uninstalledRequest.Error.message);
                            _state = State.Failed;
                        }
                    }

                    break;
                }
                case State.WaitingOnInstall: {
                    if (_installedRequest!.IsCompleted) {
                        if (_installedRequest!.Status == UnityEditor.PackageManager.StatusCode.Success) {
                            _state = State.TryClearBurstCache;
                        } else {
                            Debug.LogError("Library install failed: " + _installedRequest.Error.message);
                            _state = State.Failed;
                        }
                    }

                    break;
                }
                // Reaches non-public Burst methods by reflection to clear the JIT cache, delete
                // Library/BurstCache and trigger recompilation. Any failure is ignored and the
                // update still counts as successful.
                case State.TryClearBurstCache: {
                    try {
                        var burstType = typeof(BurstCompiler);
                        MethodInfo clearCache = burstType.GetMethod("RequestClearJitCache", BindingFlags.Static | BindingFlags.NonPublic)!;
                        clearCache.Invoke(null, null);
                        
                        FileUtilities.DeleteDirectoryRecursively(Path.Combine(GetProjectRootDir(), "Library", "BurstCache"));
                        
                        MethodInfo recompile = burstType.GetMethod("TriggerRecompilation", BindingFlags.Static | BindingFlags.NonPublic)!;
                        recompile.Invoke(null, null);
                    } catch { }
                    _state = State.Succeeded;
                    break;
                }
                case State.Failed:
                case State.Succeeded:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Removes the directory that holds the downloaded archive and its extracted files. Errors
        /// are ignored.
        /// </summary>
        private void MaybeCleanup() {
            try {
                string path = Path.GetDirectoryName(_dstFilePath);
                Debug.Log($"Removing {path}");
                FileUtilities.DeleteDirectoryRecursively(path);
            } catch {
            }
        }
        
        private enum State {
            Initializing,
            Downloading,
            UnpackForInstall,
            WaitingOnUninstall,
            WaitingOnInstall,
            TryClearBurstCache,
            Failed,
            Succeeded
        }
    }

    /// <summary>
    /// Starts a web request for the remote package.json as soon as it is constructed. Calls to
    /// Update poll the request until it is done.
    /// </summary>
    private class NeedsUpdateRequest {
        private const string GIT_PACKAGE_JSON_URL = "https://raw.githubusercontent.com/Lansarex/com.lansarex.taleweaver/master/package.json";

        private UnityWebRequest? _infoRequest;

        public bool HasCompleted { get; private set; }
        public bool HasSucceeded { get; private set; }

        public string CurrentVersion { get; private set; }
        public string LatestVersion { get; private set; }
        /// <summary>
        /// NeedsUpdate is plain string inequality, so any difference counts. For example, a local
        /// version of 1.2.0 against a remote 1.1.9 still reports an update.
        /// </summary>
        public bool NeedsUpdate => CurrentVersion != LatestVersion;

        public NeedsUpdateRequest() {
            CurrentVersion = TryReadCurrentVersion(out string version) ? version : UNKNOWN_VERSION_STR;
            _infoRequest = UnityWebRequest.Get(GIT_PACKAGE_JSON_URL);
            _infoRequest.downloadHandler = new DownloadHandlerBuffer();
            _infoRequest.SendWebRequest();
        }

        public void Update() {
            if (_infoRequest != null && _infoRequest.isDone) {
                HasCompleted = true;
                // Only a successful response is parsed. A failed request leaves HasSucceeded
                // false, and MaybeDrawUpdateInfo then shows a notice instead of offering an
                // update.
                if (_infoRequest.result == UnityWebRequest.Result.Success) {
                    try {
                        LatestVersion = JsonUtility.FromJson<Pkg>(_infoRequest.downloadHandler.text).version;
                        Debug.Log($"Version on git: {LatestVersion}");
                        HasSucceeded = true;
                    } catch {
                        LatestVersion = UNKNOWN_VERSION_STR;
                        HasSucceeded = false;
                    }

                    if (NeedsUpdate) {
                        Debug.Log($"Update available: {LatestVersion}");
                    } else {
                        Debug.Log("Version up to date");
                    }
                }

                // Dropping the request makes later Update calls do nothing.
                _infoRequest = null;
            }
        }
    }
    
    /// <summary>
    /// Holds the version field read from package.json by JsonUtility.
    /// </summary>
    [Serializable]
    private class Pkg {
        [SerializeField] public string version;
    }
}
