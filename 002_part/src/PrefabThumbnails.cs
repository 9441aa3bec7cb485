/*
 * Renders prefab thumbnails and caches them as assets. FetchThumbnail loads or creates the
 * collection asset, returns a stored texture by prefab GUID, or renders a new one with
 * CreateTexture and stores it as a sub-asset of one data file. CreateTexture stages a clone, a
 * camera and two lights far from the origin, renders to a temporary render texture and copies the
 * pixels out. DeleteAllAssets empties both files. The nested window previews offset and rotation
 * changes and saves them back through FetchThumbnail with overwrite set.
 */
using UnityEditor;
using UnityEngine;

public class PrefabThumbnails
{
    private const string path = "Assets/BounceEditorData/Editor/";
    private const string collectionFileName = "prefabThumbnail_collection.asset";
    private const string dataFileName = "prefabThumbnail_data.asset";

    public static Texture2D FetchThumbnail(GameObject prefab)
    {
        return FetchThumbnail(prefab, Vector3.zero, Vector3.zero, false);
    }

    public static Texture2D FetchThumbnail(GameObject prefab, Vector3 posOffset, Vector3 rotDegreesOffset,
        bool overwrite)
    {
        var coll = AssetDatabase.LoadAssetAtPath($"{path}{collectionFileName}",
                typeof(PrefabThumbnailCollection)) as
            PrefabThumbnailCollection;
        if (coll == null)
        {
            coll = ScriptableObject.CreateInstance<PrefabThumbnailCollection>();

            // Runs only when the collection asset is missing; both folders are created before
            // CreateAsset writes into them.
            AssetDatabase.CreateFolder("Assets", "BounceEditorData");
            AssetDatabase.CreateFolder("Assets/BounceEditorData", "Editor");

            AssetDatabase.CreateAsset(coll, path + collectionFileName);
        }

        var guid = AssetDatabase.AssetPathToGUID(AssetDatabase.GetAssetPath(prefab));

        // An object with no asset GUID cannot be keyed in the collection, so no thumbnail is
        // produced.
        if (string.IsNullOrEmpty(guid)) return null;

        if (coll.HasPrefab(guid))
        {
            if (overwrite)
            {
                // Copies the fresh render into the existing texture rather than replacing it, so
                // the collection's reference and the stored sub-asset stay the same object.
                EditorUtility.CopySerialized(CreateTexture(prefab, posOffset, rotDegreesOffset),
                    coll.GetPreviewFor(guid));
                coll.GetPreviewFor(guid).Compress(true);
                EditorUtility.SetDirty(coll.GetPreviewFor(guid));
                AssetDatabase.SaveAssets();
            }

            return coll.GetPreviewFor(guid);
        }

        var newTex = CreateTexture(prefab, posOffset, rotDegreesOffset);
        if (newTex == null) return null;

        newTex.Compress(true);

        // The first thumbnail becomes the data file's main asset; later ones are added as
        // sub-assets of that same file.
        if (AssetDatabase.LoadMainAssetAtPath(path + dataFileName) == null)
            AssetDatabase.CreateAsset(newTex, path + dataFileName);

        else AssetDatabase.AddObjectToAsset(newTex, path + dataFileName);

        coll.Add(guid, newTex);

        // Marking the collection dirty makes SaveAssets write the new list entries to disk.
        EditorUtility.SetDirty(coll);
        AssetDatabase.SaveAssets();
        AssetDatabase.Refresh();

        return newTex;
    }

    public static Texture2D CreateTexture(GameObject prefab)
    {
        return CreateTexture(prefab, Vector3.zero, Vector3.zero);
    }

    public static Texture2D CreateTexture(GameObject prefab, Vector3 posOffset, Vector3 rotDegreesOffset)
    {
        // Staging far from the origin keeps the render away from other scene content near the
        // origin.
        var tPos = new Vector3(10000, 10000, 10000);
        // 128x128 with a 24-bit depth buffer and 8x antialiasing; the output texture matches the
        // size.
        var renderTexture = RenderTexture.GetTemporary(128, 128, 24, RenderTextureFormat.Default,
            RenderTextureReadWrite.Default, 8);
        var outputTexture = new Texture2D(128, 128, TextureFormat.RGB24, false);
        var clone = Object.Instantiate(prefab, tPos, Quaternion.identity);
        // Rotation is applied before bounds are measured, so the camera frames the rotated model.
        clone.transform.Rotate(rotDegreesOffset);
        var camGameObj = new GameObject("cam",
            typeof(Camera));
        var camComp = camGameObj.GetComponent<Camera>();
        var lightGameObj1 = new GameObject("light01",
            typeof(Light));
        var lightComp1 = lightGameObj1.GetComponent<Light>();
        var lightGameObj2 = new GameObject("light02",
            typeof(Light));
        var lightComp2 = lightGameObj2.GetComponent<Light>();
        lightComp1.type = LightType.Directional;
        lightComp2.type = LightType.Directional;
        lightComp1.color = new Color(0.8f, 0.7f, 0.5f, 1);
        lightComp2.color = new Color(0, 0.5f, 1.0f, 1.0f);
        lightComp1.intensity = 0.5f;
        lightComp2.intensity = 1.5f;
        lightComp1.transform.forward = new Vector3(-1f, -1f, -1f);
        lightComp2.transform.forward = new Vector3(0.7f, -1f, 0.3f);
        camComp.backgroundColor = Color.grey;
        camComp.fieldOfView = 45;
        var bound = FindLargestBound(clone);
        // Places the camera diagonally above and beside the model, scaled by its size. Bounds
        // extents (1,1,1) give magnitude about 1.73, so the camera sits about 3.03 units off on
        // each axis and aims about 0.52 above the bounds centre.
        camComp.transform.position = tPos + Vector3.one * bound.extents.magnitude * 1.75f;
        camComp.transform.LookAt(bound.center + new Vector3(0f, bound.extents.magnitude * 0.3f, 0f));
        // The position offset is applied after the camera is aimed, so it shifts the model within
        // the frame.
        clone.transform.position += posOffset;

        // A disabled camera renders only on the explicit Render call.
        camComp.enabled = false;
        camComp.targetTexture = renderTexture;
        camComp.Render();
        var lastActive = RenderTexture.active;
        // ReadPixels reads from the active render texture, so it is switched in for the copy and
        // the previous one restored afterwards.
        RenderTexture.active = renderTexture;

        outputTexture.ReadPixels(new Rect(0, 0, 128, 128), 0, 0);
        outputTexture.Apply();
        RenderTexture.active = lastActive;
        RenderTexture.ReleaseTemporary(renderTexture);

        // DestroyImmediate removes the staging objects at once, as this code runs in the editor.
        Object.DestroyImmediate(clone);
        Object.DestroyImmediate(camComp.gameObject);
        Object.DestroyImmediate(lightComp1.gameObject);
        Object.DestroyImmediate(lightComp2.gameObject);

        return outputTexture;
    }

    public static void DeleteAllAssets()
    {
        var coll = AssetDatabase.LoadAssetAtPath($"{path}{collectionFileName}",
                typeof(PrefabThumbnailCollection)) as
            PrefabThumbnailCollection;
        // Lists are emptied instead of deleting the collection asset, so its file stays in place.
        if (coll != null)
        {
            coll.Clear();
            EditorUtility.SetDirty(coll);
        }

        // Deleting the data file removes every stored thumbnail texture at once.
        AssetDatabase.DeleteAsset(path + dataFileName);
        AssetDatabase.SaveAssets();
    }

    public static void DrawPrefabPreviewGUILayout(GameObject prefab, int size)
    {
        GUILayout.BeginVertical(GUILayout.Width(size));

        // Called on each GUI pass; after the first render the thumbnail comes from the collection.
        GUILayout.Box(FetchThumbnail(prefab), GUILayout.Width(size), GUILayout.Height(size));

        if (GUILayout.Button("edit", EditorStyles.miniButton))
            EditPrefabThumbnail.Open(prefab);

        GUILayout.EndVertical();
    }

    /// <summary>
    /// Picks the renderer whose world bounds have the largest x*y area. With no renderers it
    /// returns a unit box at the world origin.
    /// </summary>
    private static Bounds FindLargestBound(GameObject go)
    {
        var renderers = go.GetComponentsInChildren<Renderer>();

        var lastLargestBound = new Bounds(Vector3.zero, Vector3.one);
        float largestYet = 0;

        foreach (var r in renderers)
            if (r.bounds.size.x * r.bounds.size.y > largestYet)
            {
                largestYet = r.bounds.size.x * r.bounds.size.y;
                lastLargestBound = r.bounds;
            }

        return lastLargestBound;
    }

    public class EditPrefabThumbnail : EditorWindow
    {
        private Texture2D _texture;
        private GameObject _prefab;
        private Vector3 _offset;
        /// <summary>
        /// Holds a rotation in degrees; the Vector3 field result converts into it, and the w
        /// component is dropped when it is passed to CreateTexture.
        /// </summary>
        private Vector4 _rotation;

        public static void Open(GameObject prefab)
        {
            var window = new EditPrefabThumbnail();

            window.position = new Rect(Screen.width / 2, Screen.height / 2, 260, 200);
            window.name = "Edit Thumbnails";
            window._prefab = prefab;
            window.ShowUtility();
        }

        private void OnGUI()
        {
            _offset = EditorGUILayout.Vector3Field("Offset", _offset);
            _rotation = EditorGUILayout.Vector3Field("Rotation", _rotation);

            // GUI.changed after the two fields means one was edited, so the live preview
            // re-renders only when values change.
            if (_prefab != null)
                if (GUI.changed)
                    _texture = CreateTexture(_prefab, _offset, _rotation);

            GUILayout.BeginHorizontal();
            if (_texture != null)
            {
                GUILayout.Box(_texture);
            }
            else
            {
                // An empty 128-pixel box holds the preview's place until the first render.
                GUILayout.Box("", GUILayout.Width(128), GUILayout.Height(128));
            }

            GUILayout.Box(FetchThumbnail(_prefab));

            GUILayout.EndHorizontal();

            if (GUILayout.Button("Save"))
            {
                // Overwrites the stored thumbnail with the current offset and rotation, then
                // closes the window.
                _texture = FetchThumbnail(_prefab, _offset, _rotation, true);
                Close();
            }
        }
    }
}
