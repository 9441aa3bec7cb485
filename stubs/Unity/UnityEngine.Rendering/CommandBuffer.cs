// Stand-in for UnityEngine.Rendering.CommandBuffer (engine rendering): plain; keeps its name, and the
// commands recorded into it draw nothing.
using System;

namespace UnityEngine.Rendering
{
    public class CommandBuffer : IDisposable
    {
        public string name { get; set; }

        public void Clear() { }

        public void EnableShaderKeyword(string keyword) { }

        public void DisableShaderKeyword(string keyword) { }

        public void SetGlobalFloat(string name, float value) { }

        public void SetGlobalTexture(string name, Texture value) { }

        public void SetGlobalMatrix(string name, Matrix4x4 value) { }

        public void SetGlobalVector(string name, Vector4 value) { }

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) { }

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass) { }

        public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count) { }

        public void Dispose() { }
    }
}
