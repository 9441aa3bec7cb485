// Stand-in for PhotonPlayer (PUN classic): a player of the room, with its name, user id and custom properties.
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    public PhotonPlayer(bool isLocal, int actorId, string nickName)
    {
        IsLocal = isLocal;
        ID = actorId;
        NickName = nickName;
    }

    /// <summary>The actor number in the room; -1 outside a room.</summary>
    public int ID { get; internal set; }

    public string NickName { get; set; }

    /// <summary>The user id of the authentication values, known once connected.</summary>
    public string UserId { get; internal set; }

    public bool IsLocal { get; }

    /// <summary>Whether the player left the room but may come back; a player of this process never is.</summary>
    public bool IsInactive { get; internal set; }

    public bool IsMasterClient => PhotonNetwork.inRoom && ReferenceEquals(PhotonNetwork.masterClient, this);

    public Hashtable CustomProperties { get; } = new Hashtable();

    /// <summary>Merges the properties (a null value removes the key). In a room the local player's change goes to
    /// the others, and is announced with OnPhotonPlayerPropertiesChanged, as the server confirms it.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        var changed = new Hashtable();
        foreach (var pair in propertiesToSet)
        {
            if (pair.Value == null) CustomProperties.Remove(pair.Key);
            else CustomProperties[pair.Key] = pair.Value;
            changed[pair.Key] = pair.Value;
        }
        if (!PhotonNetwork.inRoom) return;
        if (IsLocal && PhotonNetwork.networkingPeer.UsesRoomService)
            PhotonNetwork.networkingPeer.SetProperties(Protocol.Serialize(CustomProperties), Protocol.Serialize(changed));
        PhotonNetwork.Enqueue(() => PhotonNetwork.SendMonoMessage("OnPhotonPlayerPropertiesChanged", (object)new object[] { this, changed }));
    }

    public override string ToString() => $"#{ID:00} '{NickName}'";
}
