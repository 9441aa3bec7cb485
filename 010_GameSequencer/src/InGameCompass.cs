/*
 * Drives a 3D compass that turns to show where the board's north lies relative to the camera's
 * view. A game master sets north to the current camera heading, and the angle comes back through
 * BoardNavigationManager.OnNorthChanged as a north vector. Each LateUpdate the compass center
 * counter-rotates by the signed camera-to-north angle, and a helper camera is placed by the main
 * camera's pitch. A stored setting, exposed statically for the UI, controls whether the compass is
 * shown.
 */
using System;
using Runtime.Scripts;
using Tweening;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

public class InGameCompass : MonoBehaviour
{
    private static InGameCompass _instance;

    [SerializeField]
    private Renderer[] _renderers;

    [SerializeField]
    private Transform _compassCenter;

    [SerializeField]
    private Transform _camTransform;
    
    [SerializeField]
    private float _distanceFromCam = 0.5f;


    private Vector3 _northVector = Vector3.forward;

    private static bool _isEnabled = true;
    public static bool IsEnabled => _isEnabled;

    public static event Action<bool> OnCompassEnabledChanged;

    private CommandBuffer _buffer;
    private Tween _delayCall;
    private float _lerpAngle;

    public static void SetNewNorth()
    {
        if (!LocalClient.IsInGmMode)
        {
            return;
        }
        SystemMessage.SendSystemMessage("Set North",
            "This will set the north direction on the current board, proceed?",
            "Yes",
            () =>
            {
                // Vector3.Angle is unsigned (0 to 180), so the sign comes from whether the camera
                // faces toward +x. Facing +x gives 90 and facing -x gives -90.
                var angle = Vector3.Angle(Vector3.forward, CameraController.Forward);
                angle = Vector3.Dot(CameraController.Forward, Vector3.right) > 0 ? angle : -angle;
                BoardNavigationManager.SetNorth(angle);
            }, "No");
    }

    private void OnEnable()
    {
        BoardNavigationManager.OnNorthChanged -= OnOnNorthChanged;
        BoardNavigationManager.OnNorthChanged += OnOnNorthChanged;
    }

    private void OnDisable()
    {
        BoardNavigationManager.OnNorthChanged -= OnOnNorthChanged;
    }

    private void OnOnNorthChanged(float value)
    {
        // Rotating forward by this yaw inverts the angle from SetNewNorth, so 90 gives north along
        // +x.
        _northVector = Quaternion.Euler(0, value, 0f) * Vector3.forward;
    }

    private void Awake()
    {
        // The setting defaults to 1 (enabled). The callback keeps the static flag in sync
        // afterwards and notifies listeners.
        _isEnabled = GameSettings.CustomCollection.GetSetting("CompassEnabled", 1, isEnabled =>
        {
            _isEnabled = isEnabled == 1;
            OnCompassEnabledChanged?.Invoke(_isEnabled);
        }) == 1;

        _instance = this;
    }
    
    
    private void LateUpdate()
    {
        if (CameraController.GetCamera() == null)
        {
            return;
        }

        float angle = Vector3.Angle(_northVector, CameraController.Forward);
        // Cross(north, down) points to north's right (+x when north is +z), so turning right of
        // north gives a positive angle, matching SetNewNorth.
        angle = Vector3.Dot(CameraController.Forward, Vector3.Cross(_northVector, Vector3.down)) > 0 ? angle : -angle;
        _lerpAngle = angle;
        _compassCenter.rotation = Quaternion.Euler(0, -_lerpAngle, 0);
        
        #region cam moving with orbit
     
        Camera cam = CameraController.GetCamera();

        if (cam == null)
        {
            return;
        }
        
        Vector3 cameraPos = cam.transform.position;
        Vector3 pivotPos = CameraController.Position;
                
        Vector3 direction = Vector3.Normalize(cameraPos - pivotPos); // Direction from pivot -> Camera
              
        // Only the vertical component of the camera direction is used. A level view (y = 0) gives
        // (0, 0, -1), which becomes (0, 0, -0.5) at the default distance of 0.5.
        float3 offsetPos = new float3(0, direction.y,-Mathf.Cos(direction.y)); // hard code the position based on a vector and the direction
                
        _camTransform.localPosition = offsetPos * _distanceFromCam; // change the distance from the pivot based on distance from compass
        _camTransform.LookAt(transform.position);

        #endregion
    }
    
    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
}
