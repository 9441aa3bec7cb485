/*
 * Shared base for the collider inspectors. It adds a play-mode button that marks the inspected
 * collider dirty and a gizmo toggle, then defers to the base inspector. Subclasses call
 * TryGetDrawArgs from OnSceneGUI to get a world matrix for their gizmo; it gives nothing when the
 * toggle is off or when neither the collider's object nor any of its parents has a physics body.
 */
using System;
using Unity.Mathematics;
using UnityEditor;
using UnityEngine;

public abstract class BounceColliderEditor<T> : BounceInspectorEditor<T> where T : BounceCollider
{
    /// <summary>
    /// Held only by this editor instance, so each inspector has its own gizmo switch.
    /// </summary>
    private bool _showInScene = true;
    public override void OnInspectorGUI()
    {
        if (Application.isPlaying && GUILayout.Button("Apply transforms to collider"))
            InspectedObject.EditorOnly_MarkDirty();

        this._showInScene = EditorGUILayout.Toggle("Show gizmo", _showInScene);
        base.OnInspectorGUI();
    }
    protected float4x4 TransformFromBody(BouncePhysicsBody body)
    {
        var selfT = InspectedObject.transform;
        var bodyT = body.transform;

        var geometryTransform = float4x4.TRS(selfT.localPosition, selfT.localRotation, selfT.localScale);
        return WalkTransform(in bodyT, InspectedObject.transform, geometryTransform);
    }
    static float4x4 WalkTransform(in Transform target, Transform current, float4x4 wip)
    {
        // Recursion ends when the walk reaches target, so target must be current or one of its
        // ancestors. Each step left-multiplies the parent's local transform.
        if (target == current)
            return wip;

        var parentT = current.parent;
        wip = math.mul(float4x4.TRS(parentT.localPosition, parentT.localRotation, parentT.localScale), wip);
        return WalkTransform(target, parentT, wip);
    }
    protected bool TryGetDrawArgs(out float4x4 transform)
    {
        BouncePhysicsBody body;

        if (_showInScene)
            body = InspectedObject.GetComponentInParent<BouncePhysicsBody>();
        else body = null;

        if(body == null)
        {
            transform = default;
            return false;
        }

        var geometryTransform = BouncePhysicsBody.GetCompoundFromChild(InspectedObject.transform, body.transform);

        // The body's world matrix is reduced to a rigid rotation and translation. The collider's
        // transform relative to the body is then applied on the right.
        var localToWorld = (float4x4)body.transform.localToWorldMatrix;
        var rTransform = Unity.Physics.Math.DecomposeRigidBodyTransform(ref localToWorld);
        transform = new float4x4(math.mul(rTransform, geometryTransform));

        return true;
    }
}
