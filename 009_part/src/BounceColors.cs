/*
 * Supplies a fixed palette of opaque Unity colors through static properties, each channel written
 * as a 0–255 value divided by 255 to fit the 0–1 float range that Color expects. Each getter
 * builds a new Color struct on every read, so changing a returned value never alters the palette.
 */
using UnityEngine;

public static class BounceColors
{
    public static Color green
    {
        get
        {
            // The fourth argument is alpha; 1f keeps every palette entry fully opaque.
            return new Color(164f / 255f, 231f / 255f, 21f / 255f, 1f);
        }
    }

    public static Color blue
    {
        get
        {
            return new Color(56f / 255f, 176f / 255f, 211f / 255f, 1f);
        }
    }

    public static Color lightGrey
    {
        get
        {
            return new Color(168f / 255f, 178f / 255f, 181f / 255f, 1f);
        }
    }

    public static Color mediumGrey
    {
        get
        {
            return new Color(86f / 255f, 89f / 255f, 92f / 255f, 1f);
        }
    }

    public static Color mediumDarkGrey
    {
        get
        {
            return new Color(49f / 255f, 51f / 255f, 56f / 255f, 1f);
        }
    }

    public static Color darkGrey
    {
        get
        {
            return new Color(25f / 255f, 25f / 255f, 28f / 255f, 1f);
        }
    }

    public static Color calmRed
    {
        get
        {
            return new Color(197f / 255f, 27f / 255f, 59f / 255f, 1f);
        }
    }

    public static Color alarmRed
    {
        get
        {
            // The red channel is written as 1f, equal to 255/255, giving full red intensity.
            return new Color(1f, 1f / 255f, 24f / 255f, 1f);
        }
    }
}
