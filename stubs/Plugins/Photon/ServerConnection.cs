// Stand-in for ServerConnection (PUN classic): which server the client talks to.
public enum ServerConnection
{
    MasterServer,
    GameServer,
    NameServer
}
