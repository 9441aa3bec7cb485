/*
 * A map menu item that hosts a pooled custom behaviour instead of standard content. Setup sets up
 * the base item as Type.Custom with no action. It borrows an instance of the given prefab from
 * MapMenuManager, parents it at zero offset, binds it to a creature and opens it. OnUpdate keeps
 * the instance placed against the item according to the move direction. Returning to the factory
 * closes the instance and gives it back to the manager. Hover does not change the scale, and the
 * start position follows the behaviour's TransitionInBias.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
public class MapMenuItemCustom : MapMenuItem
{
    private MapMenuItemCustomBehaviour _instancedCustomMapItemCustom;
    private RectTransform _instancedCustomRectTransform;
    private CreatureGuid _creatureId;

    protected override float HoverScale()
    {
        return 1f;
    }

    protected override Vector3 GetStartPosition()
    {
        // A bias of 1 (the default) starts the item at its target, 0 starts it at the origin, and
        // 0.5 starts it halfway.
        return Vector3.Lerp(Vector3.zero, GetTargetPosition(), _instancedCustomMapItemCustom.TransitionInBias);
    }

    public void Setup(string title, CreatureGuid creatureId, MapMenuItemCustomBehaviour prefab)
    {
        Setup(null, null, null, title, "", "", Type.Custom, false, false, 1f, false, 1f);
        _instancedCustomMapItemCustom = prefab;
        var prefabGameObject = prefab.gameObject;
        _instancedCustomMapItemCustom = SingletonBehaviour<MapMenuManager>.Instance.GetCustomInstance(prefabGameObject);
        // Passing false keeps the instance's local layout instead of its world position under this
        // item.
        _instancedCustomMapItemCustom.transform.SetParent(this.transform,false);
        _instancedCustomMapItemCustom.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        _instancedCustomMapItemCustom.SetupCreature(creatureId);
        _instancedCustomMapItemCustom.gameObject.SetActive(true);
        _creatureId = creatureId;
        _instancedCustomRectTransform = _instancedCustomMapItemCustom.GetComponent<RectTransform>();
        _instancedCustomMapItemCustom.Open();
    }

    protected override void OnReturnToFactory()
    {
        _instancedCustomMapItemCustom.Close();
        SingletonBehaviour<MapMenuManager>.Instance.ReturnCustomInstance(_instancedCustomMapItemCustom);
        _instancedCustomMapItemCustom = null;
        _instancedCustomRectTransform = null;
        _creatureId = default;
        base.OnReturnToFactory();
    }

    public override void OnUpdate()
    {
        // The instance is null until Setup runs and again after the item returns to the factory,
        // so updates are skipped then.
        if (_instancedCustomMapItemCustom == null)
        {
            return;
        }
        // Maps a direction with components from -1 to 1 onto a pivot from 0 to 1, flipped.
        // Example: direction (1,0) with an item width of 100 gives pivot (0,0.5) and
        // anchoredPosition (-50,0).
        _instancedCustomRectTransform.pivot = (-GetGetItemMoveDirection() + Vector2.one) * 0.5f;
        _instancedCustomRectTransform.anchoredPosition = GetGetItemMoveDirection() * -(GetComponent<RectTransform>().rect.width * 0.5f);
    }
}
