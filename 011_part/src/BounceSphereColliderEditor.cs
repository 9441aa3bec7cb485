/*
 * Inspector and scene gizmo for sphere colliders: center and a radius clamped to zero or more.
 */
using Unity.Mathematics;
using UnityEditor;
using UnityEngine;

[CustomEditor(typeof(BounceSphereCollider))]
public class BounceSphereColliderEditor : BounceColliderEditor<BounceSphereCollider>
{
    public override void OnInspectorGUI()
    {
        InspectedObject.Center = EditorGUILayout.Vector3Field("Center", InspectedObject.Center);
        // Negative radius input is stored as 0.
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
