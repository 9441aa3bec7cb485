/*
 * Keeps a sector-download focus point at this networked object's position. Start registers it with
 * its range, each Update moves it, and OnDestroy removes it. Over Photon, the writing side sends
 * its position and every other copy takes that position.
 */
using Unity.Mathematics;
using UnityEngine;

namespace Runtime.Scripts.Board.Sync {
    public class PlayerFocusPoint : Photon.PunBehaviour, IPunObservable {
        [SerializeField] private float _range = 256f;
        /// <summary>
        /// Set in Start and used by Update and OnDestroy to name this focus point to
        /// SectorDownloadManager.
        /// </summary>
        private SectorDownloadManager.FocusHandle _focusHandle;
        private Transform _transform;
        public static PlayerFocusPoint Spawn(Transform parent) {
            GameObject go = PhotonNetwork.Instantiate("PlayerFocusPoint", parent.position, Quaternion.identity, 0);
            go.transform.SetParent(parent);       // Doesn't seem justified to setup an OP_SETPARENT for this
            return go.GetComponent<PlayerFocusPoint>();
        }

        private void Awake() {
            _transform = transform;
        }

        private void Start() {
            _focusHandle = SectorDownloadManager.RegisterFocusPoint(this, _transform.position, _range);
        }

        void Update() {
            SectorDownloadManager.UpdateFocusPoint(_focusHandle, _transform.position);
        }

        void OnDestroy() {
            SectorDownloadManager.UnregisterFocusPoint(_focusHandle);
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
            if (stream.isWriting) {
                stream.SendNext(_transform.position);
            } else {
                // Remote copies take their position from the stream, and the next Update passes it
                // to the download manager.
                _transform.position = (Vector3) stream.ReceiveNext();
            }
        }
    }
}
