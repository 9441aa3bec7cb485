/*
 * Tilts a child transform like a spring-mounted object while this object moves. Each physics step
 * measures the movement, kicks a damped spring's velocity with it, and rotates _rotator by the
 * spring's angle about a horizontal axis perpendicular to the smoothed direction of travel. OnGUI
 * shows the spring value and the movement magnitude.
 */
using UnityEngine;

public class SpringMovementTest : MonoBehaviour
{
    [SerializeField] private Transform _rotator;

    private float velocity = 300f;

    private Vector3 rotationAxis = new Vector3(1, 0, 0);

    [SerializeField] private float stiffness = 500f;

    [SerializeField] private float damping = 5f;

    Vector3 delta, prevPos, smoothDelta;

    private float _angle;
    private float _swing;
    private float _amount;

    private float currentValue = 0f;
    private float currentVelocity = 0f;
    private float targetValue = 0f;

    private float valueThreshold = 0.01f;
    private float velocityThreshold = 0.01f;

    private float magnitude;

    void Start()
    {
        prevPos = transform.position;
    }

    void Update()
    {
    }
    void FixedUpdate()
    {
        delta = transform.position - prevPos;
        prevPos = transform.position;
        magnitude = delta.sqrMagnitude;

        if (delta != Vector3.zero) {
            smoothDelta = Vector3.Lerp(smoothDelta, delta, Time.deltaTime*10.0f);

            // The kick uses the squared step distance: moving 0.1 units in a 0.02 s step gives
            // 0.01 × 0.02 × 1000 = 0.2. Max lets the kick raise the velocity but never lower it.
            float force = magnitude * Time.fixedDeltaTime * 1000.0f;
            currentVelocity = Mathf.Max(force, currentVelocity);
        }
        
        // (-z, 0, x) is the movement direction turned 90 degrees in the horizontal plane; the
        // angle applied is the one from the previous step.
        _rotator.localRotation = Quaternion.AngleAxis(currentValue, new Vector3(-smoothDelta.z, 0, smoothDelta.x));
        // With damping 5 and a 0.02 s step, velocity keeps 90% each step; the clamp stops it from
        // flipping sign.
        float damp = Mathf.Max(0.0f, 1.0f - damping * Time.fixedDeltaTime);
        float force2 = (targetValue - currentValue) * stiffness * Time.fixedDeltaTime;
        
        currentVelocity = currentVelocity * damp + force2;
        currentValue += currentVelocity * Time.fixedDeltaTime;
        // Snaps to rest once both value and velocity are within 0.01, ending tiny endless
        // oscillation.
        if(Mathf.Abs(currentValue - targetValue) < valueThreshold && Mathf.Abs(currentVelocity) < velocityThreshold)
        {
            currentValue = targetValue;
            currentVelocity = 0.0f;
        }
        
    }

    private void OnGUI()
    {
        GUILayout.Label("value + : " + currentValue.ToString());
        GUILayout.Label("magnitude + : " + magnitude.ToString());
    }
}
