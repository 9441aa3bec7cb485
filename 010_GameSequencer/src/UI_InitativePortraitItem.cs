/*
 * Pooled portrait for one creature in the turn queue. Setup fills in the name, icon, scale and
 * alpha. Update enlarges the portrait by 10% while hovered, passes hover on to the creature on the
 * board, and refreshes the label when the creature's name string changes. Zooming to the creature
 * is skipped while the item is being dragged.
 */
using Bounce.Unmanaged;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_InitativePortraitItem : FactoryItemBehaviour
{
    [SerializeField] private TextMeshProUGUI _text;
    [SerializeField] private Image _image;
    [SerializeField] private UI_ReorderableListItem _reorderItem;
    public CreatureGuid CreatureId { get; private set; }

    public void Setup(CreatureGuid creatureId, float graphicsScale = 1f, float alpha = 1f)
    {
        CreatureId = creatureId;
        if (CreatureManager.TryGetCreatureData(creatureId, out var data))
        {
            // The shown name is cached so Update can detect later renames.
            _text.text = _cachedName = CreatureManager.AliasOrAssetName(data);
            _image.sprite = CreatureManager.GetIconForCreature(creatureId);
        }
        else
        {
            _text.text = "<unknown>";
            _cachedName = "<unknown>";
            _image.sprite = null;
        }

        // The scale is also stored in scale, because Update rewrites the local scale from it every
        // frame.
        GetComponent<RectTransform>().localScale = new Vector3(graphicsScale, graphicsScale, graphicsScale);
        GetComponent<CanvasGroup>().alpha = alpha;
        scale = graphicsScale;
    }

    public void ZoomToCreature()
    {
        if (_reorderItem == null || !_reorderItem.IsBeingDragged)
            CameraController.LookAtCreature(CreatureId);
    }

    #region Hover

    private bool _hover;

    public void Hover()
    {
        _hover = true;
    }

    public void EndHover()
    {
        _hover = false;
    }

    #endregion

    private float scale = 1f;
    private string _cachedName;

    private void Update()
    {
        CreatureBoardAsset asset = null;
        // A default id skips the asset lookup. Without an asset, hovering only enlarges the
        // portrait.
        var hasData = CreatureId != default &&
                      CreaturePresenter.TryGetAsset(CreatureId, out asset);

        if (_hover)
        {
            if (hasData)
            {
                asset.Creature.Hover();
            }

            GetComponent<RectTransform>().localScale = new Vector3(scale * 1.1f, scale * 1.1f, scale * 1.1f);
        }
        else
        {
            GetComponent<RectTransform>().localScale = new Vector3(scale, scale, scale);
        }

        if (hasData)
        {
            var c = asset.Creature;
            // Reference comparison: any different string instance, even one with the same text,
            // rewrites the label.
            if (!ReferenceEquals(_cachedName, c.Name))
            {
                _cachedName = c.Name;
                _text.text = _cachedName;
            }
        }
    }
}
