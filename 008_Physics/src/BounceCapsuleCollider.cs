/*
 * Holds a capsule's axis, height, radius and center and turns them into a Unity.Physics
 * CapsuleGeometry given as two segment end points and a radius. Each setter asks the attached body
 * for a rebuild when its value changes. The Radius and Height setters both keep the radius just
 * under half the height. TryConvertFrom copies a UnityEngine.CapsuleCollider and casts its
 * direction integer straight to this X, Y, Z order.
 */
using Bounce.UnsafeViews;
using static BouncePhysics;
using System;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

using static BouncePhysicsBody;

[Serializable]
public class BounceCapsuleCollider : BounceCollider
{
    public override bool CanRebuild => true;

    /// <summary>
    /// The order X, Y, Z also serves as the axis index in ToGeometry.
    /// </summary>
    public enum CapsuleDirection
    {
        X,
        Y,
        Z,
    }

    [SerializeField, HideInInspector] 
    private CapsuleDirection _direction = CapsuleDirection.X;
    public CapsuleDirection Direction
    {
        get => _direction;
        set
        {
            if (!_direction.Equals(value))
            {
                RequestColliderRebuild();
            }
            _direction = value;
        }
    }

    [SerializeField, HideInInspector]
    private float _height = 2f;
    public float Height 
    {
        get => _height;
        set
        {
            if (!_height.Equals(value))
            {
                RequestColliderRebuild();
                // Clamps the stored radius again against the new height, so a shortened capsule
                // never keeps a radius too large for it.
                _radius = TweakRadius(_radius, value);
            }
            _height = value;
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
            _radius = TweakRadius(value, _height);
        }
    }

    /// <summary>
    /// Caps the radius just below half the height: height 2 and radius 1.5 give 0.99999.
    /// </summary>
    private static float TweakRadius(float radius, float height) => math.min(radius, height * .5f - 0.00001f);
    

    public UnsafeView<Unity.Physics.CapsuleCollider> InternalsView
    {
        get
        {
            return TryGetInternalCollider(out var innerCol) ? PhysicsExtensions.GetAsCapsule(innerCol) : default;
        }
    }


    public static ColliderConvertResult TryConvertFrom(UnityEngine.CapsuleCollider capCol, bool destroyOriginal, out BounceCollider col)
    {
        var converted = capCol.gameObject.AddComponent<BounceCapsuleCollider>();
        converted.Direction = (CapsuleDirection)capCol.direction;
        // Height is set before Radius, so the radius is clamped against the converted height and
        // not the default of 2.
        converted.Height = capCol.height;
        converted.Radius = capCol.radius;
        converted.Center = capCol.center;
        converted.SharedMaterial = capCol.sharedMaterial;

        HandleOriginal(capCol, destroyOriginal);
        col = converted;

        return ColliderConvertResult.Success;
    }

    public CapsuleGeometry ToGeometry()
    {
        var upAxis = (int)Direction;

        var body2World = (float4x4) transform.localToWorldMatrix;
        var worldRot = transform.rotation;

        var o2w = math.mul(math.inverse((quaternion)worldRot), Unity.Physics.Math.DecomposeRigidBodyTransform(ref body2World).rot);
        var orientation = math.inverse(o2w);

        var r = float4x4.TRS(float3.zero, math.inverse(orientation), transform.lossyScale);


        //hack: dont scale radius along capsule axis
        var scale = BouncePhysics.Helpers.DecomposeScale(r);
        // Masking out the capsule axis makes the radius scale by the largest other axis: a Y axis
        // with scale (2,5,3) gives 3, so radius 0.5 becomes 1.5. The epsilon floor keeps a zero
        // Radius positive.
        var m = new float3(1, 1, 1);
        m[upAxis] = 0;
        var radius = math.max(Radius, float.Epsilon) * math.cmax(math.abs(scale) * m);

        var size = new float3(0, 0, 0);
        size[upAxis] = 1;
        var halfHeight = size * (.5f * Height);

        // A w of 0 moves Center as a direction, so the matrix's translation is left out.
        var centerWorldSpace = math.mul(body2World, new float4(Center, 0));

        var centerBodySpace = math.mul(math.inverse(new float4x4(Unity.Physics.Math.DecomposeRigidBodyTransform(ref body2World))), centerWorldSpace).xyz - (Center * math.abs(scale));

        // End points sit half the scaled height from the center and are pulled inward by the
        // radius along the axis. With a Y axis, Height 2, unit scale, radius 0.5, zero Center and
        // identity orientation, they come out as (0,0.5,0) and (0,-0.5,0).
        var vertex0 = math.mul(orientation, centerBodySpace + ((Center + halfHeight) * math.abs(scale) - size * radius));
        var vertex1 = math.mul(orientation, centerBodySpace + ((Center - halfHeight) * math.abs(scale) + size * radius));

        return new CapsuleGeometry
        {
            Vertex0 = vertex0,
            Vertex1 = vertex1,
            Radius = radius
        };
    }
}
