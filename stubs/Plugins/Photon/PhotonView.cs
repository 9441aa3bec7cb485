// Stand-in for PhotonView (PUN classic): a networked object's id, owner and instantiation data, and its RPCs, delivered to the [PunRPC] methods of the object's scripts, found by name, here and (through PhotonNetwork) in the other programs of the room.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class PhotonView : MonoBehaviour
{
    static readonly Dictionary<(Type, string), MethodInfo[]> s_RpcMethods = new Dictionary<(Type, string), MethodInfo[]>();

    int m_ViewId;
    PhotonPlayer m_Owner;

    /// <summary>The id the room knows this view by; a view made in a scene gets a scene id when it wakes.</summary>
    public int viewID
    {
        get => m_ViewId;
        set
        {
            PhotonNetwork.UnregisterView(this);
            m_ViewId = value;
            PhotonNetwork.RegisterView(this);
        }
    }

    /// <summary>The data given to PhotonNetwork.Instantiate.</summary>
    public object[] instantiationData { get; internal set; }

    /// <summary>Made by PhotonNetwork.Instantiate, not part of a scene.</summary>
    internal bool isInstantiated { get; set; }

    public bool isSceneView => !isInstantiated;

    /// <summary>The owning player; null for a scene view nobody took over.</summary>
    public PhotonPlayer owner => m_Owner;

    public int ownerId => m_Owner?.ID ?? 0;

    /// <summary>Owned by the local player, or a scene view nobody owns while the local player is master.</summary>
    public bool isMine => ReferenceEquals(m_Owner, PhotonNetwork.player) || (m_Owner == null && PhotonNetwork.isMasterClient);

    void Awake()
    {
        if (m_ViewId == 0) viewID = PhotonNetwork.AllocateSceneViewID();
    }

    void OnDestroy()
    {
        PhotonNetwork.UnregisterView(this);
    }

    internal void SetOwner(PhotonPlayer newOwner) => m_Owner = newOwner;

    /// <summary>Gives the view to the player, for the others too.</summary>
    public void TransferOwnership(PhotonPlayer newOwner)
    {
        m_Owner = newOwner;
        if (PhotonNetwork.inRoom)
            PhotonNetwork.RaiseEvent(PhotonNetwork.ToOthers, 0, PhotonNetwork.CacheNone, viewID, new object[] { PhotonNetwork.EvOwnership, viewID, newOwner?.ID ?? 0 });
    }

    /// <summary>Calls the method on this view's object for the targets: All and MasterClient (when the local player is
    /// master) run here at once, the ViaServer targets when the room service sends them back; the others get theirs
    /// through the room service, and what is buffered reaches those who join later.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!PhotonNetwork.inRoom)
        {
            Debug.LogWarning($"RPC \"{methodName}\" is not sent: the client is not in a room.");
            return;
        }
        parameters = parameters ?? Array.Empty<object>();
        switch (target)
        {
            case PhotonTargets.All:
            case PhotonTargets.AllBuffered:
                ExecuteRpc(methodName, parameters, new PhotonMessageInfo(PhotonNetwork.player, Time.time, this));
                Relay(methodName, parameters, PhotonNetwork.ToOthers, 0, target == PhotonTargets.AllBuffered);
                break;
            case PhotonTargets.Others:
            case PhotonTargets.OthersBuffered:
                Relay(methodName, parameters, PhotonNetwork.ToOthers, 0, target == PhotonTargets.OthersBuffered);
                break;
            case PhotonTargets.MasterClient:
                if (PhotonNetwork.isMasterClient) ExecuteRpc(methodName, parameters, new PhotonMessageInfo(PhotonNetwork.player, Time.time, this));
                else Relay(methodName, parameters, PhotonNetwork.ToMaster, 0, false);
                break;
            case PhotonTargets.AllViaServer:
            case PhotonTargets.AllBufferedViaServer:
                Relay(methodName, parameters, PhotonNetwork.ToAll, 0, target == PhotonTargets.AllBufferedViaServer);
                break;
        }
    }

    /// <summary>Calls the method on this view's object for one player: at once when that is the local player, else
    /// through the room service.</summary>
    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (!PhotonNetwork.inRoom)
        {
            Debug.LogWarning($"RPC \"{methodName}\" is not sent: the client is not in a room.");
            return;
        }
        parameters = parameters ?? Array.Empty<object>();
        if (ReferenceEquals(targetPlayer, PhotonNetwork.player))
            ExecuteRpc(methodName, parameters, new PhotonMessageInfo(PhotonNetwork.player, Time.time, this));
        else if (targetPlayer != null)
            Relay(methodName, parameters, PhotonNetwork.ToPlayer, targetPlayer.ID, false);
    }

    void Relay(string methodName, object[] parameters, byte target, int actor, bool buffered) =>
        PhotonNetwork.RaiseEvent(target, actor, buffered ? PhotonNetwork.CacheAdd : PhotonNetwork.CacheNone, viewID,
            new object[] { PhotonNetwork.EvRpc, viewID, methodName, parameters, (double)Time.time });

    internal void ExecuteRpc(string methodName, object[] parameters, PhotonMessageInfo info)
    {
        bool found = false;
        foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
        {
            foreach (MethodInfo method in RpcMethods(behaviour.GetType(), methodName))
            {
                ParameterInfo[] declared = method.GetParameters();
                object[] arguments;
                if (Fits(declared, parameters, declared.Length)) arguments = parameters;
                else if (declared.Length == parameters.Length + 1 && declared[declared.Length - 1].ParameterType == typeof(PhotonMessageInfo)
                         && Fits(declared, parameters, parameters.Length))
                {
                    arguments = new object[declared.Length];
                    parameters.CopyTo(arguments, 0);
                    arguments[parameters.Length] = info;
                }
                else continue;
                found = true;
                try
                {
                    method.Invoke(behaviour, arguments);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
                break;
            }
        }
        if (!found)
            Debug.LogError($"PhotonView with ID {viewID} has no [PunRPC] method \"{methodName}\" that takes {parameters.Length} argument(s) of the types sent.");
    }

    static bool Fits(ParameterInfo[] declared, object[] parameters, int count)
    {
        if (parameters.Length != count) return false;
        for (int i = 0; i < count; i++)
        {
            Type type = declared[i].ParameterType;
            if (parameters[i] == null ? type.IsValueType && Nullable.GetUnderlyingType(type) == null : !type.IsInstanceOfType(parameters[i]))
                return false;
        }
        return true;
    }

    static MethodInfo[] RpcMethods(Type type, string methodName)
    {
        lock (s_RpcMethods)
        {
            if (s_RpcMethods.TryGetValue((type, methodName), out MethodInfo[] cached)) return cached;
            var methods = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == methodName && m.IsDefined(typeof(PunRPC), true))
                        methods.Add(m);
            return s_RpcMethods[(type, methodName)] = methods.ToArray();
        }
    }
}
