/*
 * A pooled asset-browser slot built from a DbEntry. Setup stores the entry's id, kind and group
 * tag, sizes the slot and syncs its favourite toggle. Clicking spawns the asset through the board
 * tool for its kind. Hover tweens the icon scale, and Flash blends the background toward
 * flashColor. Dragging with the selection modifier hands off to an inventory icon; otherwise the
 * drag goes to the parent ScrollRect.
 */
using static AssetDb;
using Bounce.Unmanaged;
using TMPro;
using Tweening;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_AssetBrowserSlotItem : FactoryItemBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler,
    IBeginDragHandler, IDragHandler
{
    [SerializeField] private Image iconSprite;

    [SerializeField] private TextMeshProUGUI sizeTag;

    [SerializeField] private GameObject tag;

    [SerializeField] private Color flashColor;

    [SerializeField] private AnimationCurve flashCurve;

    [SerializeField] private Image backgroundImage;

    [SerializeField] private Toggle favouriteToggle;

    /// <summary>
    /// Each tween is kept so it can be destroyed before a replacement starts, so two tweens never
    /// drive the same property.
    /// </summary>
    private Tween _flashTween;

    private Color _originalBackgroundColor;

    private NGuid _nGuid;

    private DbEntry.EntryKind _entityKind;

    private RectTransform _rect;

    /// <summary>
    /// Empty until Setup and cleared again when returned to the factory.
    /// </summary>
    private string _groupTagName = "";
    public string GroupTagName => _groupTagName;

    public RectTransform Rect => _rect;
    
    private Tween _transitionTween;

    IInitializePotentialDragHandler _initializePotentialDragHandlerImplementation;

    private void Awake()
    {
        _originalBackgroundColor = backgroundImage.color;
        _rect = GetComponent<RectTransform>();
    }

    public void Setup(DbEntry entity, int size)
    {
        // Makes the slot a square of size by size.
        _rect.SetSize(new Vector2(size, size));
        iconSprite.sprite = entity.Icon;
        _nGuid = entity.Id;
        _entityKind = entity.Kind;
        _groupTagName = entity.GroupTagName;
        if (_entityKind == DbEntry.EntryKind.Tile)
        {
            tag.SetActive(true);
            // With no tags, the size label keeps whatever text it already had.
            if (entity.Tags.Length > 0)
                sizeTag.SetText(entity.Tags[0]);
        }
        else
        {
            tag.SetActive(false);
        }
        
        // Sets the toggle without firing its callback, so loading state does not call
        // ToggleFavourite and SetFavorite.
        favouriteToggle.SetIsOnWithoutNotify(UI_AssetBrowser.CheckIfFavourite(entity.Id));
    }

    public void ToggleFavourite(bool value)
    {
        // The toggle's value is not read; only this slot's id is passed on.
        UI_AssetBrowser.SetFavorite(_nGuid);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Enter grows the icon from 1 to 1.2 with ease-in, and exit springs it back from 1.2. Exit
        // always starts at 1.2 even if the enter tween was cut short.
        _transitionTween?.Destroy();
        _transitionTween = Tween.to(1f, 1.2f, .03f, Tween.EaseType.easeInQuad, delegate(Tween tween)
        {
            var tweenVal = (float)tween.Value;
            iconSprite.GetComponent<RectTransform>().localScale = new Vector3(tweenVal, tweenVal, tweenVal);
        });
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _transitionTween?.Destroy();
        _transitionTween = Tween.to(1.2f, 1f, .08f, Tween.EaseType.spring, delegate(Tween tween)
        {
            var tweenVal = (float)tween.Value;
            iconSprite.GetComponent<RectTransform>().localScale = new Vector3(tweenVal, tweenVal, tweenVal);
        });
    }

    void SpawnTile() =>
        TileBuilderBoardTool.SetupTileForPlacement(_nGuid, float3.zero, 0, default, true, false, true);

    public void Spawn()
    {
        // A slot without an id does nothing when clicked.
        if (_nGuid == NGuid.Empty)
            return;

        // Kinds other than Tile, Prop and Creature are ignored.
        switch (_entityKind)
        {
            case DbEntry.EntryKind.Tile:
                SpawnTile();
                break;
            
            case DbEntry.EntryKind.Prop:
                SpawnProp();
                break;
                
            case DbEntry.EntryKind.Creature:
                SpawnCreature();
                break;
        }
    }

    public void Flash()
    {
        _flashTween?.Destroy();
        // The tween value runs from 0 to 1 and is passed through flashCurve, so the curve shapes
        // the blend between the original colour and flashColor.
        _flashTween = Tween.to(0f, 1f, 3, Tween.EaseType.linear, delegate(Tween tween)
        {
            var tweenVal = flashCurve.Evaluate((float)tween.Value);
            backgroundImage.color = Color.Lerp(_originalBackgroundColor, flashColor, tweenVal);
        });
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Spawn();
    }

    protected override void OnReturnToFactory()
    {
        // A pooled slot may be returned mid-flash, so its background colour is restored before
        // reuse.
        _flashTween?.Destroy();
        backgroundImage.color = _originalBackgroundColor;

        _groupTagName = "";

        base.OnReturnToFactory();
    }

    void SpawnProp() => 
        PropPlaceBoardTool.SetupPropForPlacement(_nGuid, float3.zero, 0f, default, true, false);

    void SpawnCreature() =>
        CreatureSpawnerBoardTool.SwitchCreatureTool(new CreatureDataV2(_nGuid));

    public void OnBeginDrag(PointerEventData eventData)
    {
        // With the selection modifier held, an inventory icon is hired for this id and takes over
        // the drag, so no scrolling happens.
        if (ControllerManager.Modifiers.BtnSelectionModifier.IsDown)
        {
            UI_InventoryIcon iconImage = GUIManager.InventoryPanel.HireIcon(_nGuid);
            iconImage.gameObject.SetActive(true);
            iconImage.OnBeginDrag(eventData);
            return;
        }

        // Otherwise the drag is handed to the parent ScrollRect. Making it pointerDrag sends the
        // later drag events there, and clearing pointerClick keeps the release from counting as a
        // click that would spawn.
        ScrollRect scrollRect = base.GetComponentInParent<ScrollRect>();
        scrollRect.OnBeginDrag(eventData);
        GameObject scrollRectGo = scrollRect.gameObject;
        eventData.selectedObject = scrollRectGo;
        eventData.pointerDrag = scrollRectGo;
        eventData.pointerClick = null;
    }

    /// <summary>
    /// The empty body still makes this object a drag handler, so the event system sends OnBeginDrag
    /// here.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {

    }
}
