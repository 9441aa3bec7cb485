/*
 * Two object pools hold spare instances on a stack and create a new one whenever the stack is
 * empty. A caller gets an item with GetItem and hands it back with ReturnItem, and the item can
 * then be reused by the next caller. The second pool does the same work inside a lock on a private
 * object, so that several threads can share it.
 */
using Unity.Collections;
using UnityEngine;

/// <summary>
/// Pools thingers
/// </summary>
sealed class VerySimplePool<T> where T : new()
{
    private const int DEFAULT_STARTING_POOL_SIZE = 3;

    private readonly StackList<T> _pool;

    public VerySimplePool(int startingSize = DEFAULT_STARTING_POOL_SIZE)
    {
        _pool = new StackList<T>();
        for (int i = 0; i < startingSize; i++)
        {
            _pool.Add(new T());
        }
    }


    public T GetItem()
    {
        if (_pool.Count == 0)
        {
            Debug.Log("new");
            // An item created here is not counted anywhere. If it is later returned, the pool
            // grows past its starting size.
            return new T();
        }
        Debug.Log("pop");
        return _pool.Pop();
    }

    public void ReturnItem(T obj)
    {
        // Nothing checks for duplicates, so each item should be returned only once, or two callers
        // could later receive the same object.
        _pool.Add(obj);
        Debug.Log("return");
    }
}


namespace GarteTro // the generated GarteTro messages name it GarteTro.VerySimpleThreadSafePool
{
sealed class VerySimpleThreadSafePool<T> where T : new()
{
    private const int DEFAULT_STARTING_POOL_SIZE = 3;

    private readonly StackList<T> _pool;
    private object _lock;

    public VerySimpleThreadSafePool(int startingSize = DEFAULT_STARTING_POOL_SIZE)
    {
        _pool = new StackList<T>();
        _lock = new object();
        for (int i = 0; i < startingSize; i++) _pool.Add(new T());
    }


    public T GetItem()
    {
        // Checking Count and popping happen under one lock, so two threads cannot both pop the
        // last item.
        lock (_lock)
        {
            if (_pool.Count == 0)
            {
                return new T();
            }
            return _pool.Pop();
        }
    }

    public void ReturnItem(T obj)
    {
        lock (_lock)
        {
            _pool.Add(obj);
        }

    }
}
}
