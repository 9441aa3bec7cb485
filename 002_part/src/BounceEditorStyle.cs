/*
 * Fixed palette of colours for the editor tools, each given as 0–255 channel values scaled to
 * Unity's 0–1 range.
 */
using UnityEditor;
using UnityEngine;

public static class BounceEditorStyle {
  /// <summary>
  /// Each getter builds a new Color on every call, with alpha left at its default of 1.
  /// </summary>
  public static Color green { get { return new Color(164f / 255f, 231f / 255f, 21f / 255f); } }

  public static Color blue { get { return new Color(56f / 255f, 176f / 255f, 211f / 255f); } }

  public static Color lightGrey { get { return new Color(168f / 255f, 178f / 255f, 181f / 255f); } }

  public static Color darkGrey { get { return new Color(25f / 255f, 25f / 255f, 28f / 255f); } }

  public static Color calmRed { get { return new Color(197f / 255f, 27f / 255f, 59f / 255f); } }
}
