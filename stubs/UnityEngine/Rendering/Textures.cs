// Stand-in for Unity's textures: they hold their size and pixels in memory and draw nothing.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, ARGB32 = 5 }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public enum FilterMode { Point = 0, Bilinear = 1 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        protected int m_width, m_height;

        protected Texture() { }

        public int width { get { return m_width; } }
        public int height { get { return m_height; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        RenderTexture() : this(256, 256, 0) { }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.ARGB32) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_width = width;
            m_height = height;
        }

        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }

        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary keeps nothing, while Unity hands back
        /// released temporaries of a matching size from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
        public static void ReleaseTemporary(RenderTexture temp) { }

        public void DiscardContents() { }
        public void Release() { }
    }

    public class Texture2D : Texture
    {
        Color[] m_pixels;
        int m_pixelsOwner;   // instance id of the texture that owns m_pixels; a copy made by Instantiate takes its own
        byte[] m_image;      // bytes given to LoadImage that could not be decoded, handed back by EncodeToPNG

        Texture2D() : this(2, 2) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

        /// <summary>
        /// The format and mipmap arguments are ignored, so every texture keeps full colours with
        /// alpha in one level, while in Unity an RGB24 texture reads back alpha 1 whatever was set.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { Allocate(width, height); }

        void Allocate(int w, int h)
        {
            m_width = Math.Max(w, 1);
            m_height = Math.Max(h, 1);
            m_pixels = new Color[m_width * m_height];
            m_pixelsOwner = GetInstanceID();
        }

        Color[] Pixels(bool write)
        {
            if (m_pixelsOwner != GetInstanceID()) { m_pixels = (Color[])m_pixels.Clone(); m_pixelsOwner = GetInstanceID(); }
            if (write) m_image = null;
            return m_pixels;
        }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % m_width) + m_width) % m_width;
                y = ((y % m_height) + m_height) % m_height;
            }
            else
            {
                x = Math.Clamp(x, 0, m_width - 1);
                y = Math.Clamp(y, 0, m_height - 1);
            }
            return y * m_width + x;
        }

        public Color GetPixel(int x, int y) { return Pixels(false)[Index(x, y)]; }

        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * m_width - 0.5f, fy = v * m_height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel)
        {
            // The mip level is ignored, since there are no mipmaps here, so the block always comes
            // from the full-size pixels, while Unity reads it from the level asked for.
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    block[j * blockWidth + i] = GetPixel(x + i, y + j);
            return block;
        }

        public Color32[] GetPixels32(int miplevel)
        {
            // The mip level is ignored in the same way: the full-size pixels are returned.
            Color[] p = Pixels(false);
            Color32[] result = new Color32[p.Length];
            for (int i = 0; i < p.Length; i++) result[i] = p[i];
            return result;
        }

        // A whole-texture array of the wrong length fills what fits instead of failing.
        public void SetPixels(Color[] colors)
        {
            Color[] p = Pixels(true);
            Array.Copy(colors, p, Math.Min(colors.Length, p.Length));
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel)
        {
            Color[] p = Pixels(true);
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int px = x + i, py = y + j;
                    if (px >= 0 && px < m_width && py >= 0 && py < m_height) p[py * m_width + px] = colors[j * blockWidth + i];
                }
        }

        public void SetPixels32(Color32[] colors)
        {
            Color[] p = Pixels(true);
            for (int i = 0; i < Math.Min(colors.Length, p.Length); i++) p[i] = colors[i];
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        // Nothing is rendered, so there is nothing to read back: the pixels stay as they are.
        public void ReadPixels(Rect source, int destX, int destY) { }

        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            m_image = null;
            return true;
        }

        public byte[] EncodeToPNG()
        {
            if (m_image != null) return (byte[])m_image.Clone();
            Color[] p = Pixels(false);
            byte[] raw = new byte[m_height * (1 + m_width * 4)];
            int k = 0;
            for (int y = m_height - 1; y >= 0; y--)   // PNG rows go top down, Unity's rows bottom up
            {
                raw[k++] = 0;
                for (int x = 0; x < m_width; x++)
                {
                    Color32 c = p[y * m_width + x];
                    raw[k++] = c.r; raw[k++] = c.g; raw[k++] = c.b; raw[k++] = c.a;
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            WriteInt(header, 0, m_width);
            WriteInt(header, 4, m_height);
            header[8] = 8;   // bit depth
            header[9] = 6;   // RGBA
            Png.WriteChunk(png, "IHDR", header);
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Fastest, true)) zs.Write(raw);
            Png.WriteChunk(png, "IDAT", z.ToArray());
            Png.WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Keeps the bytes; an 8-bit RGB or RGBA PNG is decoded into the pixels, other data keeps the size.
        public bool LoadImage(byte[] data)
        {
            if (data == null) return false;
            int w, h;
            Color[] decoded = Png.Decode(data, out w, out h);
            if (decoded != null)
            {
                Allocate(w, h);
                m_pixels = decoded;
                m_image = null;
            }
            else
            {
                if (w > 0 && h > 0) Allocate(w, h);
                m_image = (byte[])data.Clone();
            }
            // True even when nothing was decoded, such as for a JPEG, which is kept only as bytes,
            // while Unity returns false for data it cannot load.
            return true;
        }

        static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }
    }

    static class Png
    {
        static readonly uint[] s_crc = MakeTable();

        static uint[] MakeTable()
        {
            uint[] t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }

        public static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] head = { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length,
                            (byte)type[0], (byte)type[1], (byte)type[2], (byte)type[3] };
            s.Write(head);
            s.Write(data);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8; i++) crc = s_crc[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
            foreach (byte b in data) crc = s_crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            crc ^= 0xFFFFFFFFu;
            s.Write(new byte[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc });
        }

        static int ReadInt(byte[] b, int at) { return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3]; }

        // Returns null for anything but a non-interlaced 8-bit RGB/RGBA PNG.
        public static Color[] Decode(byte[] data, out int width, out int height)
        {
            width = height = 0;
            try
            {
                if (data.Length < 33 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return null;
                int colorType = 0, pos = 8;
                MemoryStream idat = new MemoryStream();
                while (pos + 8 <= data.Length)
                {
                    int len = ReadInt(data, pos);
                    string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                    if (type == "IHDR")
                    {
                        width = ReadInt(data, pos + 8);
                        height = ReadInt(data, pos + 12);
                        colorType = data[pos + 17];
                        if (data[pos + 16] != 8 || (colorType != 2 && colorType != 6) || data[pos + 20] != 0) return null;
                    }
                    else if (type == "IDAT") idat.Write(data, pos + 8, len);
                    else if (type == "IEND") break;
                    pos += 12 + len;
                }
                int bpp = colorType == 6 ? 4 : 3, stride = width * bpp;
                MemoryStream rawStream = new MemoryStream();
                idat.Position = 0;
                using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(rawStream);
                byte[] raw = rawStream.ToArray();
                byte[] prev = new byte[stride], cur = new byte[stride];
                Color[] pixels = new Color[width * height];
                for (int row = 0; row < height; row++)
                {
                    int filter = raw[row * (stride + 1)];
                    Array.Copy(raw, row * (stride + 1) + 1, cur, 0, stride);
                    for (int i = 0; i < stride; i++)
                    {
                        int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                        int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                        cur[i] = (byte)(cur[i] + add);
                    }
                    int y = height - 1 - row;
                    for (int x = 0; x < width; x++)
                    {
                        int o = x * bpp;
                        pixels[y * width + x] = new Color32(cur[o], cur[o + 1], cur[o + 2], bpp == 4 ? cur[o + 3] : (byte)255);
                    }
                    byte[] t = prev; prev = cur; cur = t;
                }
                return pixels;
            }
            catch (Exception)
            {
                return null;
            }
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }
}
