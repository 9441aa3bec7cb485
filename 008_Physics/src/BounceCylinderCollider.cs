/*
 * Holds a cylinder's center, height, radius, bevel radius and side count and turns them into a
 * Unity.Physics CylinderGeometry whose axis follows the object's local Y. Every setter asks the
 * attached body for a rebuild when its value changes. None of the setters clamps the value it
 * stores.
 */
using static BouncePhysics;
using System;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

using static BouncePhysicsBody;
using Bounce.UnsafeViews;

[Serializable]
public class BounceCylinderCollider : BounceCollider
{
    public override bool CanRebuild => true;

    [HideInInspector, SerializeField]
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
    private float _height = 2f;
    public float Height
    {
        get => _height;
        set
        {
            if (!_height.Equals(value))
            {
                RequestColliderRebuild();
            }
            _height = value;
        }
    }

    [HideInInspector, SerializeField]
    private float _radius = .5f;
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

    [SerializeField, HideInInspector]
    private float _bevelRadius = 0.01f;
    public float BevelRadius
    {
        get => _bevelRadius;
        set
        {
            if (!_bevelRadius.Equals(value))
            {
                RequestColliderRebuild();
            }
            _bevelRadius = value;
        }
    }

    [SerializeField, HideInInspector]
    private int _sideCount = 16;
    public int SideCount
    {
        get => _sideCount;
        set
        {
            if (!_sideCount.Equals(value))
            {
                RequestColliderRebuild();
            }
            _sideCount = value;
        }
    }

    public UnsafeView<CylinderCollider> InternalsView
    {
        get
        {
            return TryGetInternalCollider(out var innerCol) ? PhysicsExtensions.GetAsCylinder(innerCol) : default;
        }
    }


    public CylinderGeometry ToGeometry()
    {
        var body2World = (float4x4) transform.localToWorldMatrix;
        var worldRot = transform.rotation;

        var o2w = math.mul(math.inverse((quaternion)worldRot), Unity.Physics.Math.DecomposeRigidBodyTransform(ref body2World).rot);
        var orientation = math.inverse(o2w);

        var r = float4x4.TRS(float3.zero, math.inverse(orientation), transform.lossyScale);

        var scale = BouncePhysics.Helpers.DecomposeScale(r);
        // Masking out Y, the cylinder axis, makes the radius scale by the larger of |scale.x| and
        // |scale.z|: scale (2,4,3) turns radius 0.5 into 1.5. The epsilon floor keeps a zero
        // Radius positive.
        var m = new float3(1, 1, 1);
        m[1] = 0;
        var radius = math.max(Radius, float.Epsilon) * math.cmax(math.abs(scale) * m);

        // A w of 0 treats Center as a direction, so the matrix's translation is left out.
        var centerWorldSpace = math.mul(body2World, new float4(Center, 0));

        var centerBodySpace = math.mul(math.inverse(new float4x4(Unity.Physics.Math.DecomposeRigidBodyTransform(ref body2World))), centerWorldSpace).xyz - (Center * math.abs(scale));

        // The height follows only the Y scale, made positive: Height 2 with scale.y of -1.5 gives
        // 3.
        var extentY = math.length(math.abs((Height * scale.y)));

        // Adding Center times |scale| back cancels the subtraction made above, leaving Center
        // moved by the rigid inverse of the matrix.
        var center = math.mul(orientation, centerBodySpace + Center * math.abs(scale));

        // A 90 degree turn about X carries the Z axis onto the Y axis, lining the shape up with
        // the Y-based height and the radius mask.
        var cylinderOrientation = quaternion.Euler(math.radians(90f), 0, 0);
        return new CylinderGeometry
        {
            Center = center,
            Orientation = math.mul(orientation, cylinderOrientation),
            Height = extentY,
            Radius = radius,
            BevelRadius = BevelRadius,
            SideCount = SideCount
        };
    }
}
