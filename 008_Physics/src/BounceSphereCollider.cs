/*
 * Holds a sphere's center and radius and turns them into a Unity.Physics SphereGeometry in the
 * space of the object's rigid transform. Changing either value asks the attached body for a
 * rebuild. TryConvertFrom copies a UnityEngine.SphereCollider onto a new component.
 */
using Bounce.UnsafeViews;
using static BouncePhysics;
using System;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

using static BouncePhysicsBody;

[Serializable]
public class BounceSphereCollider : BounceCollider
{
    public override bool CanRebuild => true;

    public UnsafeView<Unity.Physics.SphereCollider> InternalsView
    {
        get
        {
            return TryGetInternalCollider(out var innerCol) ? PhysicsExtensions.GetAsSphere(innerCol) : default;
        }
    }

    [SerializeField, HideInInspector]
    private float3 _center = Unity.Mathematics.float3.zero;
    public float3 Center
    {
        get => _center;
        set
        {
            if (!_center.Equals(value))
            {
                RequestColliderRebuild();
            }
            _center = value;
        }
    }

    [HideInInspector, SerializeField]
    private float _radius = 0.5f;
    public float Radius
    {
        get => _radius;
        set
        {
            if (!_radius.Equals(value))
            {
                RequestColliderRebuild();
            }
            _radius = value;
        }
    }

    public static ColliderConvertResult TryConvertFrom(UnityEngine.SphereCollider sphereCol, bool destroyOriginal, out BounceCollider col)
    {
        var converted = sphereCol.gameObject.AddComponent<BounceSphereCollider>();
        converted.Center = sphereCol.center;
        converted.Radius = sphereCol.radius;
        converted.SharedMaterial = sphereCol.sharedMaterial;

        // With destroyOriginal set, the UnityEngine collider is removed after its values have been
        // copied.
        HandleOriginal(sphereCol, destroyOriginal);
        col = converted;

        return ColliderConvertResult.Success;
    }

    public SphereGeometry ToGeometry()
    {
        var i2w = transform.localToWorldMatrix;
        // A w of 1 treats Center as a point, so translation, rotation and scale all apply before
        // the rigid part is undone below.
        var centerWorldSpace = math.mul(i2w, new float4(Center, 1));
        var worldRot = transform.rotation;

        var body2World = (float4x4)transform.localToWorldMatrix;
        var centerBodySpace = math.mul(math.inverse(new float4x4(Unity.Physics.Math.DecomposeRigidBodyTransform(ref body2World))), centerWorldSpace).xyz;
        var o2w = math.mul(math.inverse((quaternion)worldRot), Unity.Physics.Math.DecomposeRigidBodyTransform(ref body2World).rot);
        var orientation = math.inverse(o2w);

        var r = float4x4.TRS(float3.zero, math.inverse(orientation), transform.lossyScale);
        var scale = BouncePhysics.Helpers.DecomposeScale(r);
        // A sphere cannot stretch, so the largest absolute axis scale wins: scale (1,-3,2) turns
        // radius 0.5 into 1.5. The epsilon floor keeps a zero Radius positive.
        var radius = math.max(Radius, float.Epsilon) * math.cmax(math.abs(scale));

        return new SphereGeometry
        {
            Center = centerBodySpace,
            Radius = radius
        };
    }
}
