using UnityEngine;

public static class Vector2Extension
{
    /// <summary>
    /// The signed angle in degrees that turns from onto to, counter-clockwise positive, as a z
    /// rotation turns (up to left is 90, up to right is -90).
    /// </summary>
    public static float DirectionalAngle(Vector2 from, Vector2 to)
    {
        return Mathf.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y) * Mathf.Rad2Deg;
    }
}
