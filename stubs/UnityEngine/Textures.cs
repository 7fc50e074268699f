// Stand-in for the Unity engine's textures, sprites, shaders and materials (UnityEngine):
// Texture2D keeps real pixels; Shader and Material are property stores. Nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, RGBA4444 = 13, BGRA32 = 14 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color32[] m_pixels;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored and only one level of pixels is kept, unlike Unity, which builds a
        /// mipmap chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) {
            base.width = width;
            base.height = height;
            this.format = format;
            m_pixels = new Color32[width * height];
        }

        /// <summary>
        /// Each read builds a new 4x4 white texture, so two reads never give the same object; in
        /// Unity this is one shared built-in texture.
        /// </summary>
        public static Texture2D whiteTexture {
            get {
                var t = new Texture2D(4, 4);
                for (int i = 0; i < t.m_pixels.Length; i++) t.m_pixels[i] = new Color32(255, 255, 255, 255);
                return t;
            }
        }

        // Rows run bottom to top, as in Unity; coordinates outside clamp to the edge.
        int Index(int x, int y) => Mathf.Clamp(x, 0, width - 1) + Mathf.Clamp(y, 0, height - 1) * width;

        public Color GetPixel(int x, int y) => m_pixels[Index(x, y)];
        // Bilinear between the four texel centres around the point; u and v run 0..1.
        public Color GetPixelBilinear(float u, float v) {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            var bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            var top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }
        // Raw bytes in the texture's own format, rows bottom to top.
        public void LoadRawTextureData(byte[] data) {
            for (int i = 0; i < m_pixels.Length; i++) {
                switch (format) {
                    case TextureFormat.RGBA32: m_pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]); break;
                    case TextureFormat.ARGB32: m_pixels[i] = new Color32(data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3], data[i * 4]); break;
                    case TextureFormat.BGRA32: m_pixels[i] = new Color32(data[i * 4 + 2], data[i * 4 + 1], data[i * 4], data[i * 4 + 3]); break;
                    case TextureFormat.RGB24: m_pixels[i] = new Color32(data[i * 3], data[i * 3 + 1], data[i * 3 + 2], 255); break;
                    case TextureFormat.Alpha8: m_pixels[i] = new Color32(255, 255, 255, data[i]); break;
                    default: {
                        // 16-bit formats, little-endian.
                        int w = data[i * 2] | data[i * 2 + 1] << 8;
                        if (format == TextureFormat.RGB565)
                            m_pixels[i] = new Color32((byte)((w >> 11) * 255 / 31), (byte)((w >> 5 & 63) * 255 / 63), (byte)((w & 31) * 255 / 31), 255);
                        else {
                            int n0 = w >> 12, n1 = w >> 8 & 15, n2 = w >> 4 & 15, n3 = w & 15;
                            m_pixels[i] = format == TextureFormat.RGBA4444
                                ? new Color32((byte)(n0 * 17), (byte)(n1 * 17), (byte)(n2 * 17), (byte)(n3 * 17))
                                : new Color32((byte)(n1 * 17), (byte)(n2 * 17), (byte)(n3 * 17), (byte)(n0 * 17));
                        }
                        break;
                    }
                }
            }
        }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[x + y * width] = c; }
        public Color32[] GetPixels32() => (Color32[])m_pixels.Clone();
        public Color[] GetPixels() => Array.ConvertAll(m_pixels, c => (Color)c);
        public void SetPixels32(Color32[] colors) {
            if (colors.Length != m_pixels.Length) throw new ArgumentException("Texture2D.SetPixels32: size of data to be filled was larger than the size of data available");
            Array.Copy(colors, m_pixels, colors.Length);
        }
        public void SetPixels(Color[] colors) {
            if (colors.Length != m_pixels.Length) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of data available");
            for (int i = 0; i < colors.Length; i++) m_pixels[i] = colors[i];
        }
        public void Reinitialize(int width, int height) {
            base.width = width;
            base.height = height;
            m_pixels = new Color32[width * height];
        }
        // There is no renderer: the screen reads back in the main camera's background colour.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) => ReadPixels(source, destX, destY);
        public void ReadPixels(Rect source, int destX, int destY) {
            var cam = Camera.main;
            Color32 c = cam != null ? (Color)cam.backgroundColor : Color.black;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, c);
        }
        // The rows run top to bottom in the file.
        public byte[] EncodeToPNG() {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) {
                    var c = m_pixels[x + (height - 1 - y) * width];
                    int i = (x + y * width) * 4;
                    data[i] = c.r; data[i + 1] = c.g; data[i + 2] = c.b; data[i + 3] = c.a;
                }
            using (var stream = new System.IO.MemoryStream()) {
                new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }
        /// <summary>
        /// Both overloads do nothing here: the pixel array is already the only copy, whereas Unity
        /// uploads the pixels to the GPU on Apply.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Depth and format are dropped; only the size is kept, unlike Unity, which keeps both.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { base.width = width; base.height = height; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
        // As in Unity, the rect must lie inside the texture.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) {
            if (rect.xMin < 0 || rect.yMin < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
                throw new ArgumentException("Could not create sprite " + rect + " from a " + texture.width + "x" + texture.height + " texture.");
            // The range check matches Unity, but the returned sprite keeps no texture, rect, pivot
            // or pixels-per-unit, which Unity's Sprite exposes.
            return new Sprite();
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        // Every shader name is taken to be in the build.
        public static Shader Find(string name) {
            if (string.IsNullOrEmpty(name)) return null;
            if (!s_shaders.TryGetValue(name, out var s) || !s) s_shaders[name] = s = new Shader { name = name };
            return s;
        }

        /// <summary>Values every material sees unless it sets its own.</summary>
        public static readonly PropertyStore globals = new PropertyStore();
        public static void SetGlobalColor(string name, Color value) => globals.SetColor(name, value);
        public static void SetGlobalTexture(string name, Texture value) => globals.SetTexture(name, value);

        public static int PropertyToID(string name) {
            if (!s_ids.TryGetValue(name, out var id)) s_ids[name] = id = s_ids.Count + 1;
            return id;
        }
    }

    // Values by property id, as a material or a property block keeps them.
    public class PropertyStore
    {
        internal readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

        T Get<T>(int id, T fallback) => m_values.TryGetValue(id, out var v) && v is T t ? t : fallback;

        public float GetFloat(int id) => Get(id, 0f);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public void SetFloat(int id, float value) => m_values[id] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public int GetInt(int id) => (int)GetFloat(id);
        public void SetInt(int id, int value) => SetFloat(id, value);
        public Vector4 GetVector(int id) => Get(id, Vector4.zero);
        public void SetVector(int id, Vector4 value) => m_values[id] = value;
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public Color GetColor(int id) => GetVector(id);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetColor(int id, Color value) => SetVector(id, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Texture GetTexture(int id) => Get<Texture>(id, null);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public void SetTexture(int id, Texture value) => m_values[id] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
    }

    public sealed class MaterialPropertyBlock
    {
        readonly PropertyStore m_store = new PropertyStore();
        public float GetFloat(int id) => m_store.GetFloat(id);
        public void SetFloat(int id, float value) => m_store.SetFloat(id, value);
        public Vector4 GetVector(int id) => m_store.GetVector(id);
        public void SetVector(int id, Vector4 value) => m_store.SetVector(id, value);
        public void SetColor(int id, Color value) => m_store.SetColor(id, value);
        public Texture GetTexture(int id) => m_store.GetTexture(id);
        public void SetTexture(int id, Texture value) => m_store.SetTexture(id, value);
    }

    public class Material : Object
    {
        readonly PropertyStore m_store = new PropertyStore();
        readonly HashSet<string> m_keywords = new HashSet<string>();

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.m_store.m_values) m_store.m_values[p.Key] = p.Value;
            m_keywords.UnionWith(source.m_keywords);
        }

        /// <summary>
        /// True only after a value has been set on this material or copied into it; Unity answers
        /// from the properties its shader declares.
        /// </summary>
        public bool HasProperty(int id) => m_store.m_values.ContainsKey(id);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public float GetFloat(int id) => m_store.GetFloat(id);
        public float GetFloat(string name) => m_store.GetFloat(name);
        public void SetFloat(int id, float value) => m_store.SetFloat(id, value);
        public void SetFloat(string name, float value) => m_store.SetFloat(name, value);
        public int GetInt(int id) => m_store.GetInt(id);
        public void SetInt(int id, int value) => m_store.SetInt(id, value);
        public Vector4 GetVector(int id) => m_store.GetVector(id);
        public void SetVector(int id, Vector4 value) => m_store.SetVector(id, value);
        public void SetVector(string name, Vector4 value) => m_store.SetVector(name, value);
        public Color GetColor(int id) => m_store.GetColor(id);
        public Color GetColor(string name) => m_store.GetColor(name);
        public void SetColor(int id, Color value) => m_store.SetColor(id, value);
        public void SetColor(string name, Color value) => m_store.SetColor(name, value);
        public Texture GetTexture(int id) => m_store.GetTexture(id);
        public Texture GetTexture(string name) => m_store.GetTexture(name);
        public void SetTexture(int id, Texture value) => m_store.SetTexture(id, value);
        public void SetTexture(string name, Texture value) => m_store.SetTexture(name, value);

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public int renderQueue { get; set; } = 2000;

        public void CopyPropertiesFromMaterial(Material source) {
            shader = source.shader;
            renderQueue = source.renderQueue;
            foreach (var p in source.m_store.m_values) m_store.m_values[p.Key] = p.Value;
            m_keywords.Clear();
            m_keywords.UnionWith(source.m_keywords);
        }
        public void EnableKeyword(string keyword) => m_keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_keywords.Remove(keyword);
        /// <summary>
        /// Always succeeds and draws nothing, whereas Unity activates the pass for rendering and
        /// can return false.
        /// </summary>
        public bool SetPass(int pass) => true;
    }
}
