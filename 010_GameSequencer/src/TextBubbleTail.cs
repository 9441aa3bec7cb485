/*
 * Draws a bubble's tail as a tapering strip mesh along a Bézier path from the bubble toward a
 * world target. While a target is set, Update projects it into this RectTransform's local space,
 * fills the four points and rebuilds the mesh in MakeVerts. MakeVerts samples the path through
 * BezierPath and writes quads straight into the CanvasRenderer using the serialized material and
 * texture; the owning TextBubble sets color every frame. The points list needs at least four
 * entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TextBubbleTail : MonoBehaviour
{
    public enum TailType
    {
        SCurve,
        Curve,
        StraightIsh
    }

    [SerializeField]
    private TextBubble _bubble;
    [SerializeField]
    private Material _material;
    [SerializeField]
    private Texture _texture;
    [SerializeField]
    private float _thickness;
    [SerializeField]
    private float _endThickness;

    public Color color;

    [SerializeField]
    private Transform _target;
    public List<Vector3> points;

    private BezierPath _path = new BezierPath();

    private RectTransform rTransform;

    private Matrix4x4 _mat;

    private Mesh mesh;

    public void SetTarget(Transform target)
    {
        _target = target;
    }

    private void Awake()
    {
        rTransform = GetComponent<RectTransform>();
    }

    private void Update()
    {
        var camera = ActiveCameraManager.ActiveCamera;

        Vector2 localPoint = Vector2.zero;

        if (_target != null)
        {
            float dist = Vector3.Distance(camera.transform.position, _target.position);

            if (_target != null && RectTransformUtility.ScreenPointToLocalPointInRectangle(rTransform, RectTransformUtility.WorldToScreenPoint(camera, _target.position), TextBubbleManager.camera, out localPoint))
            {
                // The end point is the target's local point pushed toward the tail's centre line,
                // since the dot with -right takes the opposite sign of its x. The push is
                // Screen.width * 0.2 divided by camera distance: 48 units at width 1920 and
                // distance 8, shrinking as the camera moves away.
                points[3] = (localPoint + (new Vector2(Vector3.Dot(-Vector3.right, (Vector3)localPoint.normalized), 0).normalized * ((Screen.width * 0.2f) / dist)));
            }

            points[0] = new Vector2(0 ,0);
            // points[1] leaves the origin between the end direction and straight down; points[2]
            // sits beside the unshifted target point, offset toward the centre line. Both use 75%
            // of the vertical drop, which bends the curve.
            points[1] = ((points[3].normalized + -Vector3.up).normalized) * (Mathf.Abs(points[0].y - points[3].y) * 0.75f);
            points[2] = localPoint + ((new Vector2(Vector3.Dot(-Vector3.right, localPoint.normalized), 0).normalized) * (Mathf.Abs(points[0].y - localPoint.y) * 0.75f));

            MakeVerts();
        }
    }

    private void MakeVerts()
    {
        _path.SetControlPoints(points);

        List<Vector3> drawingPoints = _path.GetDrawingPoints0();

        var vertexList = new List<UIVertex>(drawingPoints.Count * 2);

        float angle = 0;

        // Each pass adds four vertices, the two edges at sample i and at sample i+1, forming one
        // quad, so n samples give 4(n-1) vertices.
        for (int i = 0; i < drawingPoints.Count - 1; i++)
        {
            UIVertex vert;

            if (i != drawingPoints.Count - 1)
            {
                Vector3 delta0 = drawingPoints[i + 1] - drawingPoints[i];
                Vector3 dir0 = delta0.normalized;
                // The angle from up to the segment, negated when it points right, rotates the
                // local x axis across the segment so the edges sit either side of it.
                angle = Vector3.Angle(Vector3.up, dir0);
                if (dir0.x > 0)
                    angle *= -1;
            }

            // Scale tapers linearly from 1 + _endThickness at the first sample to 1/n +
            // _endThickness at the last; with 10 samples that is 1.0 to 0.1 plus the end value,
            // and _thickness is the half-width before scaling.
            _mat.SetTRS(drawingPoints[i], Quaternion.Euler(0, 0, angle), Vector3.one * ((1f / drawingPoints.Count) * (drawingPoints.Count - i) + _endThickness));

            vert = new UIVertex() { position = _mat.MultiplyPoint(new Vector3(_thickness, 0, 0)), color = color, uv0 = new Vector2(1, 0.5f) };

            // Zero alpha at the first sample's edges and the last sample's edges fades both ends
            // of the tail.
            if (i == 0)
            {
                vert.color.a = 0;
            }

            vertexList.Add(vert);

            vert = new UIVertex() { position = _mat.MultiplyPoint(new Vector3(-_thickness, 0, 0)), color = color, uv0 = new Vector2(0, 0.5f) };

            if (i == 0)
            {
                vert.color.a = 0;
            }

            vertexList.Add(vert);


            // The far edge takes the next segment's direction when there is one; on the last
            // segment the current angle is reused.
            if (i != (drawingPoints.Count - 2))
            {
                Vector3 delta1 = drawingPoints[i + 2] - drawingPoints[i + 1];
                Vector3 dir1 = delta1.normalized;
                angle = Vector3.Angle(Vector3.up, dir1);
                if (dir1.x > 0)
                    angle *= -1;
            }

            _mat.SetTRS(drawingPoints[i + 1], Quaternion.Euler(0, 0, angle), Vector3.one * ((1f / drawingPoints.Count) * (drawingPoints.Count - (i + 1)) + _endThickness));
            // The far edge adds -thickness first, then +thickness, so the quad's four vertices run
            // around its outline.
            vert.position = _mat.MultiplyPoint(new Vector3(-_thickness, 0, 0));
            vert.color = color;
            vert.uv0 = new Vector2(0, 0.5f);


            if (i == drawingPoints.Count - 2)
            {
                vert.color.a = 0;
            }

            vertexList.Add(vert);

            vert = new UIVertex() { position = _mat.MultiplyPoint(new Vector3(_thickness, 0, 0)), color = color, uv0 = new Vector2(1, 0.5f) };

            if (i == drawingPoints.Count - 2)
            {
                vert.color.a = 0;
            }

            vertexList.Add(vert);
        }

        GetComponent<CanvasRenderer>().Clear();
        GetComponent<CanvasRenderer>().SetVertices(vertexList);
        GetComponent<CanvasRenderer>().SetMaterial(_material, _texture);
    }

    /// <summary>
    /// Editor gizmos show the control points and sampled path in world space; rTransform is fetched
    /// here in case Awake has not set it.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (rTransform == null)
        {
            rTransform = GetComponent<RectTransform>();
        }

        foreach (Vector3 point in points)
        {
            Gizmos.DrawSphere(rTransform.TransformPoint(point), 1);
        }

        _path.SetControlPoints(points);
        List<Vector3> drawingPoints = _path.GetDrawingPoints0();

        for (int i = 0; i < drawingPoints.Count - 1; i++)
        {
            Gizmos.DrawLine(rTransform.TransformPoint(drawingPoints[i]), rTransform.TransformPoint(drawingPoints[i + 1]));
        }
    }
}
