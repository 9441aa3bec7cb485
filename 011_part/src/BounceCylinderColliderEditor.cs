/*
 * Inspector and scene gizmo for cylinder colliders: height and radius are clamped to zero or more,
 * bevel is capped against them, and side count is held to 3–32.
 */
using Unity.Mathematics;
using UnityEditor;
using UnityEngine;

[CustomEditor(typeof(BounceCylinderCollider))]
public class BounceCylinderColliderEditor : BounceColliderEditor<BounceCylinderCollider>
{
    public override void OnInspectorGUI()
    {
        InspectedObject.Center = EditorGUILayout.Vector3Field("Center", InspectedObject.Center);
        var height = math.max(0, EditorGUILayout.FloatField("Height", InspectedObject.Height));
        var radius = math.max(0, EditorGUILayout.FloatField("Radius", InspectedObject.Radius));
        // The delayed field returns a new value only when the edit is committed, so the bevel is
        // not re-capped on every keystroke.
        var bevelRadius = EditorGUILayout.DelayedFloatField("Bevel Radius", InspectedObject.BevelRadius);

        // The cap runs only when one of the three values changed, so a bevel already above the cap
        // stays until something is edited.
        if (InspectedObject.BevelRadius != bevelRadius || InspectedObject.Radius != radius || InspectedObject.Height != height)
        {
            // Bevel is capped at half the smaller of height and radius; the cap uses the newly
            // entered height and radius. Example: height
            // 2, radius 1 caps bevel at 0.5.
            InspectedObject.BevelRadius = math.min(bevelRadius, math.min(height, radius) * .5f);
        }

        InspectedObject.Height = height;
        InspectedObject.Radius = radius;
        InspectedObject.SideCount = EditorGUILayout.IntSlider(InspectedObject.SideCount, 3, 32);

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
