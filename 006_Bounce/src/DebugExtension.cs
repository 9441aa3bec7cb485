/*
 * Draws world-space wireframes with debug lines: an axis-aligned box, a sphere as three axis
 * circles, and a cylinder along any axis. Each shape is broken into straight segments for
 * Debug.DrawLine, which keeps them for the given duration. Circles use 16 segments each.
 */
using UnityEngine;

public static class DebugExtension
{
    /// <summary>
    /// Draws the twelve edges of the bounds as debug lines for duration seconds.
    /// </summary>
    public static void DrawBounds(Bounds bounds, Color color, float duration)
    {
        var min = bounds.min;
        var max = bounds.max;
        var c = new Vector3[8];
        for (var i = 0; i < 8; i++)
        {
            // Bit 0 of i picks x, bit 1 picks y and bit 2 picks z from min or max; i = 5 (binary
            // 101) gives (max.x, min.y, max.z).
            c[i] = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
        }
        for (var i = 0; i < 8; i++)
        {
            for (var bit = 1; bit < 8; bit <<= 1)
            {
                // Two corners share an edge when their indices differ in one bit, and drawing only
                // from the corner with that bit clear draws each of the 8 * 3 / 2 = 12 edges
                // exactly once.
                if ((i & bit) == 0)
                {
                    Debug.DrawLine(c[i], c[i | bit], color, duration);
                }
            }
        }
    }

    public static void DebugWireSphere(Vector3 position, float radius = 1f, float duration = 0f, bool depthTest = true)
    {
        DebugWireSphere(position, Color.white, radius, duration, depthTest);
    }

    /// <summary>
    /// Draws the sphere as its three axis circles of debug lines for duration seconds.
    /// </summary>
    public static void DebugWireSphere(Vector3 position, Color color, float radius = 1f, float duration = 0f, bool depthTest = true)
    {
        const int segments = 16;
        for (var i = 0; i < segments; i++)
        {
            var a0 = i * 2f * Mathf.PI / segments;
            var a1 = (i + 1) * 2f * Mathf.PI / segments;
            var p0 = new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * radius;
            var p1 = new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * radius;
            Debug.DrawLine(position + new Vector3(p0.x, p0.y, 0f), position + new Vector3(p1.x, p1.y, 0f), color, duration, depthTest);
            // The three lines per step trace the circles in the XY, XZ and YZ planes from the same
            // 2D point.
            Debug.DrawLine(position + new Vector3(p0.x, 0f, p0.y), position + new Vector3(p1.x, 0f, p1.y), color, duration, depthTest);
            Debug.DrawLine(position + new Vector3(0f, p0.x, p0.y), position + new Vector3(0f, p1.x, p1.y), color, duration, depthTest);
        }
    }

    /// <summary>
    /// Draws a circle of debug lines at each end and four lines along the side.
    /// </summary>
    public static void DebugCylinder(Vector3 start, Vector3 end, Color color, float radius = 1f, float duration = 0f, bool depthTest = true)
    {
        var axis = (end - start).normalized;
        // A cross product with a vector parallel to the axis would be zero, so up is swapped for
        // right when |axis.y| is 0.9 or more, within about 26 degrees of vertical.
        var side = Vector3.Cross(axis, Mathf.Abs(axis.y) < 0.9f ? Vector3.up : Vector3.right).normalized * radius;
        var other = Vector3.Cross(axis, side);
        const int segments = 16;
        for (var i = 0; i < segments; i++)
        {
            var a0 = i * 2f * Mathf.PI / segments;
            var a1 = (i + 1) * 2f * Mathf.PI / segments;
            var p0 = side * Mathf.Cos(a0) + other * Mathf.Sin(a0);
            var p1 = side * Mathf.Cos(a1) + other * Mathf.Sin(a1);
            Debug.DrawLine(start + p0, start + p1, color, duration, depthTest);
            Debug.DrawLine(end + p0, end + p1, color, duration, depthTest);
            // With 16 segments this holds for i = 0, 4, 8 and 12, giving four side lines a quarter
            // turn apart.
            if (i % (segments / 4) == 0)
                Debug.DrawLine(start + p0, end + p0, color, duration, depthTest);
        }
    }
}
