/*
 * Lets the user pick a creature's base colour from a palette. SetupCreature stores the creature id
 * and moves the palette selector to that creature's current index without raising events. Hovering
 * a swatch previews the colour on the board asset, and leaving the palette or closing the menu
 * restores the stored colour through UpdateBaseColorIndex. Clicking commits the colour through
 * CreatureManager. Open fades the CanvasGroup in, and each handler looks up the asset by the
 * stored id and does nothing if that lookup fails.
 */
using NCalc;
using Tweening;
using UnityEngine;
using Expression = NCalc.Expression;

public class MapMenuCustom_BaseColor : MapMenuItemCustomBehaviour
{
    public override float TransitionInBias => 0.7f;
    [SerializeField] private CanvasGroup group;
    [SerializeField] private UI_PaletteSelector paletteSelector;

    private CreatureGuid _creatureId;
    
    public override void OnCreateInstance()
    {
        paletteSelector.SetupColors();
    }

    public override void SetupCreature(CreatureGuid creatureId)
    {
        _creatureId = creatureId;
        if (CreaturePresenter.TryGetAsset(_creatureId, out var asset))
        {
            paletteSelector.SetIndexWithoutNotification(asset.Creature.CurrentBaseColorIndex);
        }
    }

    public override void Close()
    {
        if (CreaturePresenter.TryGetAsset(_creatureId, out var asset))
        {
            // Any hover preview still showing is discarded here, before the id is cleared.
            asset.Creature.UpdateBaseColorIndex();
        }
        _creatureId = default;
        _openTween?.Destroy();
        _openTween = null;
    }

    private Tween _openTween;
    public override void Open()
    {
        _openTween?.Destroy();
        // Fades alpha from 0 to 1 over 0.03 seconds, and the completion callback pins it at
        // exactly 1. Destroying the previous tween first stops two tweens writing alpha at once.
        _openTween = Tween.to(0f, 1f, 0.03f, Tween.EaseType.easeInCubic, (tween) =>
            {
                group.alpha = (float)tween.Value;
            }, (tween) =>
            {
                group.alpha = 1f;
            });
    }

    public void OnColorChange(int index)
    {
        if (CreaturePresenter.TryGetAsset(_creatureId, out var asset))
        {
            // The asset lookup only gates the call; the commit itself goes through CreatureManager
            // by id, not through the board asset used for previews.
            CreatureManager.SetBaseColorIndex(_creatureId, new CreatureColorIndex((ushort)index));
        }
    }

    public void OnColorHover(int index, bool isHovering)
    {
        // Only hover-enter previews a swatch. Leaving a single swatch is ignored, and the revert
        // happens when the pointer leaves the whole palette.
        if (!isHovering) return;
        if (CreaturePresenter.TryGetAsset(_creatureId, out var asset))
        {
            asset.Creature.BoardAsset.SetColorBaseIndex(index);
        }
    }

    public void OnPaletteHover(bool isOverPalette)
    {
        if (isOverPalette) return;
        if (CreaturePresenter.TryGetAsset(_creatureId, out var asset))
        {
            asset.Creature.UpdateBaseColorIndex();
        }
    }
}
