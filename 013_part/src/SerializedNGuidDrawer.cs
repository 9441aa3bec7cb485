/*
 * Draws a SerializedNGuid field as a read-only label showing its NGuid text, which GetValue
 * rebuilds from the four components stored under _dataRaw.
 */
using Unity.Mathematics;
using UnityEngine;

using UnityEditor;

using Bounce.Unmanaged;

[CustomPropertyDrawer(typeof(SerializedNGuid))]
public class SerializedNGuidDrawer : PropertyDrawer
{
    public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
    {
        // BeginProperty and EndProperty bracket the drawing so the label gets Unity's usual
        // property handling.
        label = EditorGUI.BeginProperty(position, label, property);

        EditorGUI.LabelField(position, label.text, GetValue(property).ToString());

        EditorGUI.EndProperty();
    }

    public static NGuid GetValue(SerializedProperty property)
    {
        SerializedProperty nguid = property.FindPropertyRelative("_dataRaw");

        SerializedProperty x = nguid.FindPropertyRelative("x");
        SerializedProperty y = nguid.FindPropertyRelative("y");
        SerializedProperty z = nguid.FindPropertyRelative("z");
        SerializedProperty w = nguid.FindPropertyRelative("w");

        // Each component is read as a long and cast to uint, keeping its low 32 bits.
        uint xV = (uint)x.longValue;
        uint yV = (uint)y.longValue;
        uint zV = (uint)z.longValue;
        uint wV = (uint)w.longValue;

        return new NGuid(new uint4(xV, yV, zV, wV));
    }
}
