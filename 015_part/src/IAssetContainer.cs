using UnityEngine;

/// <summary>
/// Interface for containers that can handle asset loading
/// </summary>
public interface IAssetContainer
{
    /// <summary>
    /// Handle a loaded asset
    /// </summary>
    /// <param name="loader">The asset loader that loaded the asset</param>
    /// <param name="go">The loaded asset GameObject</param>
    void HandleLoadedAsset(AssetLoader loader, GameObject go);
}
