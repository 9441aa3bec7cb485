// Stand-in for PhotonNetwork (PUN classic): the realtime connection as one local room on this machine. Connecting, joining and
// leaving complete on the next dispatch (each frame, through the player loop) and raise the callbacks by name on the
// scripts of SendMonoMessageTargets, or of every object if none are set; the local player is the room's only player
// and its master client; RPCs and instantiation reach the PhotonViews of this process.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class PhotonNetwork
{
    const int MaxViewIds = 1000;

    static readonly object s_Lock = new object();
    static List<Action> s_Pending = new List<Action>();
    static readonly Dictionary<int, PhotonView> s_Views = new Dictionary<int, PhotonView>();
    static int s_LastSceneViewId;
    static int s_LastPlayerViewId;
    static float s_NextSerializeTime;
    static GameObject s_Handler;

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

    public static PhotonPlayer masterClient => inRoom ? player : null;

    public static bool isMasterClient => inRoom;

    public static PhotonPlayer[] playerList => inRoom ? new[] { player } : Array.Empty<PhotonPlayer>();

    /// <summary>Connects to the master server of the region; OnConnectedToMaster follows on the next dispatch.</summary>
    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion, string cluster)
    {
        networkingPeer.SetApp(PhotonServerSettings.AppID, gameVersion);
        Operation(() =>
        {
            if (networkingPeer.State != ClientState.PeerCreated && networkingPeer.State != ClientState.Disconnected
                                                                && networkingPeer.State != ClientState.ConnectedToNameServer)
            {
                Debug.LogWarning("ConnectToRegion() failed. Can only connect while in state 'Disconnected'. Current state: " + networkingPeer.State);
                return;
            }
            networkingPeer.State = ClientState.ConnectedToMaster;
            networkingPeer.Server = ServerConnection.MasterServer;
            player.UserId = AuthValues?.UserId ?? Guid.NewGuid().ToString();
            SendMonoMessage("OnConnectedToMaster");
        });
        return true;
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
        Operation(() =>
        {
            if (networkingPeer.State != ClientState.Joining) return;
            room = new Room(roomName, roomOptions);
            player.ID = 1;
            networkingPeer.State = ClientState.Joined;
            networkingPeer.Server = ServerConnection.GameServer;
            SendMonoMessage("OnCreatedRoom");
            SendMonoMessage("OnJoinedRoom");
        });
        return true;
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
            bool wasInRoom = inRoom;
            CloseRoom();
            networkingPeer.State = ClientState.Disconnected;
            networkingPeer.AvailableRegions = null;
            if (wasInRoom) SendMonoMessage("OnLeftRoom");
            SendMonoMessage("OnDisconnectedFromPhoton");
        });
    }

    /// <summary>Makes the prefab from Resources with a PhotonView the local player owns, and calls
    /// OnPhotonInstantiate on its scripts. Only in a room.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data = null)
    {
        if (!inRoom)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + connectionStateDetailed);
            return null;
        }
        GameObject prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
            return null;
        }
        var go = (GameObject)Object.Instantiate(prefab, position, rotation);
        PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
        if (views.Length == 0) views = new[] { go.AddComponent<PhotonView>() };
        foreach (PhotonView view in views)
        {
            view.isInstantiated = true;
            view.SetOwner(player);
            view.instantiationData = data;
            view.viewID = AllocatePlayerViewID();
        }
        var info = new PhotonMessageInfo(player, Time.time, views[0]);
        foreach (MonoBehaviour behaviour in go.GetComponentsInChildren<MonoBehaviour>(true))
            Send(behaviour, "OnPhotonInstantiate", new object[] { info });
        return go;
    }

    public static void Destroy(PhotonView targetView)
    {
        if (targetView != null) Destroy(targetView.gameObject);
    }

    /// <summary>Destroys a networked object; only its owner, or the master client, may.</summary>
    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null) return;
        PhotonView view = targetGo.GetComponent<PhotonView>();
        if (view != null && !view.isMine && !isMasterClient)
        {
            Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + view.viewID);
            return;
        }
        Object.Destroy(targetGo);
    }

    internal static int AllocateSceneViewID()
    {
        lock (s_Lock)
        {
            do s_LastSceneViewId = s_LastSceneViewId % (MaxViewIds - 1) + 1;
            while (s_Views.ContainsKey(s_LastSceneViewId));
            return s_LastSceneViewId;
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

    /// <summary>Leaving a room takes the networked objects with it.</summary>
    static void CloseRoom()
    {
        if (room == null) return;
        if (autoCleanUpPlayerObjects)
        {
            PhotonView[] views;
            lock (s_Lock) views = new List<PhotonView>(s_Views.Values).ToArray();
            foreach (PhotonView view in views)
                if (view != null && view.isInstantiated) Object.Destroy(view.gameObject);
        }
        room = null;
        player.ID = -1;
    }

    static void Operation(Action completion)
    {
        networkingPeer.TrafficStatsGameLevel.OperationCount++;
        Enqueue(completion);
    }

    /// <summary>Runs the action on the next dispatch, in the order queued.</summary>
    internal static void Enqueue(Action action)
    {
        lock (s_Lock) s_Pending.Add(action);
        if (s_Handler == null)
        {
            s_Handler = new GameObject("PhotonMono");
            s_Handler.hideFlags = HideFlags.HideInHierarchy;
            Object.DontDestroyOnLoad(s_Handler);
            s_Handler.AddComponent<PhotonHandler>();
        }
    }

    /// <summary>Runs what was queued before this dispatch, then has the owned views write their state
    /// at the serialization rate (nobody else is in the room to read it).</summary>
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
        PhotonView[] views;
        lock (s_Lock) views = new List<PhotonView>(s_Views.Values).ToArray();
        foreach (PhotonView view in views)
        {
            if (view == null || !view.isMine || !view.isActiveAndEnabled) continue;
            var stream = new PhotonStream(true, null);
            var info = new PhotonMessageInfo(player, Time.time, view);
            foreach (MonoBehaviour behaviour in view.GetComponents<MonoBehaviour>())
                Send(behaviour, "OnPhotonSerializeView", new object[] { stream, info });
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
