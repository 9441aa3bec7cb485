// Stand-in for UnityEngine.RenderTexture (engine rendering): plain; keeps its size and settings, holds no pixels; temporary ones are made and released; one is the active target.
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool useDynamicScale { get; set; }
        public TextureDimension dimension { get; set; }
        public bool bindTextureMS { get; set; }
        public int antiAliasing { get; set; } = 1;
        public int depth { get; set; }
        public bool sRGB { get; set; }

        public RenderTexture() { }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public RenderTexture(int width, int height, int depth, GraphicsFormat format, int mipCount) : this(width, height, depth)
        {
            graphicsFormat = format;
        }

        public RenderTexture(int width, int height, int depth, DefaultFormat format) : this(width, height, depth)
        {
            sRGB = format == DefaultFormat.LDR;
        }

        /// <summary>
        /// Always true and allocates nothing, whereas Unity creates the GPU texture and can fail.
        /// </summary>
        public bool Create() => true;

        public void Release() { }

        /// <summary>
        /// Always a new texture that ignores format, readWrite and antiAliasing, whereas Unity
        /// hands out pooled textures.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing)
            => new RenderTexture { width = width, height = height, depth = depthBuffer };

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0)
            => new RenderTexture { width = width, height = height, depth = depthBuffer };

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
            => new RenderTexture { width = width, height = height, depth = depthBuffer };

        /// <summary>
        /// Destroys at once, whereas Unity returns the texture to its pool.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) => DestroyImmediate(temp);
    }
}
