// Stand-in for PhotonNetwork (PUN classic): the realtime connection. Connecting, joining and leaving complete on a later
// dispatch (each frame, through the player loop) and raise the callbacks by name on the scripts of SendMonoMessageTargets,
// or of every object if none are set. With a server address in PhotonServerSettings the rooms are the room service's,
// shared between programs (NetworkingPeer): the players in join order, the first the master client; RPCs, instantiation,
// view data and player properties go to the others through it, and what is buffered reaches a player who joins later.
// Without one the room is local: the local player is its only player and its master client.
using System;
using System.Collections.Generic;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;
using Object = UnityEngine.Object;

public static class PhotonNetwork
{
    const int MaxViewIds = 1000;

    // Who an event is for, and what it does to the room's cache (NetworkingPeer.RaiseEvent).
    internal const byte ToOthers = 0, ToAll = 1, ToMaster = 2, ToPlayer = 3;
    internal const byte CacheNone = 0, CacheAdd = 1, CacheRemoveView = 2;
    // What an event carries: its first value.
    internal const byte EvRpc = 0, EvInstantiate = 1, EvDestroy = 2, EvSerialize = 3, EvOwnership = 4;

    static readonly object s_Lock = new object();
    static List<Action> s_Pending = new List<Action>();
    static readonly Dictionary<int, PhotonView> s_Views = new Dictionary<int, PhotonView>();
    static int s_LastPlayerViewId;
    static float s_NextSerializeTime;
    static GameObject s_Handler;
    static readonly Dictionary<int, PhotonPlayer> s_Players = new Dictionary<int, PhotonPlayer>();
    static int s_MasterId;
    static Room s_JoiningRoom;

    public static HashSet<GameObject> SendMonoMessageTargets;

    public static AuthenticationValues AuthValues;

    public static int sendRate = 20;

    public static int sendRateOnSerialize = 10;

    public static bool autoJoinLobby = true;

    public static bool autoCleanUpPlayerObjects = true;

    public static ServerSettings PhotonServerSettings { get; } = new ServerSettings();

    public static NetworkingPeer networkingPeer { get; } = new NetworkingPeer();

    public static PhotonPlayer player { get; } = new PhotonPlayer(true, -1, "");

    public static string playerName
    {
        get => player.NickName;
        set => player.NickName = value;
    }

    public static ClientState connectionStateDetailed => networkingPeer.State;

    public static ServerConnection Server => networkingPeer.Server;

    public static bool connected
    {
        get
        {
            switch (networkingPeer.State)
            {
                case ClientState.PeerCreated:
                case ClientState.ConnectingToNameServer:
                case ClientState.ConnectingToMasterserver:
                case ClientState.Disconnected:
                    return false;
                default:
                    return true;
            }
        }
    }

    public static Room room { get; private set; }

    public static bool inRoom => room != null;

    public static PhotonPlayer masterClient => inRoom && s_Players.TryGetValue(s_MasterId, out PhotonPlayer master) ? master : null;

    public static bool isMasterClient => inRoom && s_MasterId == player.ID;

    /// <summary>The room's players, the local one included, by actor number.</summary>
    public static PhotonPlayer[] playerList
    {
        get
        {
            if (!inRoom) return Array.Empty<PhotonPlayer>();
            var players = new List<PhotonPlayer>(s_Players.Values);
            players.Sort((a, b) => a.ID.CompareTo(b.ID));
            return players.ToArray();
        }
    }

    /// <summary>Connects to the master server of the region (the room service, when the settings name one);
    /// OnConnectedToMaster follows on a later dispatch, or OnFailedToConnectToPhoton.</summary>
    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion, string cluster)
    {
        networkingPeer.SetApp(PhotonServerSettings.AppID, gameVersion);
        if (networkingPeer.UsesRoomService)
        {
            if (!CanConnect()) return false;
            EnsureHandler();
            networkingPeer.State = ClientState.ConnectingToMasterserver;
            networkingPeer.TrafficStatsGameLevel.OperationCount++;
            networkingPeer.ConnectToRoomService();
            return true;
        }
        Operation(() =>
        {
            if (!CanConnect()) return;
            OnConnectedToMaster();
        });
        return true;
    }

    static bool CanConnect()
    {
        if (networkingPeer.State == ClientState.PeerCreated || networkingPeer.State == ClientState.Disconnected
                                                           || networkingPeer.State == ClientState.ConnectedToNameServer) return true;
        Debug.LogWarning("ConnectToRegion() failed. Can only connect while in state 'Disconnected'. Current state: " + networkingPeer.State);
        return false;
    }

    static void OnConnectedToMaster()
    {
        networkingPeer.State = ClientState.ConnectedToMaster;
        networkingPeer.Server = ServerConnection.MasterServer;
        player.UserId = AuthValues?.UserId ?? Guid.NewGuid().ToString();
        SendMonoMessage("OnConnectedToMaster");
    }

    internal static void OnRoomServiceConnected()
    {
        if (networkingPeer.State == ClientState.ConnectingToMasterserver) OnConnectedToMaster();
    }

    internal static void OnRoomServiceUnreachable(string reason)
    {
        Debug.LogWarning("Photon: the room service at " + PhotonServerSettings.ServerAddress + " can't be reached: " + reason);
        networkingPeer.CloseRoomService();
        networkingPeer.State = ClientState.Disconnected;
        SendMonoMessage("OnFailedToConnectToPhoton", DisconnectCause.Exception);
    }

    /// <summary>The room service's connection dropped: the room is left and the client disconnected.</summary>
    internal static void OnRoomServiceLost()
    {
        networkingPeer.CloseRoomService();
        bool wasInRoom = inRoom;
        CloseRoom();
        networkingPeer.State = ClientState.Disconnected;
        SendMonoMessage("OnConnectionFail", DisconnectCause.Exception);
        if (wasInRoom) SendMonoMessage("OnLeftRoom");
        SendMonoMessage("OnDisconnectedFromPhoton");
    }

    /// <summary>Joins the room of that name, making it first if needed (OnCreatedRoom, then OnJoinedRoom).</summary>
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (networkingPeer.State != ClientState.ConnectedToMaster)
        {
            Debug.LogError("JoinOrCreateRoom failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnConnectedToMaster.");
            return false;
        }
        networkingPeer.State = ClientState.Joining;
        s_JoiningRoom = new Room(roomName, roomOptions);
        if (networkingPeer.UsesRoomService)
        {
            networkingPeer.TrafficStatsGameLevel.OperationCount++;
            networkingPeer.Join(roomName, player.UserId, player.NickName, Protocol.Serialize(player.CustomProperties));
        }
        else
            Operation(() => OnJoinedSharedRoom(1, 1, new List<PhotonPlayer>()));
        return true;
    }

    /// <summary>In the room as the given actor, with the others already in it; the first to join made it.</summary>
    internal static void OnJoinedSharedRoom(int actor, int master, List<PhotonPlayer> others)
    {
        if (networkingPeer.State != ClientState.Joining) return;
        room = s_JoiningRoom;
        player.ID = actor;
        s_Players.Clear();
        s_Players[actor] = player;
        foreach (PhotonPlayer other in others) s_Players[other.ID] = other;
        s_MasterId = master;
        networkingPeer.State = ClientState.Joined;
        networkingPeer.Server = ServerConnection.GameServer;
        if (others.Count == 0) SendMonoMessage("OnCreatedRoom");
        SendMonoMessage("OnJoinedRoom");
    }

    internal static void OnPlayerJoined(PhotonPlayer other)
    {
        if (!inRoom) return;
        s_Players[other.ID] = other;
        SendMonoMessage("OnPhotonPlayerConnected", other);
    }

    /// <summary>A player left: the networked objects it owned go with it, and the next in line may be master now.</summary>
    internal static void OnPlayerLeft(int actor, int master)
    {
        if (!inRoom || !s_Players.Remove(actor, out PhotonPlayer other)) return;
        if (autoCleanUpPlayerObjects)
            foreach (PhotonView view in Views())
                if (view != null && view.isInstantiated && ReferenceEquals(view.owner, other)) Object.Destroy(view.gameObject);
        SendMonoMessage("OnPhotonPlayerDisconnected", other);
        if (master == s_MasterId) return;
        s_MasterId = master;
        SendMonoMessage("OnMasterClientSwitched", masterClient);
    }

    internal static void OnPropertiesChanged(int actor, byte[] changed)
    {
        if (!inRoom || !s_Players.TryGetValue(actor, out PhotonPlayer other) || !(Protocol.Deserialize(changed) is Hashtable properties)) return;
        foreach (var pair in properties)
        {
            if (pair.Value == null) other.CustomProperties.Remove(pair.Key);
            else other.CustomProperties[pair.Key] = pair.Value;
        }
        SendMonoMessage("OnPhotonPlayerPropertiesChanged", (object)new object[] { other, properties });
    }

    /// <summary>Leaves the room (OnLeftRoom) and goes back to the master server (OnConnectedToMaster).</summary>
    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (!inRoom)
        {
            Debug.LogWarning("PhotonNetwork.LeaveRoom() failed: the client is not in a room.");
            return false;
        }
        networkingPeer.State = ClientState.Leaving;
        if (networkingPeer.UsesRoomService) networkingPeer.Leave();
        Operation(() =>
        {
            if (networkingPeer.State != ClientState.Leaving) return;
            CloseRoom();
            networkingPeer.State = ClientState.ConnectingToMasterserver;
            networkingPeer.Server = ServerConnection.MasterServer;
            SendMonoMessage("OnLeftRoom");
            Operation(() =>
            {
                if (networkingPeer.State != ClientState.ConnectingToMasterserver) return;
                networkingPeer.State = ClientState.ConnectedToMaster;
                SendMonoMessage("OnConnectedToMaster");
            });
        });
        return true;
    }

    /// <summary>Leaves any room (OnLeftRoom) and disconnects (OnDisconnectedFromPhoton) on the next dispatch.</summary>
    public static void Disconnect()
    {
        Operation(() =>
        {
            if (networkingPeer.State == ClientState.PeerCreated || networkingPeer.State == ClientState.Disconnected) return;
            networkingPeer.CloseRoomService();
            bool wasInRoom = inRoom;
            CloseRoom();
            networkingPeer.State = ClientState.Disconnected;
            networkingPeer.AvailableRegions = null;
            if (wasInRoom) SendMonoMessage("OnLeftRoom");
            SendMonoMessage("OnDisconnectedFromPhoton");
        });
    }

    /// <summary>Makes the prefab from Resources with a PhotonView the local player owns, and calls
    /// OnPhotonInstantiate on its scripts; the others make it too. Only in a room.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data = null)
    {
        if (!inRoom)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + connectionStateDetailed);
            return null;
        }
        GameObject go = Spawn(prefabName, position, rotation, data, player, null, Time.time, out int[] viewIds);
        if (go != null)
            RaiseEvent(ToOthers, 0, CacheAdd, viewIds[0], new object[] { EvInstantiate, viewIds[0], prefabName, position, rotation, viewIds, data, (double)Time.time });
        return go;
    }

    /// <summary>The prefab made with its views owned by the player, under the given view ids (new ones for the local player).</summary>
    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, object[] data, PhotonPlayer owner, int[] ids, double time, out int[] viewIds)
    {
        viewIds = null;
        GameObject prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
            return null;
        }
        var go = (GameObject)Object.Instantiate(prefab, position, rotation);
        PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
        if (views.Length == 0) views = new[] { go.AddComponent<PhotonView>() };
        viewIds = new int[views.Length];
        for (int i = 0; i < views.Length; i++)
        {
            PhotonView view = views[i];
            view.isInstantiated = true;
            view.SetOwner(owner);
            view.instantiationData = data;
            view.viewID = viewIds[i] = ids != null && i < ids.Length ? ids[i] : AllocatePlayerViewID();
        }
        var info = new PhotonMessageInfo(owner, time, views[0]);
        foreach (MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>(true))
            Send(behaviour, "OnPhotonInstantiate", new object[] { info });
        return go;
    }

    public static void Destroy(PhotonView targetView)
    {
        if (targetView != null) Destroy(targetView.gameObject);
    }

    /// <summary>Destroys a networked object, for the others too; only its owner, or the master client, may.</summary>
    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null) return;
        PhotonView view = targetGo.GetComponent<PhotonView>();
        if (view != null && !view.isMine && !isMasterClient)
        {
            Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + view.viewID);
            return;
        }
        if (view != null && view.isInstantiated && inRoom)
            RaiseEvent(ToOthers, 0, CacheRemoveView, view.viewID, new object[] { EvDestroy, view.viewID });
        Object.Destroy(targetGo);
    }

    /// <summary>The lowest free id: the same scenes, built in the same order, number their views alike in every
    /// program, as the editor numbers a scene's views.</summary>
    internal static int AllocateSceneViewID()
    {
        lock (s_Lock)
        {
            int id = 1;
            while (s_Views.ContainsKey(id)) id++;
            return id;
        }
    }

    static int AllocatePlayerViewID()
    {
        lock (s_Lock)
        {
            int id;
            do
            {
                s_LastPlayerViewId = s_LastPlayerViewId % (MaxViewIds - 1) + 1;
                id = player.ID * MaxViewIds + s_LastPlayerViewId;
            } while (s_Views.ContainsKey(id));
            return id;
        }
    }

    internal static void RegisterView(PhotonView view)
    {
        lock (s_Lock)
            if (view.viewID != 0) s_Views[view.viewID] = view;
    }

    internal static void UnregisterView(PhotonView view)
    {
        lock (s_Lock)
            if (s_Views.TryGetValue(view.viewID, out PhotonView known) && ReferenceEquals(known, view))
                s_Views.Remove(view.viewID);
    }

    static PhotonView[] Views()
    {
        lock (s_Lock) return new List<PhotonView>(s_Views.Values).ToArray();
    }

    /// <summary>Leaving a room takes the networked objects with it.</summary>
    static void CloseRoom()
    {
        if (room == null) return;
        if (autoCleanUpPlayerObjects)
            foreach (PhotonView view in Views())
                if (view != null && view.isInstantiated) Object.Destroy(view.gameObject);
        room = null;
        s_Players.Clear();
        player.ID = -1;
    }

    /// <summary>Sends the event's values to the target players through the room service; in a local room only the
    /// local player's own copy comes back (on the next dispatch) when it is one of the targets.</summary>
    internal static void RaiseEvent(byte target, int actor, byte cache, int viewId, object[] content)
    {
        networkingPeer.TrafficStatsGameLevel.OperationCount++;
        if (networkingPeer.UsesRoomService)
            networkingPeer.RaiseEvent(target, actor, cache, viewId, Protocol.Serialize(content));
        else if (target == ToAll)
        {
            byte[] copy = Protocol.Serialize(content);
            Enqueue(() => OnEvent(player.ID, copy));
        }
    }

    internal static void OnEvent(int senderId, byte[] data)
    {
        if (!inRoom) return;
        var content = (object[])Protocol.Deserialize(data);
        if (!s_Players.TryGetValue(senderId, out PhotonPlayer sender)) sender = new PhotonPlayer(false, senderId, null);
        var viewId = (int)content[1];
        PhotonView view;
        lock (s_Lock) s_Views.TryGetValue(viewId, out view);
        var kind = (byte)content[0];
        if (kind == EvInstantiate)
        {
            Spawn((string)content[2], (Vector3)content[3], (Quaternion)content[4], (object[])content[6], sender, (int[])content[5], (double)content[7], out _);
            return;
        }
        if (view == null)
        {
            Debug.LogWarning($"Photon: received an event for view {viewId}, which this program doesn't have.");
            return;
        }
        switch (kind)
        {
            case EvRpc:
                view.ExecuteRpc((string)content[2], (object[])content[3], new PhotonMessageInfo(sender, (double)content[4], view));
                break;
            case EvDestroy:
                Object.Destroy(view.gameObject);
                break;
            case EvSerialize:
                var stream = new PhotonStream(false, (object[])content[2]);
                var info = new PhotonMessageInfo(sender, (double)content[3], view);
                foreach (MonoBehaviour behaviour in view.GetComponents<MonoBehaviour>())
                    Send(behaviour, "OnPhotonSerializeView", new object[] { stream, info });
                break;
            case EvOwnership:
                s_Players.TryGetValue((int)content[2], out PhotonPlayer owner);
                view.SetOwner(owner);
                break;
        }
    }

    static void Operation(Action completion)
    {
        networkingPeer.TrafficStatsGameLevel.OperationCount++;
        Enqueue(completion);
    }

    /// <summary>Runs the action on the next dispatch, in the order queued.</summary>
    internal static void Enqueue(Action action)
    {
        Post(action);
        EnsureHandler();
    }

    /// <summary>Enqueue from any thread (what the connection receives); the handler object is already there.</summary>
    internal static void Post(Action action)
    {
        lock (s_Lock) s_Pending.Add(action);
    }

    static void EnsureHandler()
    {
        if (s_Handler != null) return;
        s_Handler = new GameObject("PhotonMono");
        s_Handler.hideFlags = HideFlags.HideInHierarchy;
        Object.DontDestroyOnLoad(s_Handler);
        s_Handler.AddComponent<PhotonHandler>();
    }

    /// <summary>Runs what was queued before this dispatch, then has the owned views write their state at the
    /// serialization rate, for the others to read.</summary>
    internal static void Dispatch()
    {
        List<Action> due;
        lock (s_Lock)
        {
            due = s_Pending;
            s_Pending = new List<Action>();
        }
        networkingPeer.TrafficStatsGameLevel.DispatchIncomingCommandsCalls++;
        foreach (Action action in due)
        {
            networkingPeer.TrafficStatsGameLevel.ResultCount++;
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        if (!inRoom || sendRateOnSerialize <= 0 || Time.time < s_NextSerializeTime) return;
        s_NextSerializeTime = Time.time + 1f / sendRateOnSerialize;
        foreach (PhotonView view in Views())
        {
            if (view == null || !view.isMine || !view.isActiveAndEnabled) continue;
            var stream = new PhotonStream(true, null);
            var info = new PhotonMessageInfo(player, Time.time, view);
            foreach (MonoBehaviour behaviour in view.GetComponents<MonoBehaviour>())
                Send(behaviour, "OnPhotonSerializeView", new object[] { stream, info });
            object[] values = stream.ToArray();
            if (values.Length > 0 && networkingPeer.UsesRoomService)
                RaiseEvent(ToOthers, 0, CacheNone, view.viewID, new object[] { EvSerialize, view.viewID, values, (double)Time.time });
        }
    }

    /// <summary>Calls the callback on the scripts of the targets (all objects if none are set).</summary>
    internal static void SendMonoMessage(string methodName, params object[] parameters)
    {
        networkingPeer.TrafficStatsGameLevel.EventCount++;
        var objects = new HashSet<GameObject>();
        if (SendMonoMessageTargets != null) objects.UnionWith(SendMonoMessageTargets);
        else
            foreach (Object found in Object.FindObjectsOfType(typeof(MonoBehaviour)))
                objects.Add(((MonoBehaviour)found).gameObject);
        foreach (GameObject go in objects)
        {
            if (go == null) continue;
            foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
                Send(behaviour, methodName, parameters);
        }
    }

    static void Send(MonoBehaviour behaviour, string methodName, object[] parameters)
    {
        if (behaviour == null) return;
        for (Type t = behaviour.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name != methodName || m.GetParameters().Length != parameters.Length || m.IsAbstract) continue;
                // The most derived declaration; a virtual one is called as its override.
                try
                {
                    m.Invoke(behaviour, parameters);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
                return;
            }
        }
    }
}
