/*
 * Spawns child connection objects for load testing. A mouse click on this object spawns a batch at
 * once and turns on steady spawning, which then adds one child every 0.05 seconds until the object
 * has 1000 children.
 */
using Bounce.Unmanaged;
using UnityEngine;

public class LoadTestConnectionSpawner : MonoBehaviour
{
    [SerializeField]
    private GameObject _prefab;
    
    [SerializeField]
    private int _spawnPerClick = 10;
    private int _target = 1000;
    /// <summary>
    /// A negative value keeps automatic spawning off until the first click sets it to 0.
    /// </summary>
    private float _nextSpawn = -1f;

    NGuid SessionId;
    [SerializeField]
    string ServerUrl;

    private void OnMouseDown()
    {
        for (int i = 0; i < _spawnPerClick; i++)
        {
            Instantiate(_prefab, transform);
            _nextSpawn = 0f;
        }
    }

    private const float SPAWN_DELAY = .05f;

    private void Update()
    {
        // These copies of the backend's values are refreshed every frame.
        SessionId = BackendManager.SessionId;
        ServerUrl = BackendManager.ServerUrl;

        if (transform.childCount < _target)
        {
            // At most one spawn happens per frame, so the rate is capped at about 20 per second or
            // at the frame rate, whichever is lower.
            if (_nextSpawn >= 0f && _nextSpawn < Time.time)
            {
                Instantiate(_prefab, transform);
                _nextSpawn = Time.time + SPAWN_DELAY;
            }
        }
    }
}
