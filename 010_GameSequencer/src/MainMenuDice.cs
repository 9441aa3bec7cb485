/*
 * Throws a main-menu die each time it is enabled, using the serialized direction times force as
 * linear velocity plus a random spin. Awake caches the physics body, and Unity runs it before the
 * first OnEnable.
 */
using Unity.Mathematics;
using UnityEngine;

public class MainMenuDice : MonoBehaviour
{
    float3 initalPos;

    [SerializeField] Vector3 _rollDirection;
    [SerializeField] float _rollForce;

    BouncePhysicsBody _physicsBody;

    void Awake()
    {
        _physicsBody = GetComponent<BouncePhysicsBody>();
        initalPos = transform.position;

    }

    private void OnEnable()
    {
        Roll();
    }

    void Roll()
    {
        _physicsBody.LinearVelocity = _rollDirection * _rollForce;
        // The integer overload of Random.Range excludes its maximum, so each spin component is a
        // whole number, e.g. x from 10 to 149.
        _physicsBody.AngularVelocity = new float3(UnityEngine.Random.Range(10, 150), UnityEngine.Random.Range(-150, 150), UnityEngine.Random.Range(-10, 50));
    }

    // Update is called once per frame
    void Update()
    {


    }
}
