// Stand-in for the Unity engine's textures and sprites: pixels held in memory, PNG/JPG read and written for real (through StbImageSharp).
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14, RGBAHalf = 17, RGBAFloat = 20 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] _pixels;
        private int _w, _h;

        public TextureFormat format { get; private set; }
        /// <summary>
        /// Always true here, unlike Unity, where a texture made non-readable by Apply or imported
        /// without read access reports false.
        /// </summary>
        public bool isReadable => true;
        /// <summary>
        /// Always 1 whatever mipChain the constructor got, while Unity gives a texture built with a
        /// mip chain several levels.
        /// </summary>
        public int mipmapCount => 1;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Init(width, height, textureFormat); }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { Init(width, height, textureFormat); }
        private Texture2D() { Init(2, 2, TextureFormat.RGBA32); }

        private void Init(int w, int h, TextureFormat f)
        {
            _w = Math.Max(1, w);
            _h = Math.Max(1, h);
            format = f;
            _pixels = new Color32[_w * _h];
        }

        public override int width { get => _w; set { } }
        public override int height { get => _h; set { } }

        public bool Reinitialize(int w, int h) { Init(w, h, format); return true; }
        public bool Reinitialize(int w, int h, TextureFormat f, bool hasMipMap) { Init(w, h, f); return true; }
        public bool Resize(int w, int h) => Reinitialize(w, h);

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge, while Unity wraps or clamps
        /// them according to wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, _h - 1) * _w + Mathf.Clamp(x, 0, _w - 1)];
        public void SetPixel(int x, int y, Color c)
        {
            if (x < 0 || y < 0 || x >= _w || y >= _h) return;
            _pixels[y * _w + x] = c;
        }

        public Color[] GetPixels()
        {
            var r = new Color[_pixels.Length];
            for (int i = 0; i < r.Length; i++) r[i] = _pixels[i];
            return r;
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < _pixels.Length && i < colors.Length; i++) _pixels[i] = colors[i];
        }

        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        public void SetPixels32(Color32[] colors) => Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length));

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Copies from the active render target; the renderer is not rebuilt, so the target is blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, false);

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var src = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            for (int x = 0; x < (int)source.width; x++)
                SetPixel(destX + x, destY + y, src != null ? src.blank : Color.black);
        }

        /// <summary>Decodes PNG or JPG bytes; rows are kept bottom-up as the engine holds them.</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { Init(8, 8, TextureFormat.RGBA32); return false; }
            Init(img.Width, img.Height, TextureFormat.RGBA32);
            for (int y = 0; y < _h; y++)
            for (int x = 0; x < _w; x++)
            {
                int s = ((_h - 1 - y) * _w + x) * 4;
                _pixels[y * _w + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
            }
            return true;
        }

        private byte[] TopDownRgba()
        {
            var bytes = new byte[_w * _h * 4];
            for (int y = 0; y < _h; y++)
            for (int x = 0; x < _w; x++)
            {
                var c = _pixels[y * _w + x];
                int d = ((_h - 1 - y) * _w + x) * 4;
                bytes[d] = c.r; bytes[d + 1] = c.g; bytes[d + 2] = c.b; bytes[d + 3] = c.a;
            }
            return bytes;
        }

        public byte[] EncodeToPNG()
        {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(TopDownRgba(), _w, _h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        public byte[] EncodeToJPG() => EncodeToJPG(75);

        public byte[] EncodeToJPG(int quality)
        {
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(TopDownRgba(), _w, _h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
            return ms.ToArray();
        }

        /// <summary>
        /// Each read builds a new 4x4 white texture, whereas Unity hands back one shared texture.
        /// </summary>
        public static Texture2D whiteTexture
        {
            get
            {
                var t = new Texture2D(4, 4);
                var px = new Color32[16];
                for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 255, 255, 255);
                t.SetPixels32(px);
                return t;
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        /// <summary>
        /// The box is always centred on zero, while Unity shifts the sprite's bounds by its pivot.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, DefaultHDR = 9 }

    public class RenderTexture : Texture
    {
        internal Color blank = Color.black;
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }

        public bool Create() => true;
        public void Release() { }
        /// <summary>
        /// Always true, and Release changes nothing, while in Unity IsCreated is false before
        /// Create and after Release.
        /// </summary>
        public bool IsCreated() => true;

        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary does nothing, whereas Unity reuses
        /// textures from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }
}
