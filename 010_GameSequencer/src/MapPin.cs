/*
 * A map pin that opens a context menu just above itself when interacted with. The first menu entry
 * offers to link a level while no path is stored, and to load one once SetPath has stored a path.
 * Linking hands the pin to the linker manager fetched in Start. Removing the pin destroys its
 * GameObject.
 */
using UnityEngine;

public class MapPin : MonoBehaviour, IInteractable
{
    private MapLevelLinkerManager mMapSaveManager;
    private string path;
    /// <summary>
    /// Always true, so the pin accepts interaction at any time.
    /// </summary>
    public bool InInteractableState { get { return true; } }
    private void Start()
    {
        mMapSaveManager = SingletonBehaviour<MapLevelLinkerManager>.Instance;
    }
    public void Interact(DataModel.Board board, Unity.Mathematics.float3 pickPosition)
    {
        // The menu opens a quarter unit above the pin's position.
        var menu = MapMenuManager.OpenMenu(transform.position + Vector3.up * 0.25f, true);

        // A null or empty path means no level is linked yet, so linking is offered instead of
        // loading.
        if (string.IsNullOrEmpty(path))
        {
            menu.AddItem(LinkLevelToMapPin, "Link Level", "", "", Icons.GetIconSprite("Open"), null, true, true, 1);
        }
        else
        {
            menu.AddItem(LoadLevel, "Load Level", "", "", Icons.GetIconSprite("Open"), null, true, true, 1);
        }
        
        menu.AddItem(RemovePin, "RemovePin", "", "", Icons.GetIconSprite("Open"), null, true, true, 1);
        menu.AddItem(AddMapNote, "Add Map Note", "", "", Icons.GetIconSprite("Open"), null, true, true, 1);
    }
    private void LinkLevelToMapPin(MapMenuItem item, object obj)
    {
        mMapSaveManager.OpenMapList(this);
    }
    private void RemovePin(MapMenuItem item, object obj)
    {
        Destroy(gameObject);
    }
    private void AddMapNote(MapMenuItem item, object obj)
    {
    }
    private void LoadLevel(MapMenuItem item, object obj)
    {
    }
    public void SetPath(string path)
    {
        this.path = path;
    }
}
