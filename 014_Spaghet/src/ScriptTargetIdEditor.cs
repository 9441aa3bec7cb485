/*
 * Replaces the default inspector for ScriptTargetId with one bold label showing its IdStr.
 */
using Spaghet.Runtime;
using UnityEditor;
using UnityEngine;

[CustomEditor(typeof(ScriptTargetId))]
public class ScriptTargetIdEditor : Editor
{
    public override void OnInspectorGUI()
    {
        var lbl = (target as ScriptTargetId)?.IdStr;
        GUILayout.Label($"Id: {lbl}", EditorStyles.boldLabel);
    }
}
