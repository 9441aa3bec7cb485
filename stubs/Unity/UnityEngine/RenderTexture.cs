// Stand-in for UnityEngine.RenderTexture (engine rendering): plain; keeps its size, holds no pixels; temporary ones are made and released; one is the active target.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
            => new RenderTexture { width = width, height = height };

        public static void ReleaseTemporary(RenderTexture temp) => DestroyImmediate(temp);
    }
}
