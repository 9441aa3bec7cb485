/*
 * Shows a creature's portrait as a queue entry and orders itself last among its siblings. When
 * returned to the pool it clears its creature, and ShowCreature points the camera at that creature
 * if one is set.
 */
using UnityEngine;

public class UICombatQueueItem : FactoryItemBehaviour
{
    private Creature _creature;
    [SerializeField] private SpriteRenderer _image;

    public void Setup(Creature creature)
    {
        _creature = creature;
        _image.sprite = _creature.Portrait;
        MoveLast();
    }

    public void MoveLast()
    {
        transform.SetAsLastSibling();
    }

    protected override void OnReturnToFactory()
    {
        _creature = null;
        base.OnReturnToFactory();
    }

    public void ShowCreature()
    {
        if (_creature == null) return;
        CameraController.SetTarget(_creature.transform.position);
    }
}
