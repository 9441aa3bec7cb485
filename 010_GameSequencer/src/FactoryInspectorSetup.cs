using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A SpawnFactory set up from the inspector: the prefab, where hired items go and where free items
/// wait. It keeps the items it hands out, in the order they were hired, so ClearAll can return them
/// all to the pool.
/// </summary>
[Serializable]
public class FactoryInspectorSetup<T> where T : FactoryItemBehaviour
{
    [SerializeField] private T prefab;
    [SerializeField] private Transform parent;
    [SerializeField] private Transform poolParent;

    private SpawnFactory<T> _factory;
    private readonly List<T> _hired = new List<T>();

    /// <summary>
    /// The items hired since the last ClearAll, in hire order.
    /// </summary>
    public List<T> List => _hired;

    /// <summary>
    /// Makes the pool with initialPoolSize items made at once.
    /// </summary>
    public void Setup(int initialPoolSize)
    {
        _factory = new SpawnFactory<T>(prefab, parent, initialPoolSize, true, poolParent);
    }

    /// <summary>
    /// Without a Setup call first, the pool starts empty and items are made as they are hired. Hired items are shown
    /// unless the caller passes false, as SpawnFactory's are (the sequencer's lanes and the file list's items are
    /// hired without it and laid out as shown).
    /// </summary>
    public T Hire(bool setActive = true)
    {
        if (_factory == null)
            _factory = new SpawnFactory<T>(prefab, parent, 0, false, poolParent);

        T item = _factory.HireItem(setActive);
        _hired.Add(item);
        return item;
    }

    /// <summary>
    /// Returns every hired item to the pool; items already returned on their own are left as they are.
    /// </summary>
    public void ClearAll()
    {
        for (int i = 0; i < _hired.Count; i++)
        {
            _hired[i].ForceReturnToFactory();
        }
        _hired.Clear();
    }
}
