/*
 * Builds a reduced copy of a mesh from a temporary clone that is inflated along its normals,
 * simplified and then destroyed. The source mesh is never modified, and the caller owns the
 * returned mesh.
 */
using UnityEngine;
using UnityMeshSimplifier;


public static class LowMeshHelpers
{
    public static Mesh GenerateLowMesh(Mesh srcMesh, float quality, float normalPush)
    {
        Mesh processing = UnityEngine.Object.Instantiate(srcMesh);
        PushAlongNormals(processing, normalPush);

        MeshSimplifier simplifier = new MeshSimplifier();
        simplifier.Initialize(processing);
        simplifier.SimplificationOptions = SimplificationOptions.Default;
        simplifier.SimplifyMesh(quality);
        Mesh retMesh = simplifier.ToMesh();
        UnityEngine.Object.DestroyImmediate(processing);

        retMesh.Optimize();
        return retMesh;
    }

    private static void PushAlongNormals(Mesh mesh, float meshPush)
    {
        Vector3[] meshVerts = mesh.vertices;
        Vector3[] meshNormals = mesh.normals;

        for (int i = 0; i < meshVerts.Length; i++)
        {
            // NOTE: it's possible to modify `meshVerts' in place, but
            // we still need to call `mesh.SetVertices' regardless
            meshVerts[i] += meshNormals[i].normalized * meshPush;
        }

        mesh.SetVertices(meshVerts);
    }
}
