// Stand-in for NetworkingPeer (PUN classic): the client's connection: its state, the server it is on, the regions the name server lists and the traffic counts. The name server is this machine, which lists one region.
// With a server address in the settings (PhotonServerSettings.ServerAddress) the connection is a websocket to the room
// service that runs with the server stand-in (stubs/Backend, <address>/rooms), which keeps the rooms shared between
// programs; without one, the room is local to this program. What comes in is handed to PhotonNetwork on the next dispatch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class NetworkingPeer
{
    // Operations to the room service.
    const byte OpJoin = 1, OpLeave = 2, OpEvent = 3, OpProperties = 4;
    // Messages from it.
    const byte MsgJoined = 1, MsgPlayerJoined = 2, MsgPlayerLeft = 3, MsgEvent = 4, MsgProperties = 5;

    readonly object m_SendLock = new object();
    ClientWebSocket m_Socket;

    public ClientState State { get; internal set; } = ClientState.PeerCreated;

    internal ServerConnection Server { get; set; } = ServerConnection.NameServer;

    /// <summary>The regions listed by the name server; null until connected to it, cleared on disconnect.</summary>
    public List<Region> AvailableRegions { get; internal set; }

    public TrafficStatsGameLevel TrafficStatsGameLevel { get; } = new TrafficStatsGameLevel();

    public string AppId { get; private set; }

    public string AppVersion { get; private set; }

    /// <summary>Rooms are shared through the room service at the settings' server address.</summary>
    internal bool UsesRoomService => !string.IsNullOrEmpty(PhotonNetwork.PhotonServerSettings.ServerAddress);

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

    /// <summary>Opens the websocket to the room service; PhotonNetwork hears whether it opened, then what comes in, then
    /// that it dropped (unless it was closed here).</summary>
    internal void ConnectToRoomService()
    {
        var socket = new ClientWebSocket();
        m_Socket = socket;
        string address = PhotonNetwork.PhotonServerSettings.ServerAddress.TrimEnd('/');
        var uri = new Uri((address.StartsWith("http") ? "ws" + address.Substring(4) : address) + "/rooms");
        Task.Run(async () =>
        {
            try
            {
                await socket.ConnectAsync(uri, CancellationToken.None);
            }
            catch (Exception e)
            {
                Post(socket, () => PhotonNetwork.OnRoomServiceUnreachable(e.Message));
                return;
            }
            Post(socket, PhotonNetwork.OnRoomServiceConnected);
            await Receive(socket);
        });
    }

    internal void CloseRoomService()
    {
        ClientWebSocket socket = m_Socket;
        m_Socket = null;
        if (socket == null) return;
        try
        {
            if (socket.State == WebSocketState.Open)
                socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait(1000);
        }
        catch (Exception)
        {
        }
        socket.Dispose();
    }

    internal void Join(string roomName, string userId, string nickName, byte[] properties) => Send(OpJoin, w =>
    {
        w.Write(roomName);
        w.Write(userId ?? "");
        w.Write(nickName ?? "");
        WriteBytes(w, properties);
    });

    internal void Leave() => Send(OpLeave, _ => { });

    /// <summary>An event for the target players (PhotonNetwork's To* codes; the actor number for one player), added to
    /// the room's cache or taking the view's events out of it (PhotonNetwork's Cache* codes).</summary>
    internal void RaiseEvent(byte target, int actor, byte cache, int viewId, byte[] content) => Send(OpEvent, w =>
    {
        w.Write(target);
        w.Write(actor);
        w.Write(cache);
        w.Write(viewId);
        WriteBytes(w, content);
    });

    internal void SetProperties(byte[] all, byte[] changed) => Send(OpProperties, w =>
    {
        WriteBytes(w, all);
        WriteBytes(w, changed);
    });

    void Send(byte op, Action<BinaryWriter> write)
    {
        var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
        {
            writer.Write(op);
            write(writer);
        }
        TrafficStatsGameLevel.OperationByteCount += stream.Length;
        lock (m_SendLock)
        {
            try
            {
                m_Socket?.SendAsync(stream.ToArray(), WebSocketMessageType.Binary, true, CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                // A dropped connection is reported by the receiving side.
            }
        }
    }

    async Task Receive(ClientWebSocket socket)
    {
        var buffer = new byte[64 * 1024];
        var message = new MemoryStream();
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close) break;
                message.Write(buffer, 0, result.Count);
                if (!result.EndOfMessage) continue;
                byte[] data = message.ToArray();
                message.SetLength(0);
                TrafficStatsGameLevel.EventByteCount += data.Length;
                Post(socket, Read(data));
            }
        }
        catch (Exception)
        {
        }
        Post(socket, PhotonNetwork.OnRoomServiceLost);
    }

    /// <summary>What the room service sent, as the PhotonNetwork call it makes.</summary>
    static Action Read(byte[] data)
    {
        var r = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
        switch (r.ReadByte())
        {
            case MsgJoined:
            {
                int actor = r.ReadInt32(), master = r.ReadInt32();
                var others = new List<PhotonPlayer>();
                for (int i = r.ReadInt32(); i > 0; i--) others.Add(ReadPlayer(r));
                return () => PhotonNetwork.OnJoinedSharedRoom(actor, master, others);
            }
            case MsgPlayerJoined:
            {
                PhotonPlayer player = ReadPlayer(r);
                return () => PhotonNetwork.OnPlayerJoined(player);
            }
            case MsgPlayerLeft:
            {
                int actor = r.ReadInt32(), master = r.ReadInt32();
                return () => PhotonNetwork.OnPlayerLeft(actor, master);
            }
            case MsgEvent:
            {
                int sender = r.ReadInt32();
                byte[] content = ReadBytes(r);
                return () => PhotonNetwork.OnEvent(sender, content);
            }
            case MsgProperties:
            {
                int actor = r.ReadInt32();
                byte[] changed = ReadBytes(r);
                return () => PhotonNetwork.OnPropertiesChanged(actor, changed);
            }
            default:
                return () => UnityEngine.Debug.LogWarning("Photon: unknown message from the room service");
        }
    }

    /// <summary>A player of the room: actor number, user id, nick name and custom properties.</summary>
    static PhotonPlayer ReadPlayer(BinaryReader r)
    {
        var player = new PhotonPlayer(false, r.ReadInt32(), null) { UserId = r.ReadString() };
        player.NickName = r.ReadString();
        if (ExitGames.Client.Photon.Protocol.Deserialize(ReadBytes(r)) is ExitGames.Client.Photon.Hashtable properties)
            foreach (var pair in properties)
                player.CustomProperties[pair.Key] = pair.Value;
        return player;
    }

    /// <summary>Hands the call to PhotonNetwork's next dispatch, unless the socket has been closed or replaced.</summary>
    void Post(ClientWebSocket socket, Action action) => PhotonNetwork.Post(() =>
    {
        if (ReferenceEquals(socket, m_Socket)) action();
    });

    static void WriteBytes(BinaryWriter w, byte[] bytes)
    {
        w.Write(bytes.Length);
        w.Write(bytes);
    }

    static byte[] ReadBytes(BinaryReader r) => r.ReadBytes(r.ReadInt32());
}
