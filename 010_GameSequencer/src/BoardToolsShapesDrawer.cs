/*
 * Hooks Camera.onPreRender while enabled and calls the overridable DrawShapes once for each camera
 * before it renders, skipping preview and reflection cameras; the base DrawShapes draws nothing.
 */
using UnityEngine;

public class BoardToolsShapesDrawer : MonoBehaviour
{
    [SerializeField]
    private BoardToolManager _manager;

    public virtual void DrawShapes(Camera cam)
    {

    }
    private void OnCameraPreRender(Camera cam)
    {
        var camType = cam.cameraType;
        if (camType == CameraType.Preview || camType == CameraType.Reflection)
        {
            return;
        }

        DrawShapes(cam);
    }

    public virtual void OnEnable() => Camera.onPreRender += OnCameraPreRender;

    public virtual void OnDisable() => Camera.onPreRender -= OnCameraPreRender;
}
