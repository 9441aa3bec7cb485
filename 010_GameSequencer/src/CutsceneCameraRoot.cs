/*
 * Builds and drives a standalone camera rig for cutscenes, so saved camera states can be replayed
 * through a screengrab camera. Create makes a Root, Translator, Tilt and CamPos chain, and snaps
 * the given thumbnail object onto CamPos. ApplyCutsceneCamState sets each level from a
 * CutsceneData record and derives both camera offset and field of view from one zoom-curve sample.
 */
using UnityEngine;

public class CutsceneCameraRoot : MonoBehaviour
{
    private Vector3 _minZoomPos;
    private Vector3 _maxZoomPos;
    private AnimationCurve _zoomCurve;
    private float _minFov;
    private float _maxFov;

    [SerializeField] private Transform _translator;
    [SerializeField] private Transform _tilt;
    [SerializeField] private Transform _camPos;

    private ScreengrabThumbnail _screenGrabThumbnail;

    private float _zoomLerpValue = 0.5f;

    /// <summary>
    /// Rig order is root (X/Z), translator (height and yaw), tilt (pitch), camera position (zoom
    /// offset). The screengrab is reparented keeping its world pose, then its local transform is
    /// reset so it sits exactly on the camera position.
    /// </summary>
    public static CutsceneCameraRoot Create(Vector3 minZoomPos, Vector3 maxZoomPos, float minFov, float maxFov, AnimationCurve zoomCurve, ScreengrabThumbnail screenGrab)
    {
        var root = new GameObject("CutsceneCameraRoot");
        var rootComponent = root.AddComponent<CutsceneCameraRoot>();
        rootComponent._translator = new GameObject("Translator").transform;
        rootComponent._translator.SetParent(root.transform);
        rootComponent._tilt = new GameObject("CameraTilt").transform;
        rootComponent._tilt.SetParent(rootComponent._translator);
        rootComponent._camPos = new GameObject("CutsceneCam").transform;
        rootComponent._camPos.SetParent(rootComponent._tilt);
        screenGrab.transform.SetParent(rootComponent._camPos, true);

        rootComponent._screenGrabThumbnail = screenGrab;
        rootComponent._minZoomPos = minZoomPos;
        rootComponent._maxZoomPos = maxZoomPos;
        rootComponent._minFov = minFov;
        rootComponent._maxFov = maxFov;
        rootComponent._zoomCurve = zoomCurve;

        screenGrab.transform.localPosition = Vector3.zero;
        screenGrab.transform.localRotation = Quaternion.identity;
        screenGrab.transform.localScale = Vector3.one;
        
        return rootComponent;
    }

    public void ApplyCutsceneCamState(CutsceneData state)
    {
        Vector3 pos = new Vector3(state.Position.x, 0, state.Position.z);
        transform.position = pos;

        _translator.localPosition = new Vector3(0, state.Position.y, 0);
        _translator.localRotation = Quaternion.Euler(0, state.RotationEuler, 0);
        _tilt.localRotation = Quaternion.Euler(state.TiltEuler, 0, 0);

        // Position and FOV share one curve sample: Zoom that evaluates to 0.5 puts the camera
        // halfway between the zoom positions and the FOV halfway between minFov and maxFov.
        _camPos.transform.localPosition = Vector3.Lerp(_minZoomPos, _maxZoomPos, _zoomCurve.Evaluate(state.Zoom));
        // LookAt replaces the camera node's own rotation, aiming half a unit above the translator.
        _camPos.transform.LookAt(_translator.position + Vector3.up * 0.5f);

        _screenGrabThumbnail.Camera.fieldOfView = Mathf.Lerp(_minFov, _maxFov, _zoomCurve.Evaluate(state.Zoom));
    }
}
