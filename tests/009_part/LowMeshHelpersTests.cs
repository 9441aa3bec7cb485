/*
 * Builds one triangle with its own vertex layout and checks that LowMeshHelpers.GenerateLowMesh
 * returns a copy of it shifted along its normals while the source mesh keeps its positions.
 */
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace Tests.EditorParts
{
    public class LowMeshHelpersTests
    {
        // One triangle in the z = 0 plane, its normals pointing along +z.
        private static Mesh Triangle()
        {
            var data = Mesh.AllocateWritableMeshData(1);
            var md = data[0];
            // Position and normal share stream 0, so each vertex takes six floats. Read as
            // Vector3s, the even slots are positions and the odd slots are normals.
            using (var layout = new NativeArray<VertexAttributeDescriptor>(new[] {
                new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, 0),
                new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3, 0) }, Allocator.Temp))
                md.SetVertexBufferParams(3, layout);
            var vertices = md.GetVertexData<Vector3>(0);
            // Every normal is (0, 0, 2), pointing along +z.
            vertices[0] = new Vector3(0, 0, 0); vertices[1] = new Vector3(0, 0, 2);
            vertices[2] = new Vector3(1, 0, 0); vertices[3] = new Vector3(0, 0, 2);
            vertices[4] = new Vector3(0, 1, 0); vertices[5] = new Vector3(0, 0, 2);
            md.SetIndexBufferParams(3, IndexFormat.UInt16);
            md.GetIndexData<ushort>().CopyFrom(new ushort[] { 0, 1, 2 });
            md.SetSubMesh(0, new SubMeshDescriptor(0, 3));
            var mesh = new Mesh { name = "tri" };
            Mesh.ApplyAndDisposeWritableMeshData(data, mesh);
            return mesh;
        }

        [Fact]
        public void TheLowMeshIsPushedOutAlongTheNormalsAndTheSourceIsKept()
        {
            var source = Triangle();

            var low = LowMeshHelpers.GenerateLowMesh(source, 0.5f, 0.25f);

            // Each vertex is moved 0.25 along +z, and the triangle order stays the same.
            Assert.Equal(new[] { new Vector3(0, 0, 0.25f), new Vector3(1, 0, 0.25f), new Vector3(0, 1, 0.25f) }, low.vertices);
            Assert.Equal(new[] { 0, 1, 2 }, low.triangles);
            // The source still holds its original positions, so the low mesh was built on a copy.
            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) }, source.vertices);
        }
    }
}
