// Stand-in for UnityEngine.Texture, Texture2D, ImageConversion, Sprite and RenderTexture: sizes and encoded bytes; no pixels.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum RenderTextureFormat
    {
        Default = 7,
        DefaultHDR = 9
    }

    public abstract class Texture : Object
    {
        [SerializeField] protected int m_Width;
        [SerializeField] protected int m_Height;

        public int width => m_Width;
        public int height => m_Height;
    }

    public sealed class Texture2D : Texture
    {
        [SerializeField] internal byte[] encoded;

        private Texture2D()
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The format and mip chain are ignored and no pixel memory is allocated, unlike Unity.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
        }

        internal void Load(int width, int height, byte[] bytes)
        {
            m_Width = width;
            m_Height = height;
            encoded = bytes;
        }
    }

    /// <summary>
    /// LoadImage reads the size from a PNG or JPEG header and keeps the file. EncodeToPNG / EncodeToJPG give the loaded
    /// file back when it has that format, else a blank image of the texture's size (transparent PNG, mid-grey JPEG).
    /// </summary>
    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>
        /// markNonReadable is ignored here; in Unity it drops the readable copy of the pixels.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (data != null && IsPng(data) && data.Length >= 24)
            {
                tex.Load(ReadBigEndian(data, 16, 4), ReadBigEndian(data, 20, 4), (byte[])data.Clone());
                return true;
            }

            if (data != null && TryReadJpegSize(data, out int width, out int height))
            {
                tex.Load(width, height, (byte[])data.Clone());
                return true;
            }

            // As Unity: an unreadable image leaves an 8 x 8 placeholder.
            tex.Load(8, 8, null);
            return false;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            return tex.encoded != null && IsPng(tex.encoded) ? (byte[])tex.encoded.Clone() : BlankPng(tex.width, tex.height);
        }

        /// <summary>
        /// quality is ignored here, unlike Unity, which encodes at that quality.
        /// </summary>
        public static byte[] EncodeToJPG(this Texture2D tex, int quality = 75)
        {
            return tex.encoded != null && !IsPng(tex.encoded) ? (byte[])tex.encoded.Clone() : BlankJpeg(tex.width, tex.height);
        }

        private static bool IsPng(byte[] data)
        {
            if (data.Length < PngSignature.Length)
            {
                return false;
            }

            for (int i = 0; i < PngSignature.Length; i++)
            {
                if (data[i] != PngSignature[i])
                {
                    return false;
                }
            }

            return true;
        }

        private static int ReadBigEndian(byte[] data, int offset, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }

            return value;
        }

        /// <summary>The size from the first start-of-frame segment (SOF0..SOF15 but DHT, JPG and DAC).</summary>
        private static bool TryReadJpegSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
            {
                return false;
            }

            int i = 2;
            while (i + 8 < data.Length && data[i] == 0xFF)
            {
                byte marker = data[i + 1];
                if (marker == 0xFF)
                {
                    i++;
                    continue;
                }

                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = ReadBigEndian(data, i + 5, 2);
                    width = ReadBigEndian(data, i + 7, 2);
                    return width > 0 && height > 0;
                }

                i += 2 + ReadBigEndian(data, i + 2, 2);
            }

            return false;
        }

        private static byte[] BlankPng(int width, int height)
        {
            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8;
            header[9] = 6;

            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + 4 * width];
                for (int y = 0; y < height; y++)
                {
                    zlib.Write(row, 0, row.Length);
                }
            }

            var png = new MemoryStream();
            png.Write(PngSignature, 0, PngSignature.Length);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var chunk = new byte[12 + data.Length];
            WriteBigEndian(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                chunk[4 + i] = (byte)type[i];
            }

            Array.Copy(data, 0, chunk, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= chunk[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }

            WriteBigEndian(chunk, 8 + data.Length, (int)~crc);
            stream.Write(chunk, 0, chunk.Length);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, int value)
        {
            for (int i = 0; i < 4; i++)
            {
                buffer[offset + i] = (byte)(value >> (24 - 8 * i));
            }
        }

        /// <summary>
        /// A baseline greyscale JPEG whose 8 x 8 blocks are all flat mid-grey: each block is the one-bit DC code for "no
        /// change" and the one-bit AC code for "end of block", with tables that hold just those codes.
        /// </summary>
        private static byte[] BlankJpeg(int width, int height)
        {
            var jpeg = new MemoryStream();
            var quantization = new byte[69];
            quantization[0] = 0xFF;
            quantization[1] = 0xDB;
            quantization[3] = 67;
            for (int i = 5; i < quantization.Length; i++)
            {
                quantization[i] = 1;
            }

            jpeg.Write(new byte[] { 0xFF, 0xD8 }, 0, 2);
            jpeg.Write(quantization, 0, quantization.Length);
            jpeg.Write(new byte[] { 0xFF, 0xC0, 0, 11, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 1, 1, 0x11, 0 }, 0, 13);
            var tables = new byte[40];
            tables[0] = 0xFF;
            tables[1] = 0xC4;
            tables[3] = 38;
            tables[5] = 1;
            tables[22] = 0x10;
            tables[23] = 1;
            jpeg.Write(tables, 0, tables.Length);
            jpeg.Write(new byte[] { 0xFF, 0xDA, 0, 8, 1, 1, 0, 0, 63, 0 }, 0, 10);

            int blocks = ((width + 7) / 8) * ((height + 7) / 8);
            int bits = blocks * 2;
            var scan = new byte[(bits + 7) / 8];
            if (bits % 8 != 0)
            {
                scan[scan.Length - 1] = (byte)(0xFF >> (bits % 8));
            }

            jpeg.Write(scan, 0, scan.Length);
            jpeg.Write(new byte[] { 0xFF, 0xD9 }, 0, 2);
            return jpeg.ToArray();
        }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;

        private Sprite()
        {
        }

        public Texture2D texture => m_Texture;

        /// <summary>Null (with an error, as Unity) when the rect is not inside the texture.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null)
            {
                throw new ArgumentNullException(nameof(texture));
            }

            if (rect.x < 0f || rect.y < 0f || rect.x + rect.width > texture.width || rect.y + rect.height > texture.height)
            {
                Debug.LogError("Could not create sprite: the rect is outside the texture.");
                return null;
            }

            // pivot and pixelsPerUnit are not kept, unlike Unity's Sprite.
            return new Sprite { m_Texture = texture };
        }
    }

    public class RenderTexture : Texture
    {
        [SerializeField] private RenderTextureFormat m_Format = RenderTextureFormat.Default;

        private RenderTexture()
        {
        }

        /// <summary>
        /// depth is ignored and there is no depth buffer, unlike Unity.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
        }

        public RenderTextureFormat format { get => m_Format; set => m_Format = value; }

        /// <summary>Nothing to free: there is no GPU copy.</summary>
        public void Release()
        {
        }
    }
}
