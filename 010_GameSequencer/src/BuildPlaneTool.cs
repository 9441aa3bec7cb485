/*
 * A board tool for picking the build plane's height with the mouse. Each update it casts the
 * camera ray, previews the build plane at the hit height and moves an indicator onto the hit
 * point. A left click on a hit point commits that height and then calls Back, which switches to
 * the tool's own default tool. End clears the preview and hides the indicator.
 */
using UnityEngine;

public class BuildPlaneTool : BoardTool
{
    [SerializeField] private Renderer _buildPlaneRenderer;
    [SerializeField] private Color _highLightColor;
    [SerializeField] private float _colorIntensity = 1.0f;
    [SerializeField] private GameObject _indicator;

    private Material _material;
    private Color _prevColor;

    private static class ShaderID
    {
        public static readonly int Tint = Shader.PropertyToID("_Tint");
        public static readonly int LineColor = Shader.PropertyToID("_LineColor");
    }

    public override void Begin()
    {
        base.Begin();
    }

    public override void OnCameraClick(CameraController.CameraClickEvent click)
    {
        base.OnCameraClick(click);
        // Only a left click counts, and if the ray hits nothing the tool stays active with the
        // height unchanged.
        if (click.isClick && click.buttonID == (int)MouseManager.MouseButtonValue.Left)
        {
            if (CameraController.Raycast.GetRayPoint(out BouncePhysics.HitInfo hit))
            {
                BoardToolManager.BuildPlane.SetHeight(hit.point.y);

                Back();
            }
        }
    }

    public override void CallUpdate()
    {
        if (CameraController.Raycast.GetRayPoint(out BouncePhysics.HitInfo hit))
        {
            BoardToolManager.BuildPlane.PreviewBuildPlane(true, hit.point.y);
            _indicator.transform.position = hit.point;

            // The indicator is only shown once a hit exists; when the ray misses, nothing here
            // hides or moves it, so it stays at its last point.
            if (!_indicator.activeSelf)
            {
                _indicator.SetActive(true);
            }
        }
    }

    public override void End()
    {
        // Turning the preview off and hiding the indicator leaves nothing of this tool on screen
        // after it ends.
        BoardToolManager.BuildPlane.PreviewBuildPlane(false, 0.0f);
        _indicator.SetActive(false);
        base.End();
    }

    public override void Back()
    {
        base.Back();

        // The base handling runs first, then control passes to this tool's default tool.
        SwitchToOwnDefaultTool();
    }
}
