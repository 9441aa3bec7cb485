/*
 * Builds a separate mesh from a source mesh's data and lets callers reshape it through a callback.
 * The constructor copies the source arrays twice: into a ReferenceMesh that holds the starting
 * shape and into a MeshData that Update passes to the callback for editing. Update then pushes
 * vertices, triangles and UVs into the owned mesh. Normals and tangents are either recalculated or
 * copied from MeshData, and the bounds are rebuilt.
 */
using UnityEngine;

public class ModifyMeshIndicator
{
    private ReferenceMesh _referenceData;
    private MeshData _meshData;
    private Mesh _mesh;

    public Mesh Mesh { get { return _mesh; } }

    public ModifyMeshIndicator(Mesh referenceMesh)
    {
        // Each Mesh array property returns a new copy, so these arrays are independent of
        // _meshData and of the source mesh.
        _referenceData = new ReferenceMesh()
        {
            tris = referenceMesh.triangles,
            verts = referenceMesh.vertices,
            color = referenceMesh.colors,
            uv = referenceMesh.uv,
            normal = referenceMesh.normals,
            tangents = referenceMesh.tangents
        };

        _meshData = new MeshData()
        {
            tris = referenceMesh.triangles,
            verts = referenceMesh.vertices,
            color = referenceMesh.colors,
            uv = referenceMesh.uv,
            normal = referenceMesh.normals,
            tangents = referenceMesh.tangents
        };


        // Vertices are assigned before triangles because Unity checks triangle indices against the
        // current vertex count.
        _mesh = new Mesh()
        {
            vertices = _meshData.verts,
            uv = _meshData.uv,
            triangles = _meshData.tris,
            normals = _meshData.normal,
            tangents = _meshData.tangents,
            colors = _meshData.color
        };
    }

    public void Update(System.Action< MeshData , ReferenceMesh > updateAction, bool calculateNormalsAndTangents = true)
    {
        updateAction.Invoke(_meshData, _referenceData);
        // Colors are not re-applied, so color changes made in the callback do not reach the mesh.
        _mesh.SetVertices(_meshData.verts);
        _mesh.SetTriangles(_meshData.tris, 0);
        _mesh.SetUVs(0, _meshData.uv);

        if (calculateNormalsAndTangents)
        {
            _mesh.RecalculateNormals();
            _mesh.RecalculateTangents();
        }
        else
        {
            _mesh.SetNormals(_meshData.normal);
            _mesh.SetTangents(_meshData.tangents);
        }
        
        // Moved vertices would otherwise leave stale bounds for culling.
        _mesh.RecalculateBounds();
    }

    public class MeshData
    {
        public int[] tris;
        public Vector3[] verts;
        public Color[] color;
        public Vector2[] uv;
        public Vector3[] normal;
        public Vector4[] tangents;
    }

    /// <summary>
    /// Although this is a struct, its fields are array references, so the callback can still change
    /// the reference arrays' elements.
    /// </summary>
    public struct ReferenceMesh
    {
        public int[] tris;
        public Vector3[] verts;
        public Color[] color;
        public Vector2[] uv;
        public Vector3[] normal;
        public Vector4[] tangents;
    }
}
