// Stand-in for Unity's textures: Texture, Texture2D (pixels stored, PNG encode/decode), RenderTexture, Sprite.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Textures keep their pixels as a Color array in memory, and ImageCodec turns that array into
    /// PNG bytes and back. RenderTexture adds a static pool of reusable temporaries and a static
    /// active target, which Graphics and ReadPixels read from.
    /// </summary>
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, BGRA32 = 20, RGB111110Float = 22 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public TextureWrapMode wrapModeU { get => wrapMode; set => wrapMode = value; }
        public TextureWrapMode wrapModeV { get => wrapMode; set => wrapMode = value; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public virtual int mipmapCount => 1;
        /// <summary>
        /// This is always true here, unlike Unity, where a texture imported without read/write
        /// access reports false.
        /// </summary>
        public virtual bool isReadable => true;
        public TextureDimension dimension { get; set; } = TextureDimension.Tex2D;
        public Vector2 texelSize => new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f);
        public GraphicsFormat graphicsFormat { get; set; } = GraphicsFormat.R8G8B8A8_UNorm;

        // Pixel storage shared by Texture2D and RenderTexture, row-major from the bottom row.
        internal Color[] m_Pixels;

        internal Color[] Pixels
        {
            get
            {
                int n = Math.Max(0, m_Width) * Math.Max(0, m_Height);
                if (m_Pixels == null || m_Pixels.Length != n) m_Pixels = new Color[n];
                return m_Pixels;
            }
        }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        private readonly bool mipChain;
        public override int mipmapCount => mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(m_Width, m_Height)), 2)) : 1;
        public bool alphaIsTransparency { get; set; }

        public static Texture2D whiteTexture => Solid(new Color(1f, 1f, 1f, 1f));
        public static Texture2D blackTexture => Solid(new Color(0f, 0f, 0f, 1f));
        public static Texture2D grayTexture => Solid(new Color(0.5f, 0.5f, 0.5f, 1f));
        public static Texture2D normalTexture => Solid(new Color(0.5f, 0.5f, 1f, 0.5f));

        private static Texture2D Solid(Color c)
        {
            var t = new Texture2D(4, 4);
            var p = t.Pixels;
            for (int i = 0; i < p.Length; i++) p[i] = c;
            return t;
        }

        private Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// The linear flag is ignored here, whereas in Unity it makes the texture sample without
        /// sRGB conversion.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = width; m_Height = height; format = textureFormat; this.mipChain = mipChain;
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width <= 0 || m_Height <= 0) return default;
            x = Wrap(x, m_Width); y = Wrap(y, m_Height);
            return Pixels[y * m_Width + x];
        }

        private int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp) return v < 0 ? 0 : (v >= size ? size - 1 : v);
            v %= size;
            return v < 0 ? v + size : v;
        }

        /// <summary>Bilinear sample at normalized coordinates.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = GetPixel(x0, y0), b = GetPixel(x0 + 1, y0), c = GetPixel(x0, y0 + 1), d = GetPixel(x0 + 1, y0 + 1);
            return Mix(Mix(a, b, tx), Mix(c, d, tx), ty);
        }

        private static Color Mix(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels[y * m_Width + x] = color;
        }

        public Color[] GetPixels() => (Color[])Pixels.Clone();
        /// <summary>
        /// The mip level is ignored and the full-size pixels are returned, whereas Unity returns
        /// that mip's pixels; SetPixels with a mip level likewise writes only the base level.
        /// </summary>
        public Color[] GetPixels(int miplevel) => GetPixels();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = Pixels[(y + j) * m_Width + x + i];
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            var p = Pixels;
            if (colors.Length < p.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, p, p.Length);
        }

        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            var p = Pixels;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    p[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// All Apply overloads are empty because the pixels live only in the array, so nothing is
        /// uploaded and no mipmaps are built. makeNoLongerReadable also does not drop the pixels,
        /// as it does in Unity.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Changes the size and clears the pixels (as Unity does).</summary>
        public bool Resize(int width, int height) { m_Width = width; m_Height = height; m_Pixels = null; return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(width, height); }
        public bool Reinitialize(int width, int height) => Resize(width, height);
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) => Resize(width, height, format, hasMipMap);

        /// <summary>Copies from RenderTexture.active (or nothing if none) into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, false);

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var rt = RenderTexture.active;
            if (rt == null) return;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            var src = rt.Pixels;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int x = sx + i, y = sy + j;
                    if (x < 0 || y < 0 || x >= rt.width || y >= rt.height) continue;
                    SetPixel(destX + i, destY + j, src[y * rt.width + x]);
                }
        }

        /// <summary>
        /// The result always has four bytes per pixel in RGBA order whatever format says, whereas
        /// Unity returns the data in the texture's own format; LoadRawTextureData reads this same
        /// layout.
        /// </summary>
        public byte[] GetRawTextureData()
        {
            var p = Pixels;
            var bytes = new byte[p.Length * 4];
            for (int i = 0; i < p.Length; i++)
            {
                bytes[i * 4] = ImageCodec.ToByte(p[i].r); bytes[i * 4 + 1] = ImageCodec.ToByte(p[i].g);
                bytes[i * 4 + 2] = ImageCodec.ToByte(p[i].b); bytes[i * 4 + 3] = ImageCodec.ToByte(p[i].a);
            }
            return bytes;
        }

        public void LoadRawTextureData(byte[] data)
        {
            var p = Pixels;
            for (int i = 0; i < p.Length && i * 4 + 3 < data.Length; i++)
                p[i] = new Color(data[i * 4] / 255f, data[i * 4 + 1] / 255f, data[i * 4 + 2] / 255f, data[i * 4 + 3] / 255f);
        }

        public byte[] EncodeToPNG() => ImageCodec.EncodePng(this);
        /// <summary>No JPEG encoder here: writes PNG bytes, which LoadImage reads back.</summary>
        public byte[] EncodeToJPG() => ImageCodec.EncodePng(this);
        public byte[] EncodeToJPG(int quality) => ImageCodec.EncodePng(this);
        /// <summary>
        /// This also writes PNG here, whereas Unity writes TGA data.
        /// </summary>
        public byte[] EncodeToTGA() => ImageCodec.EncodePng(this);

        /// <summary>Reads PNG data (8-bit gray/RGB/RGBA, non-interlaced) and resizes to the image.</summary>
        public bool LoadImage(byte[] data) => ImageCodec.DecodePng(this, data);
        /// <summary>
        /// markNonReadable is ignored here, whereas in Unity true discards the readable pixel copy
        /// after loading.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable) => LoadImage(data);

        internal void SetSize(int w, int h) { m_Width = w; m_Height = h; m_Pixels = null; }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodeToPNG();
        public static byte[] EncodeToJPG(this Texture2D tex) => tex.EncodeToJPG();
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) => tex.EncodeToJPG();
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadImage(data);
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data);
    }

    /// <summary>Minimal PNG writer/reader (RGBA8, zlib via System.IO.Compression).</summary>
    internal static class ImageCodec
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] crcTable;

        internal static byte ToByte(float v) => (byte)(v <= 0f ? 0 : v >= 1f ? 255 : (int)Math.Round(v * 255f));

        internal static byte[] EncodePng(Texture tex)
        {
            int w = tex.width, h = tex.height;
            var p = tex.Pixels;
            var raw = new byte[(w * 4 + 1) * h];
            int o = 0;
            // PNG rows go top to bottom; Unity pixels go bottom to top.
            for (int y = h - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++)
                {
                    var c = p[y * w + x];
                    raw[o++] = ToByte(c.r); raw[o++] = ToByte(c.g); raw[o++] = ToByte(c.b); raw[o++] = ToByte(c.a);
                }
            }
            byte[] compressed;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Fastest, true)) z.Write(raw, 0, raw.Length);
                compressed = ms.ToArray();
            }
            using (var outp = new MemoryStream())
            {
                outp.Write(Signature, 0, Signature.Length);
                var ihdr = new byte[13];
                WriteBE(ihdr, 0, (uint)w); WriteBE(ihdr, 4, (uint)h);
                ihdr[8] = 8; ihdr[9] = 6; // 8-bit RGBA
                WriteChunk(outp, "IHDR", ihdr);
                WriteChunk(outp, "IDAT", compressed);
                WriteChunk(outp, "IEND", new byte[0]);
                return outp.ToArray();
            }
        }

        internal static bool DecodePng(Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;
            int pos = 8, w = 0, h = 0, depth = 0, type = 0, interlace = 0;
            var idat = new MemoryStream();
            byte[] palette = null;
            while (pos + 8 <= data.Length)
            {
                int len = (int)ReadBE(data, pos);
                string kind = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int start = pos + 8;
                if (start + len > data.Length) return false;
                if (kind == "IHDR")
                {
                    w = (int)ReadBE(data, start); h = (int)ReadBE(data, start + 4);
                    depth = data[start + 8]; type = data[start + 9]; interlace = data[start + 12];
                }
                else if (kind == "PLTE") { palette = new byte[len]; Array.Copy(data, start, palette, 0, len); }
                else if (kind == "IDAT") idat.Write(data, start, len);
                else if (kind == "IEND") break;
                pos = start + len + 4;
            }
            if (w <= 0 || h <= 0 || depth != 8 || interlace != 0) return false;
            int channels = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : type == 6 ? 4 : 0;
            if (channels == 0) return false;
            byte[] raw;
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            using (var ms = new MemoryStream()) { z.CopyTo(ms); raw = ms.ToArray(); }
            int stride = w * channels;
            if (raw.Length < (stride + 1) * h) return false;
            var prev = new byte[stride];
            var cur = new byte[stride];
            tex.SetSize(w, h);
            var p = tex.Pixels;
            for (int row = 0; row < h; row++)
            {
                int f = raw[row * (stride + 1)];
                Array.Copy(raw, row * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int add = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? Paeth(a, b, c) : 0;
                    cur[i] = (byte)(cur[i] + add);
                }
                int y = h - 1 - row;
                for (int x = 0; x < w; x++)
                {
                    int k = x * channels;
                    Color col;
                    switch (type)
                    {
                        case 0: col = new Color(cur[k] / 255f, cur[k] / 255f, cur[k] / 255f, 1f); break;
                        case 4: col = new Color(cur[k] / 255f, cur[k] / 255f, cur[k] / 255f, cur[k + 1] / 255f); break;
                        case 2: col = new Color(cur[k] / 255f, cur[k + 1] / 255f, cur[k + 2] / 255f, 1f); break;
                        case 3:
                            int pi = cur[k] * 3;
                            col = palette != null && pi + 2 < palette.Length ? new Color(palette[pi] / 255f, palette[pi + 1] / 255f, palette[pi + 2] / 255f, 1f) : new Color(0f, 0f, 0f, 1f);
                            break;
                        default: col = new Color(cur[k] / 255f, cur[k + 1] / 255f, cur[k + 2] / 255f, cur[k + 3] / 255f); break;
                    }
                    p[y * w + x] = col;
                }
                var t = prev; prev = cur; cur = t;
            }
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        private static void WriteBE(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        private static uint ReadBE(byte[] b, int o) => ((uint)b[o] << 24) | ((uint)b[o + 1] << 16) | ((uint)b[o + 2] << 8) | b[o + 3];

        private static void WriteChunk(Stream s, string kind, byte[] payload)
        {
            var head = new byte[8];
            WriteBE(head, 0, (uint)payload.Length);
            var k = System.Text.Encoding.ASCII.GetBytes(kind);
            Array.Copy(k, 0, head, 4, 4);
            s.Write(head, 0, 8);
            s.Write(payload, 0, payload.Length);
            uint crc = Crc(k, 0xffffffffu);
            crc = Crc(payload, crc) ^ 0xffffffffu;
            var c = new byte[4];
            WriteBE(c, 0, crc);
            s.Write(c, 0, 4);
        }

        private static uint Crc(byte[] data, uint crc)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xedb88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                crcTable = t;
            }
            foreach (var b in data) crc = crcTable[(crc ^ b) & 0xff] ^ (crc >> 8);
            return crc;
        }
    }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int msaaSamples { get; set; }
        public int volumeDepth { get; set; }
        public int depthBufferBits { get; set; }
        public GraphicsFormat graphicsFormat { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public TextureDimension dimension { get; set; }
        public bool sRGB { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool enableRandomWrite { get; set; }

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat = RenderTextureFormat.Default, int depthBufferBits = 0)
        {
            this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits;
            msaaSamples = 1; volumeDepth = 1; graphicsFormat = GraphicsFormat.R8G8B8A8_UNorm; dimension = TextureDimension.Tex2D;
            sRGB = false; useMipMap = false; autoGenerateMips = true; enableRandomWrite = false;
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> temporaryPool = new List<RenderTexture>();
        public static RenderTexture active { get; set; }

        private bool created;
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; } = RenderTextureFormat.Default;
        public int antiAliasing { get; set; } = 1;
        public int volumeDepth { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }
        public bool sRGB { get; set; }
        internal bool isTemporaryInUse;

        private RenderTexture() { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width; m_Height = height; this.depth = depth; this.format = format;
        }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format)
        {
            sRGB = readWrite == RenderTextureReadWrite.sRGB;
        }
        public RenderTexture(int width, int height, int depth, GraphicsFormat format) : this(width, height, depth) { graphicsFormat = format; }
        public RenderTexture(RenderTextureDescriptor desc) { descriptor = desc; }
        public RenderTexture(RenderTexture other) : this(other.descriptor) { }

        public RenderTextureDescriptor descriptor
        {
            get => new RenderTextureDescriptor(m_Width, m_Height, format, depth)
            {
                msaaSamples = antiAliasing, volumeDepth = volumeDepth, graphicsFormat = graphicsFormat, dimension = dimension,
                sRGB = sRGB, useMipMap = useMipMap, autoGenerateMips = autoGenerateMips, enableRandomWrite = enableRandomWrite
            };
            set
            {
                m_Width = value.width; m_Height = value.height; format = value.colorFormat; depth = value.depthBufferBits;
                antiAliasing = Math.Max(1, value.msaaSamples); volumeDepth = value.volumeDepth; graphicsFormat = value.graphicsFormat;
                dimension = value.dimension; sRGB = value.sRGB; useMipMap = value.useMipMap; autoGenerateMips = value.autoGenerateMips;
                enableRandomWrite = value.enableRandomWrite;
            }
        }

        public bool Create() { created = true; return true; }
        public void Release() { created = false; m_Pixels = null; }
        public bool IsCreated() => created;
        public void DiscardContents() { }
        public void MarkRestoreExpected() { }
        public void GenerateMips() { }

        public static RenderTexture GetTemporary(int width, int height) => GetTemporary(width, height, 0, RenderTextureFormat.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            lock (temporaryPool)
            {
                foreach (var rt in temporaryPool)
                    if (!rt.isTemporaryInUse && rt.width == width && rt.height == height && rt.depth == depthBuffer && rt.format == format)
                    {
                        rt.isTemporaryInUse = true;
                        return rt;
                    }
                var n = new RenderTexture(width, height, depthBuffer, format) { isTemporaryInUse = true };
                n.Create();
                temporaryPool.Add(n);
                return n;
            }
        }

        public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
        {
            var rt = GetTemporary(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat);
            rt.descriptor = desc;
            return rt;
        }

        /// <summary>
        /// Released temporaries stay in the pool for reuse indefinitely, whereas Unity destroys
        /// temporaries left unused for a few frames.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null) return;
            lock (temporaryPool) temp.isTemporaryInUse = false;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(
            new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, new Vector4(0f, 0f, 0f, 0f));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, new Vector4(0f, 0f, 0f, 0f));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, new Vector4(0f, 0f, 0f, 0f));

        /// <summary>pivot is normalized (0..1) as in Unity; the stored pivot is in pixels.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            // extrude and meshType never reach the Sprite, unlike Unity, which uses them to build
            // the sprite mesh.
            if (texture == null) return null;
            return new Sprite
            {
                texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, border = border,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                name = texture.name
            };
        }
    }
}
