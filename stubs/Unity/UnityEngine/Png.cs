// Stand-in only (no engine counterpart): the PNG files that Texture2D.EncodeToPNG writes and LoadImage reads (8-bit, not interlaced).
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.IO.Hashing;
using System.Text;

namespace UnityEngine
{
    internal static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>colors run row by row from the bottom, as textures keep them; PNG rows run from the top. No colors: a blank image.</summary>
        public static byte[] Encode(int width, int height, Color[] colors)
        {
            var idat = new MemoryStream();
            var row = new byte[1 + width * 4]; // filter 0 (none) at row[0]
            using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true))
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; colors != null && x < width; x++)
                    {
                        Color c = colors[(height - 1 - y) * width + x];
                        float[] ch = { c.r, c.g, c.b, c.a };
                        for (int i = 0; i < 4; i++)
                            row[1 + x * 4 + i] = (byte)Math.Round(Math.Clamp(ch[i], 0f, 1f) * 255f);
                    }
                    z.Write(row);
                }

            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8; // bit depth
            header[9] = 6; // RGBA
            var file = new MemoryStream();
            file.Write(Signature);
            WriteChunk(file, "IHDR", header);
            WriteChunk(file, "IDAT", idat.ToArray());
            WriteChunk(file, "IEND", Array.Empty<byte>());
            return file.ToArray();
        }

        static void WriteChunk(Stream file, string type, byte[] data)
        {
            var length = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(length, data.Length);
            file.Write(length);
            var typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(typeAndData, 0);
            data.CopyTo(typeAndData, 4);
            file.Write(typeAndData);
            var crc = new byte[4];
            BinaryPrimitives.WriteUInt32BigEndian(crc, Crc32.HashToUInt32(typeAndData));
            file.Write(crc);
        }

        public static bool TryDecode(byte[] data, out int width, out int height, out Color[] colors)
        {
            width = height = 0;
            colors = null;
            if (data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(Signature))
                return false;
            int channels = 0;
            var idat = new MemoryStream();
            for (int pos = 8; pos + 8 <= data.Length;)
            {
                int length = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(pos));
                string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                var chunk = data.AsSpan(pos + 8, length);
                if (type == "IHDR")
                {
                    width = BinaryPrimitives.ReadInt32BigEndian(chunk);
                    height = BinaryPrimitives.ReadInt32BigEndian(chunk.Slice(4));
                    channels = chunk[9] switch { 0 => 1, 2 => 3, 6 => 4, _ => 0 };
                    if (chunk[8] != 8 || chunk[12] != 0 || channels == 0)
                        return false;
                }
                else if (type == "IDAT")
                    idat.Write(chunk);
                pos += 12 + length;
            }
            int stride = width * channels;
            var raw = new byte[height * (1 + stride)];
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                z.ReadExactly(raw);

            var pixels = new byte[height * stride];
            for (int y = 0; y < height; y++)
            {
                byte filter = raw[y * (1 + stride)];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? pixels[y * stride + i - channels] : 0;
                    int b = y > 0 ? pixels[(y - 1) * stride + i] : 0;
                    int c = i >= channels && y > 0 ? pixels[(y - 1) * stride + i - channels] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int predictor = filter switch
                    {
                        1 => a,
                        2 => b,
                        3 => (a + b) / 2,
                        4 => pa <= pb && pa <= pc ? a : pb <= pc ? b : c,
                        _ => 0,
                    };
                    pixels[y * stride + i] = (byte)(raw[y * (1 + stride) + 1 + i] + predictor);
                }
            }

            colors = new Color[width * height];
            for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                int at = y * stride + x * channels;
                float r = pixels[at] / 255f;
                colors[(height - 1 - y) * width + x] = channels == 1 ? new Color(r, r, r, 1f)
                    : new Color(r, pixels[at + 1] / 255f, pixels[at + 2] / 255f, channels == 4 ? pixels[at + 3] / 255f : 1f);
            }
            return true;
        }
    }
}
