/*
 * Editor-only ScriptableObject that describes a content pack by a name and a persistent id stored
 * as a raw uint4. Instance loads the pack asset from the fixed path under Assets once and then
 * reuses it. Each Instance access, Awake and each serialization make sure an id exists. When the
 * id is still default a new one is generated, and the asset is marked dirty, along with the open
 * prefab stage's scene if there is one. TrySetName refuses names that fail the file-name character
 * check.
 */
using System.IO;
using Bounce;
using Bounce.IO;
using Bounce.Unmanaged;
using Unity.Mathematics;
using UnityEditor;
using UnityEditor.SceneManagement;
using UnityEngine;

[CreateAssetMenu(fileName = FILE_NAME_SANS_EXTENSION, menuName = "ScriptableObjects/TsContentPack", order = 1)]
public class TsContentPack : ScriptableObject, ISerializationCallbackReceiver
{
    public const string FILE_NAME_SANS_EXTENSION = "TsContentPack";
    public const string FILE_NAME                = FILE_NAME_SANS_EXTENSION + ".asset";
    public const string DIR_NAME                 = "ContentPack";

    public const string CREATURE_SUB_DIR_NAME = "Character";
    public const string TILESET_SUB_DIR_NAME  = "TileSet";

    public const string CONTENT_PACK_INDEX_FILE_NAME = "index";
    public const string ASSET_INDEX_FILENAME = "assetIndex";

    [SerializeField]
    private string _name;

    [SerializeField]
    private uint4 _idRaw;

    /// <summary>
    /// Not serialized, so it is rebuilt lazily by IdAsString after loading.
    /// </summary>
    [System.NonSerialized]
    private string _idStr;

    public NGuid Id { get { return new NGuid(_idRaw); } }

    public string IdAsString { get { return _idStr ?? (_idStr = Id.ToString()); } }

    public string Name { get { return _name; } }

    /// <summary>
    /// A destroyed asset compares equal to null under Unity's null check, so Instance loads it
    /// again.
    /// </summary>
    private static TsContentPack _cachedTsContentPack;

    public static TsContentPack Instance
    {
        get
        {
            if (_cachedTsContentPack == null)
            {
                _cachedTsContentPack = AssetDatabase.LoadAssetAtPath<TsContentPack>(
                    Path.Combine("Assets",
                                 DIR_NAME,
                                 FILE_NAME));
            }

            if (_cachedTsContentPack != null)
            {
                _cachedTsContentPack.EnsureHasId();
            }
            return _cachedTsContentPack;
        }
    }

    private void Awake() { EnsureHasId(); }

    private void EnsureHasId()
    {
        // A default NGuid means no id has been assigned yet.
        if (Id == default)
        {
            BDebug.AssertHard(NGuid.TryGenerateNewGuid(out var newId));
            _idRaw = newId.Data;
            // Keeps the cached string in line with the new raw id.
            _idStr = newId.ToString();
            // Without marking the asset dirty, the new id could be lost instead of saved.
            EditorUtility.SetDirty(this);
            var currentPrefab = PrefabStageUtility.GetCurrentPrefabStage();
            if (currentPrefab != null)
            {
                EditorSceneManager.MarkSceneDirty(currentPrefab.scene);
            }
        }
    }

    public bool TrySetName(string newName)
    {
        if (string.IsNullOrWhiteSpace(newName))
        {
            // A blank name is replaced by a placeholder and still counts as success.
            _name = "UNNAMED PACK";
            return true;
        }
        if (FileUtilities.StringContainsInvalidCharsForFileNameOnWinMacLinux(newName))
        {
            // The name is left as it was when it is refused.
            return false;
        }
        _name = newName;
        return true;
    }

    public void OnBeforeSerialize()
    {
        EnsureHasId();
    }

    public void OnAfterDeserialize()
    {
    }
}
