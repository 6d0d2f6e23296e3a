// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture (with RenderTextureFormat, RenderTextureReadWrite),
// Graphics and Sprite (Unity engine): nothing is drawn, art is blank. A texture knows its size (LoadImage reads it
// from a PNG or JPEG header) and encodes to a real, blank PNG image of that size.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        Texture2D() : this(64, 64) { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public bool LoadImage(byte[] data)
        {
            // Any non-empty bytes give true here, even when no PNG or JPEG header is found and the
            // size stays as it was. Unity decodes the pixels and returns false for data it cannot
            // load.
            if (data == null || data.Length == 0) return false;
            if (ImageSize.Read(data, out int w, out int h))
            {
                width = w;
                height = h;
            }
            return true;
        }

        /// <summary>
        /// Apply and ReadPixels do nothing here. In Unity, ReadPixels copies pixels from the active
        /// render target and Apply uploads them to the GPU.
        /// </summary>
        public void Apply() { }

        public void ReadPixels(Rect source, int destX, int destY) { }

        /// <summary>A blank image of the texture's size (PNG-encoded; nothing reads the pixels).</summary>
        public byte[] EncodeToJPG() { return ImageSize.BlankPng(width, height); }
    }

    public enum RenderTextureFormat { Default }

    public enum RenderTextureReadWrite { Linear }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        /// <summary>
        /// Each call makes a new texture and ignores the depth, format and color-space arguments,
        /// where Unity reuses textures from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            return new RenderTexture { width = width, height = height };
        }

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Blit copies nothing, and setting RenderTexture.active changes no render target; in Unity
        /// both affect what is drawn.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public class Sprite : Object
    {
        Sprite() : this(new Texture2D(64, 64), new Rect(0, 0, 64, 64)) { }

        Sprite(Texture2D texture, Rect rect)
        {
            this.texture = texture;
            this.rect = rect;
        }

        public Texture2D texture { get; }
        public Rect rect { get; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite(texture, rect) { name = texture != null ? texture.name : "" };
        }
    }

    // reads an image's size from its header and writes blank PNG images
    internal static class ImageSize
    {
        internal static bool Read(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G' && Encoding.ASCII.GetString(d, 12, 4) == "IHDR")
            {
                width = BigEndian(d, 16, 4);
                height = BigEndian(d, 20, 4);
                return width > 0 && height > 0;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int i = 2;
            while (i + 3 < d.Length)
            {
                if (d[i] != 0xFF) { i++; continue; }
                int marker = d[i + 1];
                if (marker == 0xFF) { i++; continue; }
                if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8)) { i += 2; continue; }
                if (marker == 0xD9 || marker == 0xDA) return false;
                bool sof = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (sof && i + 8 < d.Length)
                {
                    height = BigEndian(d, i + 5, 2);
                    width = BigEndian(d, i + 7, 2);
                    return width > 0 && height > 0;
                }
                i += 2 + BigEndian(d, i + 2, 2);
            }
            return false;
        }

        static int BigEndian(byte[] d, int at, int count)
        {
            int v = 0;
            for (int k = 0; k < count; k++) v = (v << 8) | d[at + k];
            return v;
        }

        internal static byte[] BlankPng(int width, int height)
        {
            width = Math.Max(1, width);
            height = Math.Max(1, height);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new MemoryStream();
            WriteBigEndian(header, (uint)width);
            WriteBigEndian(header, (uint)height);
            header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5); // 8-bit RGB, no interlace
            Chunk(png, "IHDR", header.ToArray());
            // zlib stream: header, deflated rows (a filter byte and black RGB pixels each), Adler-32 of the raw rows
            var idat = new MemoryStream();
            idat.WriteByte(0x78);
            idat.WriteByte(0x9C);
            var row = new byte[1 + width * 3];
            uint a = 1, b = 0;
            using (var deflate = new DeflateStream(idat, CompressionMode.Compress, true))
                for (int y = 0; y < height; y++)
                {
                    deflate.Write(row, 0, row.Length);
                    for (int k = 0; k < row.Length; k++)
                    {
                        a = (a + row[k]) % 65521;
                        b = (b + a) % 65521;
                    }
                }
            WriteBigEndian(idat, (b << 16) | a);
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            WriteBigEndian(s, (uint)data.Length);
            var typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            WriteBigEndian(s, Crc(Crc(0xFFFFFFFF, typeBytes), data) ^ 0xFFFFFFFF);
        }

        static uint Crc(uint crc, byte[] data)
        {
            foreach (byte x in data)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }

        static void WriteBigEndian(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24));
            s.WriteByte((byte)(v >> 16));
            s.WriteByte((byte)(v >> 8));
            s.WriteByte((byte)v);
        }
    }
}
