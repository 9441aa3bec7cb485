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
            c[i] = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
        }
        for (var i = 0; i < 8; i++)
        {
            for (var bit = 1; bit < 8; bit <<= 1)
            {
                if ((i & bit) == 0)
                {
                    Debug.DrawLine(c[i], c[i | bit], color, duration);
                }
            }
        }
    }
}
