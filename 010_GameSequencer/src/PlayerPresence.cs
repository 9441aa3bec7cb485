/*
 * Network-instantiates the "MovableHandle" prefab at the origin and returns its `PlayerPresence`
 * component.
 */
using Photon;
using UnityEngine;

public class PlayerPresence : MonoBehaviour
{
    public static PlayerPresence Spawn()
    {
        return PhotonNetwork.Instantiate("MovableHandle", new Vector3(0, 0, 0), Quaternion.identity, 0)
            .GetComponent<PlayerPresence>();
    }
}
