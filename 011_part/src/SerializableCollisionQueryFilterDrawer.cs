/*
 * Property drawer that shows a collision filter's CollidesWith mask as one button, which opens a
 * menu of layer toggles. The menu callback runs after OnGUI has returned. So the chosen mask is
 * parked in fields along with the property path it belongs to, and a later OnGUI pass writes it
 * only for that same path.
 */
using UnityEditor;
using UnityEngine;

[CustomPropertyDrawer(typeof(SerializableCollisionQueryFilter))]
public class SerializableCollisionQueryFilterDrawer : PropertyDrawer
{
    /// <summary>
    /// A drawer instance can draw several properties, so the pending value is tied to a path rather
    /// than applied to whichever property draws next.
    /// </summary>
    private bool _valSet;
    private int _newVal;
    private string _newValPath;
    private string _drawingPath;

    public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
    {
        label = EditorGUI.BeginProperty(position, label, property);
        EditorGUI.BeginChangeCheck();

        var collidesWith = property.FindPropertyRelative("CollidesWith");
        var current = collidesWith.longValue;

        // Recorded before the menu is built, so each item's user data names the property it was
        // opened for.
        _drawingPath = property.propertyPath;
        MakeLayerMenuButton(position, label, (int)current);

        if (_valSet && _newValPath == property.propertyPath)
        {
            _valSet = false;
            collidesWith.longValue = _newVal;
            _newVal = 0;
        }

        EditorGUI.EndChangeCheck();
        EditorGUI.EndProperty();
    }

    private void MakeLayerMenuButton(Rect position, GUIContent label, int interaction)
    {
        position = EditorGUI.PrefixLabel(position, GUIUtility.GetControlID(FocusType.Passive), label);

        var layerNames = BouncePhysicsLayers.LayerSettings.LayerNames;
        var buttonTitle = BouncePhysicsLayersEditor.GenButtonTitle(interaction, layerNames);

        if (GUI.Button(position, buttonTitle))
        {
            var popup = new GenericMenu();

            for (int j = 0; j < BouncePhysicsLayers.USER_DEFINED_LAYER_COUNT; j++)
            {
                var name = BouncePhysicsLayersEditor.TreatName(layerNames[j], j);

                // Carries the mask as it was when the menu opened; the toggle is computed against
                // that value.
                popup.AddItem(new GUIContent(name), ((1 << j) & interaction) != 0, OnPointSelected, (interaction, j, _drawingPath));
            }

            popup.ShowAsContext();
        }
    }

    private void OnPointSelected(object tpref)
    {
        var (curVal, changeInd, path) = ((int, int, string))tpref;
        _newValPath = path;
        var changeVal = 1 << changeInd;

        if ((changeVal & curVal) == 0)
            _newVal = curVal | changeVal;
        else
            _newVal = curVal & ~changeVal;

        // Picked up, written and cleared by the next OnGUI pass whose property path matches.
        _valSet = true;
    }
}
