/*
 * Editor UI for the physics layer asset and for fields that reference a layer. A property drawer
 * shows a layer index as a popup of layer names. The asset inspector shows one row per
 * user-defined layer, with a name field and a menu button that toggles bits in that layer's
 * interaction mask, where bit j stands for layer j. The button title reads "None", the single
 * layer's name, or "Mixed". The file also holds the box and capsule collider inspectors, which
 * edit their shape fields and draw the shape through the shared collider base.
 */
using System;
using UnityEditor;
using Unity.Mathematics;
using UnityEngine;
using Object = System.Object;

[CustomPropertyDrawer(typeof(BouncePhysicsLayer))]
public class BouncePhysicsLayerDrawer : PropertyDrawer
{
    public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
    {
        label = EditorGUI.BeginProperty(position, label, property);
        EditorGUI.BeginChangeCheck();

        var layer = property.FindPropertyRelative("layerIndex");
        // The popup reads the index as an int but writes it back as a long. The write happens only
        // on a change, so untouched fields are left as they were.
        var newVal = EditorGUI.Popup(position, label.text, layer.intValue, BouncePhysicsLayers.LayerSettings.LayerNames);

        if (EditorGUI.EndChangeCheck())
            layer.longValue = newVal;

        EditorGUI.EndProperty();
    }
}

[CustomEditor(typeof(BouncePhysicsLayers))]
public class BouncePhysicsLayersEditor : BounceInspectorEditor<BouncePhysicsLayers>
{
    public override void OnInspectorGUI()
    {
        // Pads the layer arrays to 30 entries; the returned array is assigned back to the asset.
        InspectedObject.LayerNames = EnsureCorrectLength(InspectedObject.LayerNames);
        // Arrays at or above the layer count are passed back unchanged.
        InspectedObject.LayerInteractions = EnsureCorrectLength(InspectedObject.LayerInteractions);

        var layerNames = InspectedObject.LayerNames;
        var interactions = InspectedObject.LayerInteractions;
        for (var i = 0; i < BouncePhysicsLayers.USER_DEFINED_LAYER_COUNT; i++)
        {
            GUILayout.BeginHorizontal();

            // Names are trimmed each frame, and MarkChanged fires only when the trimmed text
            // differs from the stored name.
            var newLayerName = GUILayout.TextField(layerNames[i], GUILayout.Width(150)).Trim();
            if (layerNames[i] != newLayerName)
            {
                layerNames[i] = newLayerName;
                InspectedObject.MarkChanged();
            }

            var interaction = interactions[i];
            var buttonTitle = GenButtonTitle(interaction, layerNames);

            if (GUILayout.Button(buttonTitle))
            {
                var popup = new GenericMenu();

                for (int j = 0; j < BouncePhysicsLayers.USER_DEFINED_LAYER_COUNT; j++)
                {
                    var name = TreatName(layerNames[j], j);

                    // A menu item is checked when bit j of this row's mask is set. Row, column and
                    // asset travel as user data because the menu calls back after this loop has
                    // finished.
                    popup.AddItem(new GUIContent(name), ((1 << j) & interaction) != 0, OnPointSelected, (i, j, InspectedObject));
                }

                popup.ShowAsContext();
            }

            GUILayout.EndHorizontal();
        }

        base.OnInspectorGUI();
    }

    public static string GenButtonTitle(int interaction, string[] names)
    {
        string buttonTitle = "None";
        // Gets the 1-based position of the lowest set bit. A mask equal to exactly that bit is a
        // single layer. Example: 4 gives position 3 and index 2, and 1 << 2 == 4, so layer 2's
        // name is shown. A mask of 6 gives index 1, 2 != 6, so the title is "Mixed". A mask of 0
        // never equals a shifted 1, so it stays "None".
        var firstPos = GetFirstSetBitPos(interaction);
        var layerIndex = firstPos - 1;

        if ((1 << layerIndex) == interaction)
            buttonTitle = TreatName(names[layerIndex], layerIndex);
        else if (interaction != 0)
            buttonTitle = "Mixed";

        return buttonTitle;
    }

    /// <summary>
    /// Blank or whitespace names show as a placeholder with the layer index.
    /// </summary>
    public static String TreatName(String name, int index) => String.IsNullOrWhiteSpace(name)
        ? $"<Layer {index}>"
        : name;

    private static T[] EnsureCorrectLength<T>(T[] arr)
    {
        if (arr.Length < BouncePhysicsLayers.USER_DEFINED_LAYER_COUNT)
        {
            var cache = arr;
            arr = new T[BouncePhysicsLayers.USER_DEFINED_LAYER_COUNT];

            // Existing entries are copied; added slots keep default values (null names, zero
            // masks).
            Array.Copy(cache, 0, arr, 0, math.min(cache.Length, BouncePhysicsLayers.USER_DEFINED_LAYER_COUNT));
        }

        return arr;
    }

    private void OnPointSelected(Object tpref)
    {
        var (curInd, changeInd, obj) = ((int, int, BouncePhysicsLayers)) tpref;
        var curVal = obj.LayerInteractions[curInd];
        var changeVal = 1 << changeInd;

        // Flips bit changeInd. Example: a mask of 5 with changeInd 1 becomes 7, and with changeInd
        // 2 becomes 1.
        if ((changeVal & curVal) == 0)
            obj.LayerInteractions[curInd] = curVal | changeVal;
        else
            obj.LayerInteractions[curInd] = curVal & ~changeVal;

        InspectedObject.MarkChanged();
    }

    private static Int32 GetFirstSetBitPos(Int32 n)
    {
        // n & -n isolates the lowest set bit; its base-2 log plus one is that bit's 1-based
        // position. Example: 12 & -12 = 4, log2 4 = 2, result 3.
        return (Int32) (Math.Log10(n & -n) / Math.Log10(2)) + 1;
    }

}

[CustomEditor(typeof(BounceBoxCollider))]
public class BounceBoxColliderEditor : BounceColliderEditor<BounceBoxCollider>
{
    public override void OnInspectorGUI()
    {
        InspectedObject.Center = EditorGUILayout.Vector3Field("Center", InspectedObject.Center);
        InspectedObject.Size = EditorGUILayout.Vector3Field("Size", InspectedObject.Size);

        base.OnInspectorGUI();
    }

    void OnSceneGUI()
    {

        if (TryGetDrawArgs(out var transform))
        {
            var geometry = InspectedObject.ToGeometry();

            var handle = BouncePhysics.DebugDrawHelpers.Handle.Create();
            BouncePhysics.DebugDrawHelpers.DrawGeometry(ref handle, geometry, transform, Color.green);
        }
    }
}

[CustomEditor(typeof(BounceCapsuleCollider))]
public class BounceCapsuleColliderEditor : BounceColliderEditor<BounceCapsuleCollider>
{
    public override void OnInspectorGUI()
    {
        InspectedObject.Direction =
            (BounceCapsuleCollider.CapsuleDirection) EditorGUILayout.EnumPopup("Direction", InspectedObject.Direction);
        InspectedObject.Center = EditorGUILayout.Vector3Field("Center", InspectedObject.Center);
        // Height and radius clamp at zero, the same as in the cylinder inspector.
        InspectedObject.Height = math.max(0, EditorGUILayout.FloatField("Height", InspectedObject.Height));
        InspectedObject.Radius = math.max(0, EditorGUILayout.FloatField("Radius", InspectedObject.Radius));

        base.OnInspectorGUI();
    }
    void OnSceneGUI()
    {
        if (TryGetDrawArgs(out var transform))
        {
            var geometry = InspectedObject.ToGeometry();

            BouncePhysics.DebugDrawHelpers.DrawGeometry(geometry, transform, Color.green);
        }
    }
}
