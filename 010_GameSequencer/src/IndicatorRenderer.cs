/*
 * Renders the attached camera into a screen-sized texture and publishes it globally as
 * IndicatorPass. It re-renders every LateUpdate.
 */
using UnityEngine;

public class IndicatorRenderer : MonoBehaviour
{
    private RenderTexture _rt;

    private Camera _camera;
    private void Awake()
    {
        _camera = GetComponent<Camera>();
        _rt = new RenderTexture(Screen.width, Screen.height, 0);
        _camera.targetTexture = _rt;
        _camera.Render();
        Shader.SetGlobalTexture("IndicatorPass", _rt);
    }

    private void LateUpdate()
    {
        _camera.Render();
    }
}
