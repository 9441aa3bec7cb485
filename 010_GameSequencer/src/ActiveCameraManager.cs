using UnityEngine;

/// <summary>
/// Knows which camera the player is looking through now: the board camera, or the photo mode,
/// cinema or thumbnail camera while one of those has taken over. Those tools set it and set it
/// back when they end.
/// </summary>
public class ActiveCameraManager : SingletonBehaviour<ActiveCameraManager>
{
    private Camera _activeCamera;

    /// <summary>
    /// Null until a camera has been set; reading it does not create the manager.
    /// </summary>
    public static Camera ActiveCamera
    {
        get => HasInstance ? Instance._activeCamera : null;
        set => Instance._activeCamera = value;
    }
}
