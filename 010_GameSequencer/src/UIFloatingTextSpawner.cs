/*
 * Spawns floating messages from a pool of text items parented under this object.
 */
using UnityEngine;

public class UIFloatingTextSpawner : MonoBehaviour
{
    [SerializeField]
    private UIFloatingTextFactoryItem _prefab;

    private SpawnFactory<UIFloatingTextFactoryItem> _factory;

    /// <summary>
    /// Hires a pooled item and starts it; Awake must have built the factory first.
    /// </summary>
    public void SendFloatingMessage(Vector3 position, Transform transform, string message)
    {
        _factory.HireItem().Setup(position, transform, message);
    }

    void Awake()
    {
        _factory = new SpawnFactory<UIFloatingTextFactoryItem>(_prefab, transform);
    }

}
