using Bounce.Unmanaged;
using Photon;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Authoritative manager for movable assets. Handles the state of the asset, not the actual existence of it
/// </summary>
public class MovableManager : PhotonSingletonBehaviour<MovableManager>
{
    /// <summary>
    /// Called to switch the state of an asset into carrying mode across all clients
    /// </summary>
    /// <param name="asset"></param>
    public static void Pickup(CreatureBoardAsset asset)
    {
        byte[] serializedCreatureGuid = NativeHelpers.UnmanagedToByteArray(asset.CreatureId);
        // Sent to all clients, so the caller changes state through the same path as everyone else.
        Instance.photonView.RPC("RPC_SwitchToCarrying", PhotonTargets.All, serializedCreatureGuid);
    }

    /// <summary>
    /// Received carry state across all clients
    /// </summary>
    [PunRPC]
    public void RPC_SwitchToCarrying(byte[] serializedCreatureGuid)
    {
        //Tries to find the local asset in the presenter
        if (CreaturePresenter.TryGetAsset(NativeHelpers.ByteArrayToUnmanaged<CreatureGuid>(serializedCreatureGuid),
            out CreatureBoardAsset asset))
        {
            asset.SwitchState(MovableBoardAsset.State.Carrying);
        }
    }

    /// <summary>
    /// Called to switch the state of an asset into dropping mode across all clients
    /// </summary>
    public static void Drop(CreatureBoardAsset asset, Vector3 dropDest, float height)
    {
        // Stores the landing spot locally before broadcasting, because others never echo it back.
        var creatureGuid = asset.Creature.CreatureId;

        var rot = asset.Rotator.localRotation;
        
        //while dropping active, store the position and rotation
        CreatureManager.StoreLocationData(creatureGuid, dropDest, rot);

        byte[] serializedCreatureGuid = NativeHelpers.UnmanagedToByteArray(asset.CreatureId);

        // Sent to others only. The caller has already run the drop animation locally.
        Instance.photonView.RPC("RPC_SwitchToDropping", PhotonTargets.Others, serializedCreatureGuid, dropDest, rot,
            height);
    }

    /// <summary>
    /// Received drop state across the other clients, tries to find
    /// </summary>
    [PunRPC]
    protected void RPC_SwitchToDropping(byte[] serializedCreatureGuid, Vector3 dest, Quaternion rotation, float height)
    {
        var guid = NativeHelpers.ByteArrayToUnmanaged<CreatureGuid>(serializedCreatureGuid);
        //Tries to find a drop local asset in the presenter
        if (CreaturePresenter.TryGetAsset(guid, out CreatureBoardAsset asset))
        {
            //If it's a drop, call
            asset.DropRpcReceived(dest, height);
        }

        // Stored even when the asset isn't present locally, so it lands at the right spot once it
        // spawns.
        CreatureManager.StoreLocationData(guid, dest, rotation);
    }

    protected void RPC_Teleport(long serializedNetworkId, Vector3 dest, long zoneCodeSerialized)
    {
    }
}
