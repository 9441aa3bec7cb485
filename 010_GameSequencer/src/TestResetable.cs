/*
 * Remembers its pose at Awake so that TestReset can put the object back there at any time.
 */
using Unity.Mathematics;
using UnityEngine;

public class TestResetable : MonoBehaviour
{
    private float3 _position;
    private quaternion _rotation;

    void Awake()
    {
        _position = transform.position;
        _rotation = transform.rotation;
    }

    public void TestReset()
    {
        transform.SetPositionAndRotation(_position, _rotation);
    }
}
