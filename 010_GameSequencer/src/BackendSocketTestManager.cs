/*
 * A load-test client that shows one websocket connection's state by recoloring its own renderer.
 * Each instance takes the next id from a static counter and uses it to pick its grid position.
 * Every frame, Update waits until the backend has a server URL and then has only the first
 * instance to reach that point start a Steam sign-in. Each instance waits for a non-default
 * session id before asking its socket client to switch to that server.
 */
using static Lansarex.TaleSpire.Runtime.BackendSocketClient;
using Bounce.Singletons;
using Bounce.Unmanaged;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// Demonstrates how to create a websocket client that spawns x number of actual connections.
/// </summary>
public class BackendSocketTestManager : SimpleSingletonBehaviour<BackendSocketTestManager>
{
    private const int _horizontalCount = 40;
    private static int _nextId;
    private static bool _anyoneHasRequestedSigning;

    /// <summary>
    /// The field initializer runs once per instance, so the first instance gets id 1, the next gets
    /// 2, and so on.
    /// </summary>
    private int _id = ++_nextId;

    [SerializeField]
    private StandaloneBackendSocketClient _socketClient;

    [SerializeField]
    private Renderer _renderer;

    private bool _started;

    protected override void OnInstanceSetup()
    {
        // Removing each handler before adding it means that running the setup again still leaves
        // only one subscription per event.
        _socketClient.OnOpen -= OnWebsocketOpen;
        _socketClient.OnOpen += OnWebsocketOpen;
        _socketClient.OnLostConnection -= OnWebsocketLostConnection;
        _socketClient.OnLostConnection += OnWebsocketLostConnection;
        _socketClient.OnClose -= OnWebsocketClose;
        _socketClient.OnClose += OnWebsocketClose;

        _renderer.material.color = Color.white;
        // This lays instances out 40 per row, 0.3 units apart. For example, id 41 gives x = 41 %
        // 40 - 20 = -19 and z = 41 / 40 = 1, which scales to (-5.7, 0, 0.3).
        gameObject.transform.position = new Vector3(_id % _horizontalCount - 20, 0, _id / _horizontalCount) * 0.3f;
    }

    private void OnWebsocketOpen()
    {
        _renderer.material.color = Color.green;
    }

    private void OnWebsocketLostConnection()
    {
        _renderer.material.color = Color.red;
    }

    private void OnWebsocketClose()
    {
        _renderer.material.color = Color.blue;
    }

    private void Update()
    {
        // The flag is static, so only one sign-in request goes out across all instances, whether
        // it succeeds or fails.
        if (!_anyoneHasRequestedSigning && !string.IsNullOrWhiteSpace(BackendManager.ServerUrl))
        {
            _anyoneHasRequestedSigning = true;
            Debug.Log("####### TRY SIGN IN");
            BackendManager.SignInWithSteam(
                () =>
                {
                    Debug.Log("####### SIGNED IN");
                },
                (msg) =>
                {
                    Debug.LogWarning("####### FAILED TO SIGN IN");
                }
                );
        }

        if (!_started)
        {
            if (BackendManager.SessionId != default(NGuid) && !string.IsNullOrWhiteSpace(BackendManager.ServerUrl))
            {
                _started = true;
                // Yellow marks a connection that was requested but has not yet opened. The open,
                // lost and close events later replace it with green, red or blue.
                _renderer.material.color = Color.yellow;

                _socketClient.RequestSwitchServer(BackendManager.ServerUrl, null);
            }
        }
    }
}
