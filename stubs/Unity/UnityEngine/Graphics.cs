// Stand-in for UnityEngine.Graphics (engine rendering): plain, drawing does nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0,
            ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex,
            MaterialPropertyBlock properties, bool castShadows, bool receiveShadows, bool useLightProbes)
        {
        }

        public static void Blit(Texture source, RenderTexture dest) { }

        public static void SetRenderTarget(RenderTexture rt, int mipLevel, CubemapFace face) { }

        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
    }
}
