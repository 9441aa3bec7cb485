/*
 * Holds a box's center and size on a GameObject and turns them into a Unity.Physics BoxGeometry
 * placed in the space of the object's rigid transform. Changing Center or Size asks the attached
 * body, through the base class, to rebuild this collider. TryConvertFrom copies a
 * UnityEngine.BoxCollider onto a new component, and InternalsView reads the built collider back
 * once a body has registered it.
 */
using Bounce.UnsafeViews;
using static BouncePhysics;
using System;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

using static BouncePhysicsBody;

[Serializable]
public class BounceBoxCollider : BounceCollider
{
    public override bool CanRebuild => true;

    [SerializeField, HideInInspector] 
    private float3 _center = Unity.Mathematics.float3.zero;
    public float3 Center 
    { 
        get => _center; 
        set
        {
            // Equal values skip the rebuild request, so assigning the current center again asks
            // the body for nothing.
            if (!_center.Equals(value))
            {
                RequestColliderRebuild();
            }
            _center = value;
        }
    }

    [HideInInspector, SerializeField]
    private float3 _size = new float3(1);
    public float3 Size
    {
        get => _size;
        set
        {
            if (!_size.Equals(value))
            {
                RequestColliderRebuild();
            }

            _size = value;
        }
    }

    public UnsafeView<Unity.Physics.BoxCollider> InternalsView
    {
        get
        {
            // Returns a default view when the component has no body or no registered index.
            return TryGetInternalCollider(out var innerCol) ? PhysicsExtensions.GetAsBox(innerCol) : default;
        }
    }

    public static ColliderConvertResult TryConvertFrom(UnityEngine.BoxCollider boxCol, bool destroyOriginal, out BounceCollider col)
    {
        var converted = boxCol.gameObject.AddComponent<BounceBoxCollider>();
        converted.Center = boxCol.center;
        converted.Size = boxCol.size;
        converted.SharedMaterial = boxCol.sharedMaterial;

        HandleOriginal(boxCol, destroyOriginal);
        col = converted;

        return ColliderConvertResult.Success;
    }

    public BoxGeometry ToGeometry()
    {
        var i2w = transform.localToWorldMatrix;
        // A w of 1 treats Center as a point, so the matrix's translation applies along with its
        // rotation and scale.
        var centerWorldSpace = math.mul(i2w, new float4(Center, 1));
        var worldRot = transform.rotation;

        var body2World = (float4x4) transform.localToWorldMatrix;
        // Only the rigid part (rotation and translation) is inverted, so the center computed below
        // lands in body space with the object's scale still applied.
        var world2Body = math.inverse(new float4x4(Unity.Physics.Math.DecomposeRigidBodyTransform(ref body2World)));

        var centerBodySpace = math.mul(world2Body, centerWorldSpace).xyz;
        var o2w = math.mul(math.inverse((quaternion)worldRot), Unity.Physics.Math.DecomposeRigidBodyTransform(ref body2World).rot);
        var orientation = math.inverse(o2w);

        var r = float4x4.TRS(float3.zero, math.inverse(orientation), transform.lossyScale);

        var scale = BouncePhysics.Helpers.DecomposeScale(r);
        // Abs keeps the extents positive under mirrored scale: Size (1,2,1) with scale (-2,1,1)
        // gives (2,2,1).
        var size = math.abs(Size * scale);

        return new BoxGeometry
        {
            Center = centerBodySpace,
            Orientation = orientation,
            Size = size,
            BevelRadius = Helpers.CalcDefaultBevelRadius(size)
        };
    }
}
