/*
 * Base for custom map menu content, with hooks for instance creation, creature binding, opening
 * and closing, and a TransitionInBias of 1 by default.
 */
using UnityEngine;

public abstract class MapMenuItemCustomBehaviour : MonoBehaviour
{
    public abstract void OnCreateInstance();

    public abstract void SetupCreature(CreatureGuid creatureId);

    public abstract void Close();

    public abstract void Open();

    public virtual float TransitionInBias => 1f;
}
