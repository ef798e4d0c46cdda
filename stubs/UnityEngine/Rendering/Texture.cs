// Stand-in for Unity's textures and sprites: Texture2D keeps real pixels (PNG/JPG through StbImageSharp/StbImageWriteSharp); render targets are blank.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, DefaultHDR = 9 }

    public partial class Texture : Object {
        internal int m_width, m_height;
        public virtual int width { get { return m_width; } set { m_width = value; } }
        public virtual int height { get { return m_height; } set { m_height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public sealed partial class Texture2D : Texture {
        Color[] m_pixels;
        TextureFormat m_format;

        Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) {
            if (width < 0 || height < 0) throw new UnityException("Failed to create texture because of invalid parameters.");
            m_format = textureFormat;
            Allocate(width, height);
        }

        void Allocate(int w, int h) {
            m_width = w; m_height = h;
            m_pixels = new Color[w * h];
        }
        Color[] Pixels => m_pixels ??= new Color[m_width * m_height];

        public override int width { get { return m_width; } set { throw new UnityException("Texture2D.width can't be set: use Reinitialize."); } }
        public override int height { get { return m_height; } set { throw new UnityException("Texture2D.height can't be set: use Reinitialize."); } }

        static Texture2D s_white;
        static Texture2D Filled(ref Texture2D cache, string name, Color c) {
            if (IsNull(cache)) {
                cache = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name };
                for (int i = 0; i < cache.m_pixels.Length; i++) cache.m_pixels[i] = c;
            }
            return cache;
        }
        public static Texture2D whiteTexture => Filled(ref s_white, "UnityWhite", Color.white);

        // Stored the way the format stores it (8 bits per channel for the byte formats).
        Color Store(Color c) {
            switch (m_format) {
                case TextureFormat.RGBAHalf: case TextureFormat.RGBAFloat: case TextureFormat.RFloat: case TextureFormat.RHalf:
                case TextureFormat.RGFloat: case TextureFormat.RGHalf:
                    return c;
                case TextureFormat.RGB24: case TextureFormat.RGB565: case TextureFormat.DXT1: {
                    Color32 q = c; q.a = 255; return q;
                }
                case TextureFormat.Alpha8: {
                    Color32 q = c; return new Color(1f, 1f, 1f, q.a / 255f);
                }
                default: {
                    Color32 q = c; return q;
                }
            }
        }

        int Wrap(int v, int size) {
            if (size <= 0) return 0;
            if (wrapMode == TextureWrapMode.Repeat) { v %= size; return v < 0 ? v + size : v; }
            return v < 0 ? 0 : (v >= size ? size - 1 : v);
        }

        public Color GetPixel(int x, int y) {
            if (m_width == 0 || m_height == 0) return Color.clear;
            return Pixels[Wrap(y, m_height) * m_width + Wrap(x, m_width)];
        }
        /// <summary>
        /// Any mip level is ignored and reads come from the single stored level, while Unity reads
        /// the requested mip; all the mipLevel overloads below act the same way.
        /// </summary>
        public Color GetPixel(int x, int y, int mipLevel) => GetPixel(x, y);
        public void SetPixel(int x, int y, Color color) {
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
            Pixels[y * m_width + x] = Store(color);
        }
        public void SetPixel(int x, int y, Color color, int mipLevel) { SetPixel(x, y, color); }

        public Color[] GetPixels() => (Color[])Pixels.Clone();
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_width || y + blockHeight > m_height)
                throw new ArgumentException("Texture2D.GetPixels: the block is out of the texture's bounds.");
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(Pixels, (y + j) * m_width + x, r, j * blockWidth, blockWidth);
            return r;
        }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, m_width, m_height, colors); }
        public void SetPixels(Color[] colors, int miplevel) { SetPixels(colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < blockWidth * blockHeight || x < 0 || y < 0 || x + blockWidth > m_width || y + blockHeight > m_height)
                throw new ArgumentException("Texture2D.SetPixels: the array or block doesn't match the texture.");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    Pixels[(y + j) * m_width + x + i] = Store(colors[j * blockWidth + i]);
        }
        public Color32[] GetPixels32() => Pixels.Select(c => (Color32)c).ToArray();
        public Color32[] GetPixels32(int miplevel) => GetPixels32();
        public void SetPixels32(Color32[] colors) { SetPixels(colors.Select(c => (Color)c).ToArray()); }
        public void SetPixels32(Color32[] colors, int miplevel) { SetPixels32(colors); }
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors) {
            SetPixels(x, y, blockWidth, blockHeight, colors.Select(c => (Color)c).ToArray());
        }

        /// <summary>
        /// Does nothing: pixels written with SetPixel(s) are readable at once. In Unity, Apply
        /// uploads them to the GPU and makeNoLongerReadable frees the CPU copy.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Reinitialize(int width, int height) { Allocate(width, height); return true; }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) {
            m_format = format; Allocate(width, height); return true;
        }
        public bool Resize(int width, int height) => Reinitialize(width, height);
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) => Reinitialize(width, height, format, hasMipMap);

        // A render gives a blank image: the block read from the active render target is opaque black.
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        /// <summary>
        /// The recalculateMipMaps flag is ignored. Unity copies the pixels of the active
        /// RenderTexture or the screen here instead of writing black.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) {
            int w = (int)source.width, h = (int)source.height;
            Color black = Store(new Color(0f, 0f, 0f, 1f));
            int x0 = Math.Max(destX, 0), x1 = Math.Min(destX + w, m_width);
            for (int y = Math.Max(destY, 0); y < Math.Min(destY + h, m_height); y++)
                if (x1 > x0) Array.Fill(Pixels, black, y * m_width + x0, x1 - x0);
        }

        // PNG/JPG (and the other formats stb reads); Unity's rows go bottom-up, the file's top-down.
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// markNonReadable is ignored, so the texture stays readable, whereas Unity would make it
        /// non-readable after loading.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable) {
            if (data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult img;
            try {
                img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            } catch (Exception) {
                return false;
            }
            if (img == null || img.Data == null) return false;
            bool isPng = data.Length > 4 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G';
            m_format = isPng ? TextureFormat.ARGB32 : TextureFormat.RGB24;
            Allocate(img.Width, img.Height);
            for (int y = 0; y < img.Height; y++) {
                int src = (img.Height - 1 - y) * img.Width * 4;
                for (int x = 0; x < img.Width; x++) {
                    int o = src + x * 4;
                    m_pixels[y * img.Width + x] = new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]);
                }
            }
            return true;
        }

        byte[] TopDownRgba() {
            var bytes = new byte[m_width * m_height * 4];
            for (int y = 0; y < m_height; y++) {
                int dst = (m_height - 1 - y) * m_width * 4;
                for (int x = 0; x < m_width; x++) {
                    Color32 c = Pixels[y * m_width + x];
                    int o = dst + x * 4;
                    bytes[o] = c.r; bytes[o + 1] = c.g; bytes[o + 2] = c.b; bytes[o + 3] = c.a;
                }
            }
            return bytes;
        }
        public byte[] EncodeToPNG() {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(TopDownRgba(), m_width, m_height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }
        public byte[] EncodeToJPG() => EncodeToJPG(75);
        public byte[] EncodeToJPG(int quality) {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(TopDownRgba(), m_width, m_height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
            return ms.ToArray();
        }
    }

    // A render target: its size is kept, its content is blank.
    public partial class RenderTexture : Texture {
        public static RenderTexture active { get; set; }

        RenderTexture() : this(256, 256, 24) { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        /// <summary>
        /// depth and format are dropped, while Unity's RenderTexture keeps them.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_width = width; m_height = height; }

        public bool useMipMap { get; set; }
        public int antiAliasing { get; set; } = 1;

        /// <summary>
        /// Always returns true without allocating anything, where Unity creates the GPU resource.
        /// </summary>
        public bool Create() => true;
        /// <summary>
        /// Does nothing, where Unity frees the GPU resource.
        /// </summary>
        public void Release() { }

        /// <summary>
        /// Always builds a new texture, while Unity hands out pooled textures and reuses ones that
        /// have been released.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default) =>
            new RenderTexture(width, height, depthBuffer, format);
        /// <summary>
        /// Does nothing, while Unity returns the texture to its pool.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public sealed partial class Cubemap : Texture {
        Cubemap() : this(1, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// format and mipChain are ignored.
        /// </summary>
        public Cubemap(int width, TextureFormat format, bool mipChain) { m_width = width; m_height = width; }
    }

    public sealed partial class Sprite : Object {
        // A blank sprite (an unset reference, a missing asset) shows a blank 4x4 texture.
        Sprite() {
            texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            rect = new Rect(0f, 0f, 4f, 4f);
            pivot = new Vector2(2f, 2f);
        }

        Sprite(int created) { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }        // in pixels, from the rect's bottom-left
        float pixelsPerUnit = 100f;
        public Bounds bounds {
            get {
                Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                Vector3 center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
            if (IsNull(texture)) return null;
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height) {
                Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            return new Sprite(0) {
                texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit <= 0 ? 100f : pixelsPerUnit,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
            };
        }
    }

}
