using Bounce.Unmanaged;
using Photon;
using UnityEngine;

/// <summary>
/// Exchanges and maintains the local transforms, in a way only the dropping is broadcast in case we are out of sync with the network
/// </summary>
public class MovableHandle : PunBehaviour, IPunObservable
{
    //Assets
    public MovableBoardAsset Asset;

    private static CreatureGuid _unsetSearchId;
    /// <summary>
    /// A non-default id means an attach is pending until the asset exists locally.
    /// </summary>
    private CreatureGuid _idOfAssetSearchingFor = _unsetSearchId;


    /// <summary>
    /// Create a new handle asset
    /// </summary>
    public static MovableHandle Spawn()
    {
        return PhotonNetwork.Instantiate("MovableHandle", new Vector3(0, 0, 0), Quaternion.identity, 0)
            .GetComponent<MovableHandle>();
    }

    private void Update()
    {
        if (_idOfAssetSearchingFor != _unsetSearchId)
        {
            // Polled every frame because the attach RPC can arrive before the asset is spawned.
            if (CreaturePresenter.TryGetAsset(_idOfAssetSearchingFor, out CreatureBoardAsset asset))
            {
                Asset = asset;
                _idOfAssetSearchingFor = _unsetSearchId;
            }
        }

        if (Asset != null)
        {
            if (photonView.isMine)
            {
                Asset.ExternalUpdate(true);
            }
            else
            {
                Asset.ExternalUpdate(false);
            }
        }
    }

    /// <summary>
    /// Sends and receives required data for network alignment. When owned, it sends all values, when not owned, it receives all values
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="info"></param>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // With no asset attached, nothing is written or read, so both sides must agree on the
        // attachment.
        if (Asset != null)
        {
            if (stream.isWriting)
            {
                stream.SendNext(Asset.transform.position);
                stream.SendNext(Asset.TargetHeight);
                stream.SendNext(Asset.Rotator.localRotation);

                // The owner records its own sent values, so the correct-values stay current if
                // ownership switches.
                Asset.CorrectPos = Asset.transform.position;
                Asset.CorrectHeight = Asset.TargetHeight;
                Asset.CorrectRotation = Asset.Rotator.localRotation;
            }
            else
            {
                Asset.CorrectPos = (Vector3) stream.ReceiveNext();
                Asset.CorrectHeight = (float) stream.ReceiveNext();
                Asset.CorrectRotation = (Quaternion) stream.ReceiveNext();
            }
        }
    }

    /// <summary>
    /// Attach to another asset
    /// </summary>
    public void Attach(CreatureBoardAsset asset)
    {
        byte[] serializedCreatureGuid = NativeHelpers.UnmanagedToByteArray(asset.CreatureId);
        // Sent to all clients, the caller included, so every client resolves the same asset.
        photonView.RPC("RPC_Attach",PhotonTargets.All, serializedCreatureGuid);
    }
    
    [PunRPC]
    private void RPC_Attach(byte[] serializedCreatureGuid)
    {
        var cId = NativeHelpers.ByteArrayToUnmanaged<CreatureGuid>(serializedCreatureGuid);
        _idOfAssetSearchingFor = cId;
    }

    /// <summary>
    /// Detach from the current asset
    /// </summary>
    public void Detach()
    {
        photonView.RPC("RPC_Detach",PhotonTargets.All);
    }

    [PunRPC]
    private void RPC_Detach()
    {
        _idOfAssetSearchingFor = _unsetSearchId;
        Asset = null;
    }
}
