/*
 * Represents one draggable inventory icon bound to a board asset GUID. SetData resolves the
 * asset's kind and sprite, the drag handlers carry the icon or a fresh copy across the canvas, and
 * Spawn hands the asset to the board tool for its kind. While dragging, board tools are disabled
 * and the icon stops blocking raycasts so the slot beneath the pointer gets the drop. If no slot
 * takes it, the icon returns to its remembered slot or is destroyed.
 */
using System;
using Bounce.Unmanaged;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_InventoryIcon : FactoryItemBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Shared by every icon: slots read it to decide whether to play hover highlights, and Spawn
    /// does nothing while it is set.
    /// </summary>
    public static bool isDragging = false;
    public NGuid _boardAssetGuid = default;
    private CreatureDataV2 _creatureData;
    private AssetDb.DbEntry.EntryKind _boardAssetType;
    private Image _image;
    private CanvasGroup _canvasGroup;
    /// <summary>
    /// Fetched lazily and added if missing, so raycast toggling works on any icon.
    /// </summary>
    private CanvasGroup CanvasGroup
    {
        get
        {
            if (_canvasGroup == null)
            {
                _canvasGroup = GetComponent<CanvasGroup>();
                if (_canvasGroup == null)
                {
                    _canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }

            return _canvasGroup;
        }
    }

    public bool spawnCopyOnDrag = false;
    public bool deleteOutsideOfSlot = true;

    private UI_InventorySlot _slot = null;

    void Awake()
    {
        _image = GetComponent<Image>();
    }

    public void SetSlot(UI_InventorySlot slot)
    {
        _slot = slot;
    }

    /// <summary>
    /// Does nothing when the GUID is unchanged, and that includes the copy-on-drag flag. For an
    /// asset missing from the index the GUID is still stored, but kind, sprite and flag keep their
    /// old values. A failure while applying the entry clears the sprite and reports the error.
    /// </summary>
    public void SetData(NGuid guid, bool shouldSpawnCopyOnDrag = false)
    {
        if (_boardAssetGuid != guid)
        {
            _boardAssetGuid = guid;

            var assetKnown = AssetDb.GetIndexData(_boardAssetGuid);
            if (assetKnown != null)
            {
                try
                {
                    _boardAssetType = assetKnown.Kind;
                    _image.sprite = assetKnown.Icon;
                    _image.gameObject.SetActive(true);
                }
                catch (Exception e)
                {
                    _image.sprite = null;
                    AppStateManager.ReportError($"Yup, the inventory icon thing again:\n{e}");
                }
            
                spawnCopyOnDrag = shouldSpawnCopyOnDrag;
            }
        }
    }

    public void SetData(CreatureDataV2 info, bool shouldSpawnCopyOnDrag = false)
    {
        SetData(info.GetActiveBoardAssetId(), shouldSpawnCopyOnDrag);
        // Set after the GUID overload so the kind is Creature whatever the asset index says;
        // _creatureData keeps the full creature for SpawnCreature.
        _boardAssetType = AssetDb.DbEntry.EntryKind.Creature;
        _creatureData = info;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Tools stay off until OnEndDrag or a slot's OnDrop turns them back on.
        BoardToolManager.EnableTools(false);

        GameObject go = gameObject;
        if (spawnCopyOnDrag)
        {
            go = Instantiate(gameObject);
            go.GetComponent<UI_InventoryIcon>().SetData(_boardAssetGuid, false);
            go.GetComponent<UI_InventoryIcon>().deleteOutsideOfSlot = true;
        }

        // Redirecting pointerDrag makes the event system send the following drag and end-drag
        // events to the copy rather than to this icon.
        eventData.pointerDrag = go;
        Canvas canvas = GUIManager.GetCanvas();

        go.transform.SetParent(canvas.transform, false);
        go.transform.position = eventData.position;
        go.transform.SetAsLastSibling();
        // With raycasts off, the pointer sees through the dragged icon to the slot under it, so
        // that slot's OnDrop fires.
        go.GetComponent<UI_InventoryIcon>().ToggleRaycasting(false);
        
        // Forgetting the slot means an end-drag outside any slot destroys the icon instead of
        // returning it.
        if(deleteOutsideOfSlot)
            _slot = null;
    }

    public void OnDrag(PointerEventData eventData)
    {
        isDragging = true;
        transform.position = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        isDragging = false;
        ToggleRaycasting(true);

        // A slot that accepted the drop has already re-parented the icon, so still being under the
        // GUIManager means the drop missed every slot.
        if (transform.parent == GUIManager.Instance.transform)
        {
            if (_slot != null && _slot.GetContainer() != GUIManager.Instance.transform)
                _slot.PushContent(this);
            else
                Destroy(gameObject);
        }

        BoardToolManager.EnableTools(true);
    }

    private void ToggleRaycasting(bool value)
    {
        CanvasGroup.blocksRaycasts = value;
    }

    public void Spawn()
    {
        if (isDragging || _boardAssetGuid == NGuid.Empty)
            return;

        switch (_boardAssetType)
        {
            case AssetDb.DbEntry.EntryKind.Creature:
                SpawnCreature();
                break;
            case AssetDb.DbEntry.EntryKind.Tile:
                SpawnTile();
                break;
            case AssetDb.DbEntry.EntryKind.Prop:
                SpawnProp();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Clears the GUID and the creature so a pooled icon can't spawn stale content, and the next
    /// SetData always sees a new GUID.
    /// </summary>
    protected override void OnReturnToFactory()
    {
        _boardAssetGuid = NGuid.Empty;
        _creatureData = new CreatureDataV2();
        base.OnReturnToFactory();
    }

    private void SpawnCreature()
    {
        // Uses the stored creature when it was created, and otherwise builds one from the GUID
        // alone.
        CreatureSpawnerBoardTool.SwitchCreatureTool(_creatureData.IsCreated ? _creatureData : new CreatureDataV2(_boardAssetGuid));
    }

    private void SpawnTile()
    {
        TileBuilderBoardTool.SetupTileForPlacement(_boardAssetGuid, Vector3.zero, 0, default, true, false, true);
    }

    private void SpawnProp()
    {
        PropPlaceBoardTool.SetupPropForPlacement(_boardAssetGuid, float3.zero, 0, default, true, false);
    }
}
