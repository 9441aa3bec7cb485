using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of items made from one prefab. Hired items are parented to the transform; free items wait,
/// inactive, under the pool parent (or the transform when there is none).
/// </summary>
public class SpawnFactory<T> where T : FactoryItemBehaviour
{
    private readonly T         _prefab;
    private readonly Transform _transform;
    private readonly Transform _poolParent;
    private readonly Stack<T>  _available;

    /// <summary>
    /// With performWarmUp, initialPoolSize items are made at once; otherwise items are made as they
    /// are hired.
    /// </summary>
    public SpawnFactory(T prefab, Transform transform = null, int initialPoolSize = 10, bool performWarmUp = true, Transform poolParent = null)
    {
        _prefab     = prefab;
        _transform  = transform;
        _poolParent = poolParent;
        _available  = new Stack<T>(initialPoolSize);

        if (performWarmUp)
        {
            for (int i = 0; i < initialPoolSize; i++)
                _available.Push(Spawn());
        }
    }

    private Transform PoolTransform => _poolParent != null ? _poolParent : _transform;

    private T Spawn()
    {
        T item = Object.Instantiate(_prefab, PoolTransform);
        item.gameObject.SetActive(false);
        item.SetSpawnFactory(this);
        return item;
    }

    /// <summary>
    /// Takes a free item, or makes one when none is left, and shows it unless setActive is false (as callers that keep it hidden pass).
    /// </summary>
    public T HireItem(bool setActive = true)
    {
        T item = _available.Count > 0 ? _available.Pop() : Spawn();

        item.transform.SetParent(_transform, false);
        item.Hired();

        if (setActive)
            item.gameObject.SetActive(true);

        return item;
    }

    /// <summary>
    /// Deactivates the item and parks it under the pool transform. Returns false when the item is
    /// already free.
    /// </summary>
    public bool ReturnItem(T item)
    {
        if (_available.Contains(item))
            return false;

        item.Returned();
        item.gameObject.SetActive(false);
        item.transform.SetParent(PoolTransform, false);
        _available.Push(item);
        return true;
    }

    /// <summary>
    /// Active children of the transform, that is the hired items that are shown.
    /// </summary>
    public int GetActiveChildCount()
    {
        int count = 0;
        for (int i = 0; i < _transform.childCount; i++)
        {
            if (_transform.GetChild(i).gameObject.activeSelf)
                count++;
        }

        return count;
    }
}
