// Stand-in for UnityEngine.Graphics (engine rendering): plain, drawing does nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>A copy on the graphics card; the stand-in keeps no pixels there, so nothing is copied.</summary>
        public static void CopyTexture(Texture src, Texture dst)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0,
            ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex,
            MaterialPropertyBlock properties, bool castShadows, bool receiveShadows = true, bool useLightProbes = true)
        {
        }

        public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds, ComputeBuffer bufferWithArgs,
            int argsOffset = 0, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On,
            bool receiveShadows = true, int layer = 0, Camera camera = null, LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes)
        {
        }

        public static void SetRandomWriteTarget(int index, ComputeBuffer uav, bool preserveCounterValue = false) { }

        public static void ClearRandomWriteTargets() { }

        /// <summary>
        /// Unlike Unity, nothing is drawn into dest, so its contents stay as they were.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }

        public static void SetRenderTarget(RenderTexture rt, int mipLevel, CubemapFace face) { }

        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
    }
}
