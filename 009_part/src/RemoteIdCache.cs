/*
 * Keeps a persistent map from content GUIDs to the ID that each remote destination assigned on
 * upload, stored as indented JSON in the persistent data folder. Init, or the first
 * AddOrUpdateRelation, loads the file once into the static dictionary, and every update rewrites
 * the whole file. GetRemoteId reads only the in-memory map and never loads it, so before either of
 * those calls it reports no ID.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public static class RemoteIdCache
{
    static readonly string CACHE_PATH = System.IO.Path.Combine(Application.persistentDataPath, "remoteIdCache.json");

    /// <summary>
    /// Null until loaded; null is the only sign LoadCache uses to tell whether the file has been
    /// read.
    /// </summary>
    static Dictionary<ContentGuid, Dictionary<Publisher.RemoteDestination, string>> _uploadRelations;

    public static void Init()
    {
        LoadCache();
    }

    static void LoadCache()
    {
        if (_uploadRelations != null)
        {
            Debug.LogWarning("Tried loading remote ID cache, but it wasn't empty!");
            return;
        }

        _uploadRelations = new();

        // if no cache exists, there's nothing to load
        if (!System.IO.File.Exists(CACHE_PATH))
        {
            return;
        }

        // Keys come back as strings and are turned into ContentGuid values below; a key that
        // repeats after conversion is logged and the first entry is kept.
        var cache = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<Publisher.RemoteDestination, string>>>(System.IO.File.ReadAllText(CACHE_PATH));
        foreach (var kvp in cache)
        {
            if (!_uploadRelations.TryAdd(new(kvp.Key), kvp.Value))
            {
                Debug.LogWarning($"Failed to add key '{kvp.Key}' to remote ID cache on load!");
            }
        }
    }

    static void StoreCache()
    {
        if (_uploadRelations == null)
        {
            Debug.LogWarning("Tried storing remote ID relations, but was null!");
            return;
        }

        var cacheJson = JsonConvert.SerializeObject(_uploadRelations, Formatting.Indented);
        System.IO.File.WriteAllText(CACHE_PATH, cacheJson);
    }

    public static void AddOrUpdateRelation(ContentGuid contentGuid, Publisher.RemoteDestination uploadDestination, string remoteId)
    {
        // Allows relations to be recorded even if Init was never called; the stored file is loaded
        // first so earlier entries are kept.
        if (_uploadRelations == null)
        {
            LoadCache();
        }
        // Three cases: a new GUID gets a fresh inner map, a known GUID with a new destination gets
        // that destination added, and a known pair has its ID overwritten.
        if (!_uploadRelations.TryAdd(contentGuid, new() { { uploadDestination, remoteId } })
            && !_uploadRelations[contentGuid].TryAdd(uploadDestination, remoteId))
        {
            _uploadRelations[contentGuid][uploadDestination] = remoteId;
        }
        StoreCache();
    }

    public static bool GetRemoteId(ContentGuid contentGuid, Publisher.RemoteDestination uploadDestination, out string id)
    {
        if (_uploadRelations != null && _uploadRelations.TryGetValue(contentGuid, out var foundEntry) && foundEntry.TryGetValue(uploadDestination, out var foundId))
        {
            id = foundId;
            return true;
        }
        else
        {
            id = null;
            return false;
        }
    }
}
