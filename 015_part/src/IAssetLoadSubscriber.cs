/*
 * Receives a loaded asset GameObject with its pack and asset identifiers.
 */
using Bounce.Unmanaged;
using UnityEngine;

public interface IAssetLoadSubscriber
{
    void OnAssetLoaded(NGuid assetPackId, string assetId, GameObject asset);
}
