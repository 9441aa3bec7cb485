// Stand-in for UnityEngine.RenderTexture (engine rendering): plain; keeps its size and format, holds no pixels; temporary ones are made and released; one is the active target.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public int depth { get; private set; }
        public RenderTextureFormat format { get; private set; }
        public int antiAliasing { get; private set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
            => new RenderTexture { width = width, height = height, depth = depthBuffer, format = format, antiAliasing = antiAliasing };

        public static void ReleaseTemporary(RenderTexture temp) => DestroyImmediate(temp);
    }
}
