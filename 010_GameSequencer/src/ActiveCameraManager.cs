using UnityEngine;

/// <summary>
/// Holds the camera the game is currently seen through: the board camera, or the photo-mode,
/// cinema or thumbnail camera while one of those has taken over. Whoever switches cameras sets
/// it, and switches it back when done.
/// </summary>
public class ActiveCameraManager : SingletonBehaviour<ActiveCameraManager>
{
    public static Camera ActiveCamera { get; set; }
}
