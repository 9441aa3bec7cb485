using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// Single-instance state machine that also takes the network callbacks. It is a
/// SingletonStateMBehaviour (Setup registers the instance, states as in SingletonStateMBehaviour&lt;T&gt;),
/// so it cannot derive from PunBehaviour; it carries the PhotonView and the callbacks itself, and
/// PhotonNetwork calls them by name as it does on a PunBehaviour.
/// </summary>
public abstract class PhotonSimpleSingletonStateMBehaviour<T> : SingletonStateMBehaviour<T, PhotonSimpleSingletonStateMBehaviour<T>.State>
    where T : PhotonSimpleSingletonStateMBehaviour<T>
{
    public class State : StateMBehaviour<T, State>.BaseState
    {
        protected State CurrentState => Parent.CurrentState;

        protected uint StateChangeCount => Parent.StateChangeCount;

        protected Coroutine StartCoroutine(System.Collections.IEnumerator c)
        {
            return Parent.StartCoroutine(c);
        }

        protected void StopCoroutine(System.Collections.IEnumerator c)
        {
            Parent.StopCoroutine(c);
        }

        protected void StopCoroutine(Coroutine c)
        {
            Parent.StopCoroutine(c);
        }
    }

    public abstract class State<X> : State, IBaseState<X>
    {
        public abstract void Begin(X arg);

        /// <summary>
        /// Sealed so that a state needing an argument can only be entered through Begin(X).
        /// </summary>
        public sealed override void Begin()
        {
            throw new System.Exception("Switch state called on" + GetType().FullName + " without passing the required argument of type " + typeof(X).FullName);
        }
    }

    private PhotonView _photonView;

    /// <summary>
    /// The PhotonView on this GameObject, looked up once.
    /// </summary>
    public PhotonView photonView
    {
        get
        {
            if (_photonView == null)
            {
                _photonView = GetComponent<PhotonView>();
            }
            return _photonView;
        }
    }

    public virtual void OnConnectedToMaster() { }
    public virtual void OnPhotonMaxCccuReached() { }
    public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
    public virtual void OnDisconnectedFromPhoton() { }
    public virtual void OnConnectionFail(DisconnectCause cause) { }
    public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
    public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
    public virtual void OnCreatedRoom() { }
    public virtual void OnJoinedRoom() { }
    public virtual void OnLeftRoom() { }
    public virtual void OnMasterClientSwitched(PhotonPlayer newMasterClient) { }
    public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
    public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
    public virtual void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps) { }
    public virtual void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) { }
}
