// Stand-in for PhotonHandler (PUN classic): the hidden object whose Update, run by the player loop, dispatches what the connection received and has the owned views write their state.
using UnityEngine;

internal class PhotonHandler : MonoBehaviour
{
    void Update()
    {
        PhotonNetwork.Dispatch();
    }
}
