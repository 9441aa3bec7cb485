/*
 * Runs one penetration test at start between the assigned sphere and box colliders at their
 * current transforms. It logs overlap, separation direction and distance from Unity's built-in
 * physics.
 */
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

public class TestIntersection : MonoBehaviour
{
    public SphereCollider SphereCollider;
    public BoxCollider BoxCollider;

    // Start is called before the first frame update
    void Start()
    {
       bool overlap = Physics.ComputePenetration(SphereCollider, SphereCollider.transform.position, SphereCollider.transform.rotation,
           BoxCollider, BoxCollider.transform.position, BoxCollider.transform.rotation,
            out Vector3 direction, out float distance);

        Debug.Log($"ClassicPhysics penetration result: overlap={overlap} dir={direction} distance={distance}");

        
    }
}
