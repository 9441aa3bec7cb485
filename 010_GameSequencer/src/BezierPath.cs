using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A path of cubic Bezier curves through control points: points 0 to 3 make the first curve, 3 to
/// 6 the next, and so on, each curve sharing its end point with the next one's start. Leftover
/// points that do not make a whole curve are ignored.
/// </summary>
public class BezierPath
{
    private const int SEGMENTS_PER_CURVE = 10;

    private readonly List<Vector3> _controlPoints = new List<Vector3>();

    public void SetControlPoints(List<Vector3> newControlPoints)
    {
        _controlPoints.Clear();
        _controlPoints.AddRange(newControlPoints);
    }

    /// <summary>
    /// Each curve sampled at SEGMENTS_PER_CURVE even steps of its parameter, from the path's start
    /// point to its end point; a path without a whole curve gives no points.
    /// </summary>
    public List<Vector3> GetDrawingPoints0()
    {
        var drawingPoints = new List<Vector3>();
        int curveCount = (_controlPoints.Count - 1) / 3;

        for (int curve = 0; curve < curveCount; curve++)
        {
            int first = curve * 3;
            // A curve after the first starts where the previous one ended, so its t = 0 point is
            // not added again.
            for (int step = curve == 0 ? 0 : 1; step <= SEGMENTS_PER_CURVE; step++)
            {
                float t = step / (float)SEGMENTS_PER_CURVE;
                drawingPoints.Add(CalculateBezierPoint(t, _controlPoints[first], _controlPoints[first + 1], _controlPoints[first + 2], _controlPoints[first + 3]));
            }
        }

        return drawingPoints;
    }

    private static Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        float u = 1f - t;
        return u * u * u * p0
               + 3f * u * u * t * p1
               + 3f * u * t * t * p2
               + t * t * t * p3;
    }
}
