using System;
using UnityEngine;

/// <summary>
/// An item that a SpawnFactory hands out and takes back. Subclasses reset themselves in OnHire and
/// OnReturnToFactory.
/// </summary>
public class FactoryItemBehaviour : MonoBehaviour
{
    /// <summary>
    /// Set by SetSpawnFactory; returns this item to the factory it is bound to.
    /// </summary>
    private Func<FactoryItemBehaviour, bool> _returnToFactory;

    /// <summary>
    /// True from HireItem until the item is returned.
    /// </summary>
    public bool IsHired { get; private set; }

    public void SetSpawnFactory<T>(SpawnFactory<T> spawnFactory) where T : FactoryItemBehaviour
    {
        _returnToFactory = item => spawnFactory.ReturnItem((T)item);
    }

    /// <summary>
    /// Returns false when the item belongs to no factory, or is already in its pool.
    /// </summary>
    public bool ForceReturnToFactory()
    {
        if (_returnToFactory == null)
            return false;

        return _returnToFactory(this);
    }

    protected void ReturnToFactory()
    {
        ForceReturnToFactory();
    }

    internal void Hired()
    {
        IsHired = true;
        OnHire();
    }

    internal void Returned()
    {
        IsHired = false;
        OnReturnToFactory();
    }

    protected virtual void OnHire()
    {
    }

    protected virtual void OnReturnToFactory()
    {
    }
}
