// Stand-in for Photon.PunBehaviour (PUN classic): a MonoBehaviour with its PhotonView and the network callbacks, which PhotonNetwork calls by name.
using ExitGames.Client.Photon;
using UnityEngine;

namespace Photon
{
    public class PunBehaviour : MonoBehaviour
    {
        PhotonView m_PhotonView;

        /// <summary>The PhotonView on this GameObject. Scenes and prefabs are not written here, so a
        /// behaviour without one gets a scene view added, as its scene would have held.</summary>
        public PhotonView photonView
        {
            get
            {
                if (m_PhotonView == null)
                    m_PhotonView = GetComponent<PhotonView>() ?? gameObject.AddComponent<PhotonView>();
                return m_PhotonView;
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
        public virtual void OnPhotonInstantiate(PhotonMessageInfo info) { }
    }
}
