/*
 * Names a mesh and a convex flag from which a body builds a mesh collider, and supplies the scale
 * that build should use. Unlike the other shapes, its fields are plain, so editing them sends no
 * rebuild request. It can be rebuilt only while attached to a non-static body.
 */
using static BouncePhysics;
using System;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using static BouncePhysicsBody;

[Serializable]
public class BounceMeshCollider : BounceCollider
{
    public struct MeshGenParams
    {
        public float3 Scale;
    }

    [SerializeField]
    public bool Convex;
    [SerializeField]
    public Mesh Mesh;

    public override bool HasRequirements => Mesh != null;

    public override bool CanRebuild => AttachedPhysicsBody != null && !AttachedPhysicsBody.IsStatic;

    public static BounceMeshCollider SpawnComponent(GameObject gameObject, bool convex, Mesh mesh, PhysicMaterial material = null)
    {
        var col = gameObject.AddComponent<BounceMeshCollider>();
        col.Convex = convex;
        col.Mesh = mesh;
        col.SharedMaterial = material;
        return col;
    }

    public static ColliderConvertResult TryConvertFrom(UnityEngine.MeshCollider meshCol, bool destroyOriginal, out BounceCollider col)
    {
        // Null and unreadable meshes are refused before any component is added, so a failed
        // conversion leaves both the GameObject and the original collider unchanged. An unreadable
        // mesh keeps its vertex data out of reach of scripts.
        if (meshCol.sharedMesh == null)
        {
            col = null;
            return ColliderConvertResult.NullMesh;
        }
        else
        {
            if (!meshCol.sharedMesh.isReadable)
            {
                col = null;
                return ColliderConvertResult.MeshNotReadable;
            }
        }

        var converted = meshCol.gameObject.AddComponent<BounceMeshCollider>();
        converted.Convex = meshCol.convex;
        converted.Mesh = meshCol.sharedMesh;
        converted.SharedMaterial = meshCol.sharedMaterial;

        HandleOriginal(meshCol, destroyOriginal);
        col = converted;

        return ColliderConvertResult.Success;
    }


    public MeshGenParams ToMeshGenParams()
    {
        var i2w = transform.localToWorldMatrix;
        var worldRot = transform.rotation;

        var body2World = (float4x4) i2w;

        var o2w = math.mul(math.inverse((quaternion)worldRot), Unity.Physics.Math.DecomposeRigidBodyTransform(ref body2World).rot);
        var orientation = math.inverse(o2w);

        var r = float4x4.TRS(float3.zero, math.inverse(orientation), transform.lossyScale);

        // Only the per-axis scale is returned. The rotation steps serve just to build the matrix
        // the scale is taken from.
        var scale = BouncePhysics.Helpers.DecomposeScale(r);
        
        return new MeshGenParams
        {
            Scale = scale,
        };
    }
}
