/*
 * Lets a map pin be linked to a saved level file through a search list. OpenMapList remembers the
 * pin, shows the list and rebuilds it from disk. Choosing an entry calls LinkLevel, which sets the
 * file path on that pin and closes the list, so LinkLevel needs OpenMapList to have run first.
 */
using System.Collections.Generic;
using System.IO;
using Bounce.Singletons;
using UnityEngine;


public class MapLevelLinkerManager : SingletonBehaviour<MapLevelLinkerManager>
{
    [SerializeField] UISearchList _searchList;

    public class LevelFileData
    {
        public string fileName = "";
        public string levelName = "";
        public string description = "";
        public string id = "";
    }

    public string levelName = "";
    public string levelID = "";
    public string description = "";

    List<LevelFileData> _levelDataList = new List<LevelFileData>();


    MapPin _pin;
    StreamReader _stream;

    protected override void Awake()
    {
        base.Awake();
        _searchList.gameObject.SetActive(false);
    }

    public void OpenMapList(MapPin pin)
    {
        _pin = pin;
        _searchList.gameObject.SetActive(true);
        UpdateLevelList();
    }

    public void CloseMapList()
    {
        _pin = null;
        _searchList.gameObject.SetActive(false);
    }

    public void LinkLevel(string path)
    {
        _pin.SetPath(path);
        CloseMapList();
    }

    public void OnLevelSearchChange(string value)
    {

    }

    public void UpdateLevelList()
    {
        _levelDataList.Clear();

        // Finds every *.taleLevel file under the Levels folder of persistentDataPath, searching
        // recursively; Directory.GetFiles throws if that folder does not exist.
        var files = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Levels"), "*.taleLevel", SearchOption.AllDirectories);

        foreach (string filepath in files)
        {
            _stream = new StreamReader(filepath);
            // The first line is taken as the level name, and an empty file gives null.
            var name = _stream.ReadLine();
            var id = _stream.ReadLine();

            LevelFileData data = new LevelFileData();
            data.levelName = name;
            data.fileName = filepath;

            _levelDataList.Add(data);

            _stream.Close();
        }

        _searchList.ClearList();

        for (int i = 0; i < _levelDataList.Count; i++)
        {
            var item = _searchList.AddItem() as MapUILevelLinkerItem;
            // Each item gets its name, description and path, with LinkLevel as the callback; the
            // list's items must be MapUILevelLinkerItem, or the as cast gives null.
            item.Setup(_levelDataList[i].levelName, _levelDataList[i].description, _levelDataList[i].fileName, LinkLevel);
        }
    }
}
