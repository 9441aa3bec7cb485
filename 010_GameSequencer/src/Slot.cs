/*
 * Pooled slot that shows an asset's icon. SetData looks up the asset by id and records its kind,
 * and Spawn uses that kind to pass the asset to either the tile placement tool or the creature
 * spawning tool. Background colour cross-fades mark the hover, selected and resting states.
 * Returning the slot to the factory clears its id, kind and search fields, so a reused slot starts
 * empty.
 */
using Bounce.Singletons;
using Bounce.Unmanaged;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public class Slot : FactoryItemBehaviour
{
    private NGuid _guid = NGuid.Empty;
    public string searchTerm = "";
    public string group = "";
    [SerializeField] private Image _image;
    [SerializeField] private RawImage _backgroundImage;
    private CreatureDataV2 _creatureInfo;
    private AssetDb.DbEntry.EntryKind _boardAssetType;

    public void SetData(NGuid GUID)
    {
        // An id equal to the current one returns at once, so the database lookup and icon
        // assignment run only when the id changes.
        if (_guid == GUID) return;
        _guid = GUID;
        var data = AssetDb.GetIndexData(_guid);
        _boardAssetType = data.Kind;

        _image.sprite = data.Icon;
        _image.gameObject.SetActive(true);
    }

    public void SetData(CreatureDataV2 info)
    {
        SetData(info.GetActiveBoardAssetId());
    }

    private void Awake()
    {
        // Replaces any serialized background with the RawImage on this same object.
        _backgroundImage = GetComponent<RawImage>();
    }

    private void OnEnable()
    {
        _backgroundImage.CrossFadeColor(BounceColors.darkGrey, 0f, true, false);
    }

    private void Start()
    {
        if (_guid != NGuid.Empty)
        {
            SetData(_guid);
        }
    }


    public void Spawn()
    {
        if (_guid == NGuid.Empty) return;
        // Kinds other than Tile and Creature fall through, and nothing is spawned.
        switch (_boardAssetType)
        {
            case AssetDb.DbEntry.EntryKind.Tile:
            {
                SpawnTile();
                break;
            }
            case AssetDb.DbEntry.EntryKind.Creature:
            {
                SpawnCreature();
                break;
            }
        }
    }

    private void SpawnCreature()
    {
        // Uses the stored creature data if it has been created; otherwise it builds new data from
        // the slot's id.
        CreatureSpawnerBoardTool.SwitchCreatureTool(_creatureInfo.IsCreated
            ? _creatureInfo
            : new CreatureDataV2(_guid));
    }

    private void SpawnTile()
    {
        TileBuilderBoardTool.SetupTileForPlacement(_guid, float3.zero);
    }

    protected override void OnReturnToFactory()
    {
        base.OnReturnToFactory();
        _guid = NGuid.Empty;
        // Kind falls back to Tile. With the id cleared, Spawn returns before it reads the kind.
        _boardAssetType = AssetDb.DbEntry.EntryKind.Tile;
        searchTerm = "";
        group = "";
    }

    public void Select()
    {
        _backgroundImage.CrossFadeColor(BounceColors.green, .1f, true, false);
    }

    public void HoverStart()
    {
        _backgroundImage.CrossFadeColor(BounceColors.mediumDarkGrey, .1f, true, false);
    }

    public void EndSelection()
    {
        _backgroundImage.CrossFadeColor(BounceColors.darkGrey, .1f, true, false);
    }

    public bool IsUnderMouse()
    {
        // Tests the current mouse position against this slot's rect in screen space.
        return RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), MouseManager.Position);
    }
}
