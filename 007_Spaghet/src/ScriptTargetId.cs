using Bounce.Unmanaged;
using UnityEngine;

/// <summary>
/// Tags an object inside an asset so script outputs can name it (animator, renderer or transform)
/// by a stable id. The id is minted when the tag is added and kept as bytes, which the engine can
/// serialize (as TsAssetScript does).
/// </summary>
public class ScriptTargetId : MonoBehaviour
{
    [SerializeField, HideInInspector] private byte[] _idBytes;

    public NGuid Id => _idBytes == null || _idBytes.Length != 16 ? NGuid.Empty : new NGuid(_idBytes);

    public string IdStr => Id.ToString();

    private void Awake()
    {
        if (_idBytes == null || _idBytes.Length != 16)
        {
            _idBytes = new byte[16];
            NativeHelpers.WriteUnmanagedIntoByteArray(new NGuid(System.Guid.NewGuid()), _idBytes);
        }
    }
}
