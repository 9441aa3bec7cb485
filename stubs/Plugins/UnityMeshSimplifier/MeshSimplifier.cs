// Stand-in for UnityMeshSimplifier.MeshSimplifier (UnityMeshSimplifier): reduces a mesh's triangles to a quality. Plain:
// it keeps the options and quality asked for, and ToMesh gives a copy of the mesh it was given, no triangle removed.
using UnityEngine;

namespace UnityMeshSimplifier
{
    public sealed class MeshSimplifier
    {
        Mesh m_Mesh;

        public SimplificationOptions SimplificationOptions { get; set; } = SimplificationOptions.Default;

        public float Quality { get; private set; } = 1f;

        public void Initialize(Mesh mesh) => m_Mesh = mesh;

        public void SimplifyMesh(float quality) => Quality = Mathf.Clamp01(quality);

        public Mesh ToMesh() => m_Mesh == null ? new Mesh() : Object.Instantiate(m_Mesh);
    }
}
