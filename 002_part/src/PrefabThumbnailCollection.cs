/*
 * Persistent asset that maps prefab asset GUIDs to thumbnail textures. The mapping is stored as
 * two parallel lists, index i pairing a GUID with its texture, because those serialize as asset
 * data. Lookups go through a private dictionary built lazily from the lists and kept in step by
 * Add and Clear.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabThumbnailCollection : ScriptableObject
{
    public List<string> _assetGUID = new();
    public List<Texture2D> _assetPrefabTexture = new();

    /// <summary>
    /// Lookup cache only; it starts null after loading and is rebuilt from the lists on first
    /// query.
    /// </summary>
    private Dictionary<string, Texture2D> _dictionary;

    public void Add(string assetGUID, Texture2D texture)
    {
        // Duplicate GUIDs are skipped, which keeps the lists unique; the rebuild depends on this
        // because Dictionary.Add throws on a repeated key.
        if (!_assetGUID.Contains(assetGUID))
        {
            _assetGUID.Add(assetGUID);
            _assetPrefabTexture.Add(texture);
            // Updated only if the cache already exists; otherwise the next query builds it from
            // the lists.
            if (_dictionary != null) _dictionary.Add(assetGUID, texture);
        }
    }

    public bool HasPrefab(string assetGUI)
    {
        if (_dictionary == null)
        {
            _dictionary = new Dictionary<string, Texture2D>();
            for (var i = 0; i < _assetGUID.Count; i++)
                _dictionary.Add(_assetGUID[i], _assetPrefabTexture[i]);
        }

        return _dictionary.ContainsKey(assetGUI);
    }

    public void Clear()
    {
        _assetGUID.Clear();
        _assetPrefabTexture.Clear();
        // Dropping the cache rather than clearing it lets the next query rebuild it from the
        // emptied lists.
        _dictionary = null;
    }

    public Texture2D GetPreviewFor(string assetGUI)
    {
        if (_dictionary == null)
        {
            _dictionary = new Dictionary<string, Texture2D>();
            for (var i = 0; i < _assetGUID.Count; i++)
                _dictionary.Add(_assetGUID[i], _assetPrefabTexture[i]);
        }

        if (_dictionary.ContainsKey(assetGUI))
            return _dictionary[assetGUI];
        // An unknown GUID yields null rather than an exception.
        return null;
    }
}
