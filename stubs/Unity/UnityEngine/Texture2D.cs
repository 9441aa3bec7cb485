// Stand-in for UnityEngine.Texture2D (engine): real CPU copy; keeps its raw pixel data (all mip levels, in the size its format takes) in native memory. Apply uploads nothing; making it no longer readable frees the CPU copy.
using System;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public unsafe class Texture2D : Texture
    {
        private byte* m_Data;
        private int m_DataLength;
        private bool m_Readable;

        /// <summary>
        /// A mipCount of -1 gives the full mip chain.
        /// </summary>
        public Texture2D(int width, int height, GraphicsFormat format, int mipCount, TextureCreationFlags flags)
        {
            this.width = width;
            this.height = height;
            graphicsFormat = format;
            mipmapCount = mipCount < 0 ? FullMipCount(width, height) : Math.Max(1, mipCount);

            for (var level = 0; level < mipmapCount; level++)
            {
                m_DataLength += LevelSize(format, Math.Max(1, width >> level), Math.Max(1, height >> level));
            }
            m_Data = (byte*)NativeMemory.AllocZeroed((nuint)Math.Max(1, m_DataLength));
            m_Readable = true;
        }

        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags)
            : this(width, height, format, (flags & TextureCreationFlags.MipChain) != 0 ? -1 : 1, flags)
        {
        }

        /// <summary>RGB24 is kept as 8-bit RGB, RGBA32 as 8-bit RGBA, RGBAFloat as 32-bit float RGBA, DXT5 as DXT5.</summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat switch
            {
                TextureFormat.RGBA32 => GraphicsFormat.R8G8B8A8_SRGB,
                TextureFormat.RGBAFloat => GraphicsFormat.R32G32B32A32_SFloat,
                TextureFormat.DXT5 => GraphicsFormat.RGBA_DXT5_SRGB,
                _ => GraphicsFormat.R8G8B8_SRGB,
            }, mipChain ? -1 : 1, TextureCreationFlags.None)
        {
        }

        /// <summary>RGBA32 (kept as 8-bit RGBA) with the full mip chain.</summary>
        public Texture2D(int width, int height)
            : this(width, height, GraphicsFormat.R8G8B8A8_SRGB, -1, TextureCreationFlags.None)
        {
        }

        /// <summary>RGB24 is kept as 8-bit RGB; whether it is linear is not kept.</summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
            : this(width, height, textureFormat, mipChain)
        {
        }

        /// <summary>Reads from RenderTexture.active, whose stand-in holds no pixels: nothing is read.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
        }

        /// <summary>Keeps the pixels as they are (nothing is compressed).</summary>
        public void Compress(bool highQuality)
        {
        }

        /// <summary>For EditorUtility.CopySerialized: this texture becomes a copy of the other's size, format and pixels.</summary>
        internal void CopyFrom(Texture2D source)
        {
            FreeData();
            width = source.width;
            height = source.height;
            graphicsFormat = source.graphicsFormat;
            mipmapCount = source.mipmapCount;
            m_DataLength = source.m_DataLength;
            m_Readable = source.m_Readable;
            m_Data = (byte*)NativeMemory.AllocZeroed((nuint)Math.Max(1, m_DataLength));
            if (source.m_Data != null) Buffer.MemoryCopy(source.m_Data, m_Data, m_DataLength, m_DataLength);
        }

        ~Texture2D()
        {
            FreeData();
        }

        /// <summary>
        /// Aliases the texture's own memory; throws when the texture is not readable.
        /// </summary>
        public NativeArray<T> GetRawTextureData<T>() where T : struct
        {
            if (!m_Readable)
                throw new InvalidOperationException($"Texture '{name}' is not readable, the texture memory can not be accessed from scripts.");
            return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(m_Data, m_DataLength / System.Runtime.CompilerServices.Unsafe.SizeOf<T>(), Allocator.None);
        }

        public bool isReadable => m_Readable;

        /// <summary>
        /// The pixels of the top mip level, row by row from the bottom, of an 8-bit RGB(A) or float RGBA
        /// texture (a missing alpha reads as 1); other formats throw.
        /// </summary>
        public Color[] GetPixels()
        {
            var raw = ReadablePixels();
            int channels = PixelChannels(out bool isFloat);
            var colors = new Color[width * height];
            for (int i = 0; i < colors.Length; i++)
            {
                var c = new float[] { 0, 0, 0, 1 };
                for (int ch = 0; ch < channels; ch++)
                    c[ch] = isFloat ? BitConverter.ToSingle(raw.Slice((i * 4 + ch) * 4, 4)) : raw[i * channels + ch] / 255f;
                colors[i] = new Color(c[0], c[1], c[2], c[3]);
            }
            return colors;
        }

        /// <summary>Sets the pixels of the top mip level, as GetPixels gives them.</summary>
        public void SetPixels(Color[] colors)
        {
            var raw = ReadablePixels();
            int channels = PixelChannels(out bool isFloat);
            for (int i = 0; i < width * height; i++)
            {
                var c = new[] { colors[i].r, colors[i].g, colors[i].b, colors[i].a };
                for (int ch = 0; ch < channels; ch++)
                {
                    if (isFloat) BitConverter.TryWriteBytes(raw.Slice((i * 4 + ch) * 4, 4), c[ch]);
                    else raw[i * channels + ch] = (byte)Math.Round(Math.Clamp(c[ch], 0f, 1f) * 255f);
                }
            }
        }

        Span<byte> ReadablePixels()
        {
            GetRawTextureData<byte>(); // throws when not readable
            return new Span<byte>(m_Data, m_DataLength);
        }

        int PixelChannels(out bool isFloat)
        {
            isFloat = graphicsFormat == GraphicsFormat.R32G32B32A32_SFloat;
            switch (graphicsFormat)
            {
                case GraphicsFormat.R8G8B8_SRGB: return 3;
                case GraphicsFormat.R8G8B8A8_SRGB:
                case GraphicsFormat.R8G8B8A8_UNorm:
                case GraphicsFormat.R32G32B32A32_SFloat: return 4;
                default: throw new InvalidOperationException($"Unsupported texture format {graphicsFormat} for reading or writing pixels.");
            }
        }

        /// <summary>A PNG file of the top mip level (8-bit RGBA, rows from the top, as PNG stores them).</summary>
        public byte[] EncodeToPNG() => Png.Encode(width, height, GetPixels());

        /// <summary>
        /// Takes the size and pixels of a PNG file (8-bit grey, RGB or RGBA, as EncodeToPNG writes)
        /// and becomes an 8-bit RGBA texture with one mip level; false for data it can't read.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (!Png.TryDecode(data, out int w, out int h, out Color[] colors))
                return false;
            FreeData();
            width = w;
            height = h;
            graphicsFormat = GraphicsFormat.R8G8B8A8_SRGB;
            mipmapCount = 1;
            m_DataLength = w * h * 4;
            m_Data = (byte*)NativeMemory.AllocZeroed((nuint)Math.Max(1, m_DataLength));
            m_Readable = true;
            SetPixels(colors);
            return true;
        }

        /// <summary>The MD5 of the pixel data; kept from when the CPU copy was dropped.</summary>
        public Hash128 imageContentsHash => m_Data != null ? Hash128.OfBytes(new ReadOnlySpan<byte>(m_Data, m_DataLength)) : m_HashWithoutData;

        private Hash128 m_HashWithoutData;

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable)
            {
                FreeData();
                m_Readable = false;
            }
        }

        private void FreeData()
        {
            if (m_Data != null) m_HashWithoutData = imageContentsHash;
            NativeMemory.Free(m_Data);
            m_Data = null;
        }

        private static int FullMipCount(int width, int height)
        {
            var count = 1;
            for (var size = Math.Max(width, height); size > 1; size >>= 1)
                count++;
            return count;
        }

        private static int LevelSize(GraphicsFormat format, int width, int height)
        {
            var blocks = ((width + 3) / 4) * ((height + 3) / 4);
            switch (format)
            {
                case GraphicsFormat.R8G8B8_SRGB:
                    return width * height * 3;
                case GraphicsFormat.R8G8B8A8_SRGB:
                case GraphicsFormat.R8G8B8A8_UNorm:
                    return width * height * 4;
                case GraphicsFormat.R32G32B32A32_SFloat:
                    return width * height * 16;
                case GraphicsFormat.RGBA_DXT1_SRGB:
                case GraphicsFormat.RGBA_DXT1_UNorm:
                    return blocks * 8;
                case GraphicsFormat.RGBA_DXT5_SRGB:
                case GraphicsFormat.RGBA_DXT5_UNorm:
                case GraphicsFormat.RGBA_BC7_SRGB:
                case GraphicsFormat.RGBA_BC7_UNorm:
                    return blocks * 16;
                default:
                    return 0;
            }
        }
    }
}
