// Stand-in for ClientState (PUN classic): where the client's connection stands.
public enum ClientState
{
    PeerCreated,
    ConnectingToNameServer,
    ConnectedToNameServer,
    ConnectingToMasterserver,
    ConnectedToMaster,
    Joining,
    Joined,
    Leaving,
    Disconnecting,
    Disconnected
}
