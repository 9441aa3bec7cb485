/*
 * Runs the same sphere-box penetration test once at start through BouncePhysics and logs the
 * result, for comparison with the built-in physics version.
 */
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

public class TestIntersectionBounce : MonoBehaviour
{
    public BounceSphereCollider SphereCollider;
    public BounceBoxCollider BoxCollider;
    // Start is called before the first frame update
    void Start()
    {
        bool overlap = BouncePhysics.ComputePenetration(SphereCollider, BoxCollider, out float3 direction, out float distance);
        Debug.Log($"BouncePhysics penetration result: overlap={overlap} dir={direction} distance={distance}");
    }
}
