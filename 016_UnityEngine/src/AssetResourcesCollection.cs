/*
 * Holds texture, mesh and material collections, each mapping string keys to assets through two
 * parallel serialized lists. The lists become a dictionary on the first lookup.
 */
using System.Collections.Generic;
using UnityEngine;
public class AssetResourcesCollection : ScriptableObject
{
    [SerializeField]
    public AssetCollectionRef<Texture2D> _textures;

    [SerializeField]
    public AssetCollectionRef<Mesh> _meshes;

    [SerializeField]
    public AssetCollectionRef<Material> _materials; 

}

[System.Serializable]
public class AssetCollectionRef<T> : ScriptableObject
    {
    [SerializeField]
    List<string> _key = new List<string>();

    [SerializeField]
    List<T> _asset = new List<T>();

    Dictionary<string,T> _dictionary;

    /// <summary>
    /// A key that is not present yields default(T) rather than throwing.
    /// </summary>
    public T GetAsset(string key)
    {
        if (_dictionary == null)
            CreateDictionary();

        if (_dictionary.ContainsKey(key))
            return _dictionary[key];

        else
            return default(T);
    }

    void CreateDictionary()
    {
        _dictionary = new Dictionary<string, T>();

        // Entries are paired by index, so _key must be at least as long as _asset, and a repeated
        // key makes Add throw.
        for (int i = 0; i < _asset.Count; i++)
        {
            _dictionary.Add(_key[i], _asset[i]);
        }
    }
    }
