using System;
using Bounce.Unmanaged;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// NGuid that can be serialized to the Unity editor.
/// Used in inspector when serializing fields/properties of type NGuid
/// </summary>
[Serializable]
public struct SerializedNGuid : IEquatable<SerializedNGuid>, IEquatable<NGuid>
{
    /// <summary>
    /// Holds the NGuid's four raw words so Unity can serialize the value. It is hidden so the
    /// inspector does not show bare numbers.
    /// </summary>
    [SerializeField, HideInInspector] private uint4 _dataRaw;

    private SerializedNGuid(NGuid data) => _dataRaw = data.Data;
    public static implicit operator NGuid(SerializedNGuid src) => new NGuid(src._dataRaw);
    public static implicit operator SerializedNGuid(NGuid src) => new SerializedNGuid(src);
    
    public bool Equals(SerializedNGuid other) => _dataRaw.Equals(other._dataRaw);
    public bool Equals(NGuid other) => _dataRaw.Equals(other.Data);
    public override string ToString() => new NGuid(_dataRaw).ToString();
}

/// <summary>
/// NGuid wrapper that serializes to a string
/// </summary>
[Serializable]
public struct SerializedNGuidStr
{
    [SerializeField, HideInInspector] private string _str;

    private SerializedNGuidStr(NGuid data) => _str = data.ToString();
    /// <summary>
    /// Text that fails to parse converts to default NGuid rather than throwing.
    /// </summary>
    public static implicit operator NGuid(SerializedNGuidStr src) => NGuid.TryParse(src._str, out var result) ? result : default;
    public static implicit operator SerializedNGuidStr(NGuid src) => new SerializedNGuidStr(src);
    public override string ToString() => _str;
}
