// Stand-in for NetworkingPeer (PUN classic): the client's connection: its state, the server it is on, the regions the name server lists and the traffic counts. The name server is this machine, which lists one region.
using System.Collections.Generic;

public class NetworkingPeer
{
    public ClientState State { get; internal set; } = ClientState.PeerCreated;

    internal ServerConnection Server { get; set; } = ServerConnection.NameServer;

    /// <summary>The regions listed by the name server; null until connected to it, cleared on disconnect.</summary>
    public List<Region> AvailableRegions { get; internal set; }

    public TrafficStatsGameLevel TrafficStatsGameLevel { get; } = new TrafficStatsGameLevel();

    public string AppId { get; private set; }

    public string AppVersion { get; private set; }

    public void SetApp(string appId, string gameVersion)
    {
        AppId = appId;
        AppVersion = gameVersion;
    }

    /// <summary>Connects to the name server; the connection completes on the next dispatch.</summary>
    public bool ConnectToNameServer()
    {
        if (PhotonNetwork.connected) return false;
        State = ClientState.ConnectingToNameServer;
        PhotonNetwork.Enqueue(() =>
        {
            if (State != ClientState.ConnectingToNameServer) return;
            State = ClientState.ConnectedToNameServer;
            Server = ServerConnection.NameServer;
            AvailableRegions = new List<Region> { new Region { Code = CloudRegionCode.us, Cluster = nameof(CloudRegionCode.us) } };
        });
        return true;
    }
}
