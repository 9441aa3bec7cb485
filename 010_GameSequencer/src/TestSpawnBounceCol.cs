/*
 * Adds a Bounce box collider and then a physics body on Awake.
 */
using UnityEngine;

public class TestSpawnBounceCol : MonoBehaviour
{
    void Awake()
    {
        gameObject.AddComponent<BounceBoxCollider>();
        gameObject.AddComponent<BouncePhysicsBody>();
    }
}
