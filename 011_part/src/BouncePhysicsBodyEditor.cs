/*
 * Inspector for physics bodies. Mass is edited through the stored inverse mass, and the body has
 * static and kinematic flags. An optional explicit inertia is mirrored into the inverse inertia as
 * its per-axis reciprocal. Kinematic bodies show infinite mass and get zero inverse mass. The
 * static toggle locks while the body is active in play mode, and kinematic also locks for static
 * bodies. Any GUI change marks the body dirty at the end.
 */
using System;
using Unity.Mathematics;
using Unity.Physics;
using UnityEditor;
using UnityEngine;

[CustomEditor(typeof(BouncePhysicsBody))]
public class BouncePhysicsBodyEditor : UnityEditor.Editor
{
    /// <summary>
    /// Cached cast of the editor target, filled on first use.
    /// </summary>
    BouncePhysicsBody _iObject;
    protected BouncePhysicsBody InspectedObject
    {
        get
        {
            if (_iObject == null)
                _iObject = target as BouncePhysicsBody;

            return _iObject;
        }
    }

    public override void OnInspectorGUI()
    {
        var objSerialized = new SerializedObject(InspectedObject);

        if (InspectedObject.IsKinematic)
        {
            GUI.enabled = false;
            EditorGUILayout.FloatField("Mass", float.PositiveInfinity);
            GUI.enabled = true;
            InspectedObject.InverseMass = 0;
        }
        else
        {
            // Mass is shown as 1 / InverseMass, so an inverse of 0 shows as infinity. Negative
            // input clamps to 0, which stores inverse 0. Example: mass 4 stores 0.25.
            var mass = math.max(0.0f, EditorGUILayout.FloatField("Mass", 1.0f / InspectedObject.InverseMass));
            InspectedObject.InverseMass = mass == 0 ? 0 : 1.0f / mass;
        }

        GUI.enabled = !Application.isPlaying || !InspectedObject.isActiveAndEnabled;
        InspectedObject.IsStatic = EditorGUILayout.Toggle("Is Static", InspectedObject.IsStatic);
        // Chains onto the previous state, so kinematic is locked both in the play-mode case and
        // for static bodies.
        GUI.enabled = GUI.enabled && !InspectedObject.IsStatic;
        InspectedObject.IsKinematic = EditorGUILayout.Toggle("Is Kinematic", InspectedObject.IsKinematic);

        GUI.enabled = true;
        // Returned values are discarded, so these fields only display center of mass and inertia
        // orientation.
        EditorGUILayout.Vector3Field("Center of mass", InspectedObject.CenterOfMass);
        EditorGUILayout.Vector4Field("Inertia Orientation (quaternion)", InspectedObject.InertiaOrientation.value);

        var useExplicitInertia = EditorGUILayout.Toggle("Set Inertia Explicitly", InspectedObject.UseExplicitInertia);

        if (useExplicitInertia)
        {
            // When explicit inertia is first switched on, it is seeded from the reciprocal of the
            // current inverse inertia so the shown values start where the body is.
            if (!InspectedObject.UseExplicitInertia)
            {
                try
                {
                    InspectedObject.ExplicitInertia = math.rcp(InspectedObject.InverseInertia);
                }
                catch
                {
                }
            }

            var value = EditorGUILayout.Vector3Field("Inertia", InspectedObject.ExplicitInertia);
            InspectedObject.ExplicitInertia = value;

            try
            {
                InspectedObject.InverseInertia = math.rcp(InspectedObject.ExplicitInertia);
            }
            catch
            {
            }
        }

        InspectedObject.UseExplicitInertia = useExplicitInertia;

        base.OnInspectorGUI();

        GUILayout.Space(10f);

        if (!Application.isPlaying && GUILayout.Button("Convert Unity Physics Components"))
            InspectedObject.ConvertCollidersForEditor();

        // GUI.changed covers every control drawn above, including the static and kinematic
        // toggles.
        if (GUI.changed)
            SetDirty();
    }

    protected void SetDirty()
    {
        EditorUtility.SetDirty(InspectedObject);
    }
}
