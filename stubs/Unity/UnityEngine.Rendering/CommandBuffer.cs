// Stand-in for UnityEngine.Rendering.CommandBuffer (engine rendering): plain; keeps its name, and the
// commands recorded into it draw nothing.
using System;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Every method has an empty body, so nothing is recorded: unlike Unity, which keeps each
    /// command for later execution, Clear has nothing to remove and running the buffer does
    /// nothing.
    /// </summary>
    public class CommandBuffer : IDisposable
    {
        public string name { get; set; }

        public void Clear() { }

        public void EnableShaderKeyword(string keyword) { }

        public void DisableShaderKeyword(string keyword) { }

        public void SetGlobalFloat(string name, float value) { }

        public void SetGlobalMatrix(string name, Matrix4x4 value) { }

        public void SetGlobalVector(string name, Vector4 value) { }

        public void SetGlobalVector(int nameID, Vector4 value) { }

        public void SetGlobalInt(int nameID, int value) { }

        public void SetGlobalBuffer(int nameID, ComputeBuffer value) { }

        public void SetComputeTextureParam(ComputeShader computeShader, int kernelIndex, int nameID, RenderTargetIdentifier rt) { }

        public void SetComputeTextureParam(ComputeShader computeShader, int kernelIndex, int nameID, RenderTargetIdentifier rt, int mipLevel, RenderTextureSubElement element) { }

        public void SetComputeBufferParam(ComputeShader computeShader, int kernelIndex, int nameID, ComputeBuffer buffer) { }

        public void SetComputeVectorParam(ComputeShader computeShader, int nameID, Vector4 val) { }

        public void DispatchCompute(ComputeShader computeShader, int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }

        public void SetViewport(Rect pixelRect) { }

        public void EnableScissorRect(Rect scissor) { }

        public void DisableScissorRect() { }

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) { }

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass) { }

        public void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, int shaderPass, ComputeBuffer bufferWithArgs,
            int argsOffset = 0, MaterialPropertyBlock properties = null) { }

        public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count) { }

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter) { }

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) { }

        public void ReleaseTemporaryRT(int nameID) { }

        public void SetRenderTarget(RenderTargetIdentifier rt) { }

        public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth, int mipLevel) { }

        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }

        public void DrawRenderer(Renderer renderer, Material material) { }

        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { }

        public void IssuePluginEventAndData(IntPtr callback, int eventID, IntPtr data) { }

        public void Dispose() { }
    }
}
