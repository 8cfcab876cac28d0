// Stands in for UnityEngine rendering types: Shader, Material, MaterialPropertyBlock, Texture,
// Texture2D, RenderTexture, Sprite, ScreenCapture, Light, LensFlare, RenderSettings, Gizmos, and
// UnityEngine.Rendering's CommandBuffer/CameraEvent. Plain holders: nothing is drawn; values set
// are stored and read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();

        private Shader(string name) { this.name = name; }

        /// <summary>One shader object per name, made on first request.</summary>
        public static Shader Find(string name)
        {
            // Unlike Unity, whose Shader.Find gives null for a shader it cannot find, this stub
            // makes and caches a shader for any non-null name, so a lookup by an unknown name
            // never fails.
            if (name == null) return null;
            Shader s;
            if (!byName.TryGetValue(name, out s) || s == null)
            {
                s = new Shader(name);
                byName[name] = s;
            }
            return s;
        }

        /// <summary>
        /// Unity hands out IDs from its own property table; this stub returns the string's hash
        /// code instead, and 0 for null.
        /// </summary>
        public static int PropertyToID(string name) { return name == null ? 0 : name.GetHashCode(); }
    }

    public class Material : Object
    {
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        // Instantiate(material): the copy gets its own property tables.
        internal override Object CloneAsset()
        {
            Material m = (Material)base.CloneAsset();
            m.floats = new Dictionary<string, float>(floats);
            m.colors = new Dictionary<string, Color>(colors);
            m.textures = new Dictionary<string, Texture>(textures);
            return m;
        }

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            if (source == null) return;
            shader = source.shader;
            name = source.name;
            foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
            foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetFloat(string name, float value) { floats[name] = value; }
        /// <summary>
        /// Reads only values set on this material, so an unset name gives 0 here, whereas Unity
        /// falls back to the default value the shader declares.
        /// </summary>
        public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }
        public void SetInt(string name, int value) { floats[name] = value; }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { Color v; return colors.TryGetValue(name, out v) ? v : Color.white; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { Texture v; return textures.TryGetValue(name, out v) ? v : null; }
        /// <summary>
        /// True only for names stored on this material through the setters, the copy constructor or
        /// a clone; Unity asks the shader instead, so a property the shader declares but nobody has
        /// set reads false here.
        /// </summary>
        public bool HasProperty(string name) { return floats.ContainsKey(name) || colors.ContainsKey(name) || textures.ContainsKey(name); }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public bool isEmpty { get { return floats.Count == 0 && colors.Count == 0; } }

        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { Color v; return colors.TryGetValue(name, out v) ? v : default(Color); }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { float v; return floats.TryGetValue(name, out v) ? v : 0f; }
        public void Clear() { floats.Clear(); colors.Clear(); }

        internal void copyFrom(MaterialPropertyBlock other)
        {
            Clear();
            foreach (var kv in other.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in other.colors) colors[kv.Key] = kv.Value;
        }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>Holds a pixel array; ReadPixels copies nothing (there is no screen) and leaves black pixels.</summary>
    public sealed class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // mipChain is ignored: no mip levels are kept, and every format stores the same 32-bit
            // pixel array.
            format = textureFormat;
            resize(width, height);
        }

        public TextureFormat format { get; private set; }

        private void resize(int w, int h)
        {
            base.width = Math.Max(0, w);
            base.height = Math.Max(0, h);
            pixels = new Color32[base.width * base.height];
        }

        public override int width { get { return base.width; } set { } }
        public override int height { get { return base.height; } set { } }

        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public Color GetPixel(int x, int y)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return Color.clear;
            Color32 c = pixels[y * width + x];
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels[y * width + x] = new Color32(
                (byte)Mathf.Clamp(Mathf.RoundToInt(color.r * 255f), 0, 255),
                (byte)Mathf.Clamp(Mathf.RoundToInt(color.g * 255f), 0, 255),
                (byte)Mathf.Clamp(Mathf.RoundToInt(color.b * 255f), 0, 255),
                (byte)Mathf.Clamp(Mathf.RoundToInt(color.a * 255f), 0, 255));
        }

        /// <summary>A real PNG (8-bit RGBA) of the stored pixels.</summary>
        public byte[] EncodeToPNG()
        {
            return Png.encode(width, height, pixels);
        }

        /// <summary>Reads the size from a PNG header; the pixels are not decoded (left black).</summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (!Png.readSize(data, out w, out h)) return false;
            resize(w, h);
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        /// <summary>The texture rendering currently goes to (null = the screen).</summary>
        public static RenderTexture active { get; set; }

        /// <summary>
        /// A new render texture reports true here before Create is ever called, because released
        /// starts false; in Unity, IsCreated stays false until the texture is created or first
        /// used.
        /// </summary>
        public bool IsCreated() { return !released; }
        public bool Create() { released = false; return true; }
        public void Release() { released = true; }
        private bool released;
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get
            {
                float ppu = pixelsPerUnit != 0f ? pixelsPerUnit : 100f;
                Vector3 size = new Vector3(rect.width / ppu, rect.height / ppu, 0f);
                Vector3 center = new Vector3((rect.width * 0.5f - pivot.x) / ppu, (rect.height * 0.5f - pivot.y) / ppu, 0f);
                return new Bounds(center, size);
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        /// <summary>pivot is given relative to rect (0..1), as in the engine; the property holds it in pixels.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) return null;
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnit = pixelsPerUnit;
            s.name = texture.name;
            return s;
        }
    }

    /// <summary>Writes a PNG of the screen size (black: nothing is rendered).</summary>
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            CaptureScreenshot(filename, 1);
        }

        public static void CaptureScreenshot(string filename, int superSize)
        {
            // Unity writes the screenshot after the current frame has been rendered; this stub
            // writes the file at once, before the call returns. The image is black and sized to
            // the screen times superSize, with superSize below 1 counting as 1; for example, an
            // 800x600 screen with superSize 2 gives a 1600x1200 PNG.
            if (string.IsNullOrEmpty(filename)) return;
            int s = Math.Max(1, superSize);
            int w = Math.Max(1, Screen.width) * s, h = Math.Max(1, Screen.height) * s;
            try
            {
                string dir = Path.GetDirectoryName(Path.GetFullPath(filename));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllBytes(filename, Png.encode(w, h, new Color32[w * h]));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public sealed class LensFlare : Behaviour
    {
        public float brightness { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public float fadeSpeed { get; set; } = 3f;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    /// <summary>Editor drawing: does nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawMesh(Mesh mesh, Vector3 position) { }
    }

    /// <summary>Minimal PNG writer (RGBA, no filtering) and header reader.</summary>
    internal static class Png
    {
        private static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] crcTable;

        internal static byte[] encode(int width, int height, Color32[] pixels)
        {
            width = Math.Max(1, width);
            height = Math.Max(1, height);
            byte[] raw = new byte[(width * 4 + 1) * height];
            int k = 0;
            // PNG rows run top to bottom; texture rows bottom to top.
            for (int y = height - 1; y >= 0; y--)
            {
                raw[k++] = 0;
                for (int x = 0; x < width; x++)
                {
                    int i = y * width + x;
                    Color32 c = pixels != null && i < pixels.Length ? pixels[i] : new Color32(0, 0, 0, 255);
                    raw[k++] = c.r; raw[k++] = c.g; raw[k++] = c.b; raw[k++] = c.a;
                }
            }
            byte[] compressed;
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Fastest, true)) z.Write(raw, 0, raw.Length);
                compressed = ms.ToArray();
            }
            using (MemoryStream png = new MemoryStream())
            {
                png.Write(signature, 0, signature.Length);
                byte[] ihdr = new byte[13];
                putInt(ihdr, 0, width);
                putInt(ihdr, 4, height);
                ihdr[8] = 8;   // bit depth
                ihdr[9] = 6;   // RGBA
                chunk(png, "IHDR", ihdr);
                chunk(png, "IDAT", compressed);
                chunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        internal static bool readSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < 8; i++) if (data[i] != signature[i]) return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return width > 0 && height > 0;
        }

        private static void putInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        private static void chunk(Stream s, string type, byte[] data)
        {
            byte[] len = new byte[4];
            putInt(len, 0, data.Length);
            s.Write(len, 0, 4);
            byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            crc = update(crc, t);
            crc = update(crc, data);
            crc ^= 0xFFFFFFFFu;
            byte[] c = new byte[4];
            putInt(c, 0, (int)crc);
            s.Write(c, 0, 4);
        }

        private static uint update(uint crc, byte[] data)
        {
            if (crcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                crcTable = table;
            }
            for (int i = 0; i < data.Length; i++) crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeDepthTexture = 0,
        AfterDepthTexture = 1,
        BeforeForwardOpaque = 4,
        AfterForwardOpaque = 5,
        BeforeImageEffects = 18,
        AfterImageEffects = 12,
        AfterEverything = 13
    }

    /// <summary>Records nothing: there is no renderer.</summary>
    public class CommandBuffer : IDisposable
    {
        public string name { get; set; } = "";
        public int sizeInBytes { get { return 0; } }

        public void DrawRenderer(Renderer renderer, Material material) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass) { }
        public void Clear() { }
        public void Release() { }
        public void Dispose() { }
    }
}
