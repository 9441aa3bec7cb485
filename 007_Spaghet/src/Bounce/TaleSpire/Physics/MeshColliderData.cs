/*
 * Copies a MeshCollider's shared mesh into packed arrays, transforming each vertex by the given
 * matrix and keeping triangle indices only for non-convex colliders.
 */
using BSR;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace Bounce.TaleSpire.Physics
{
    public struct MeshColliderData
    {
        public Array<float3> Vertices;
        public Array<int3> Triangles; // 3 indices triples, 1 index of the vertices array per Triangle point for each Triangle
        public bool Convex;

        /// <param name="trsToRoot"> Converts from mesh local space to Asset root local space </param>
        public static void Pack<V>(ref Builder<V> builder, ref MeshColliderData root, MeshCollider collider, float4x4 trsToRoot) where V : unmanaged
        {
            // Convex colliders store vertices only; Triangles is left unallocated for them.
            root.Convex = collider.convex;
            var vertices = collider.sharedMesh.vertices;
            var verticesCount = vertices.Length;
            var packedVertices = builder.Allocate(ref root.Vertices, verticesCount);
            for (int i = 0; i < verticesCount; i++)
                packedVertices[i] = math.mul(trsToRoot, new float4(vertices[i], 1)).xyz;

            if (!collider.convex)
            {
                var Triangles = collider.sharedMesh.triangles;
                // Integer division drops any trailing indices; 9 indices give 3 triangles, read
                // starting at i = 0, 3 and 6.
                var TriangleCount = Triangles.Length / 3;
                var packedTriangles = builder.Allocate(ref root.Triangles, TriangleCount);
                for (int i = 0; i < TriangleCount * 3; i += 3)
                    packedTriangles[i / 3] = new int3(Triangles[i], Triangles[i + 1], Triangles[i + 2]);
            }
        }
    }
}
