/*
 * Supplies a fixed palette of named colors, each rebuilt from a six-digit hex string by HexToColor
 * on every property read, so callers always get a fresh value with full opacity.
 */
using UnityEngine;

public static class BounceColors {
    public static Color green => HexToColor("a4e715");
    public static Color blue => HexToColor("38b0d3");
    public static Color lightGrey => HexToColor("a8b2b5");
    public static Color mediumGrey => HexToColor("56595c");
    public static Color mediumDarkGrey => HexToColor("313438");
    public static Color darkGrey => HexToColor("19191c");
    public static Color calmRed => HexToColor("c51b3b");

    /// <summary>
    /// Formats each channel as two uppercase hex digits and drops alpha, giving the same
    /// six-character layout HexToColor reads.
    /// </summary>
    private static string ColorToHex(Color32 color) {
        return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
    }

    /// <summary>
    /// Reads character pairs at offsets 0, 2 and 4 as hex bytes, e.g. "a4e715" gives r=164, g=231,
    /// b=21, and forces alpha to 255; Color32 then converts implicitly to Color.
    /// </summary>
    private static Color HexToColor(string hex) {
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        return new Color32(r, g, b, 255);
    }
}
