/*
 * Editor window that turns an edited AnimationCurve into C# source that rebuilds it. Whenever the
 * GUI reports a change, the text is rebuilt from every keyframe's time, value and tangents.
 * Numbers are written with the invariant culture, so decimals always use a dot.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEditor;
using UnityEngine;

public class AnimCurveGenWindow : EditorWindow {
  public static void Init() {
    EditorWindow.GetWindow<AnimCurveGenWindow>("AnimCurveGen");
  }

  private AnimationCurve _animCurve = new AnimationCurve();
  private StringBuilder textArea = new StringBuilder();
  private void OnGUI() {
    _animCurve = EditorGUILayout.CurveField(_animCurve);
    // The returned text is discarded, so the area only shows the generated code and keeps no
    // typing.
    EditorGUILayout.TextArea(textArea.ToString());
    // The curve field sets GUI.changed when the curve is edited, and the rebuilt text appears on
    // the next repaint.
    if (GUI.changed) {
      textArea = new StringBuilder();
      textArea.AppendLine("new AnimationCurve(new Keyframe[]{");
      foreach (Keyframe item in _animCurve.keys) {
        textArea.AppendLine("   new Keyframe(" + item.time.ToString(CultureInfo.InvariantCulture) + "f, " + item.value.ToString(CultureInfo.InvariantCulture) + "f, " + item.inTangent.ToString(CultureInfo.InvariantCulture) + "f, " + item.outTangent.ToString(CultureInfo.InvariantCulture) + "f),");
      }
      textArea.Remove(textArea.Length - 2, 1);
      textArea.Append("});");
    }
  }
}
