// Stand-in for the engine's asset types (UnityEngine.Texture, Texture2D, RenderTexture, Sprite,
// Material, Shader, TextAsset, ScriptableObject, AssetBundle, MaterialPropertyBlock): they keep what
// is set on them; art is blank (textures hold transparent pixels unless an image was loaded; a
// bundle's bytes are its name as text).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        Default = 7
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum ScaleMode
    {
        StretchToFill = 0,
        ScaleAndCrop = 1,
        ScaleToFit = 2
    }

    public class Texture : Object
    {
        static long nextNativeId = 1;
        /// <summary>
        /// Each texture takes the next counter value as its native pointer, and that value refers
        /// to no graphics resource. Unity gives the graphics API's handle.
        /// </summary>
        readonly IntPtr nativePtr = new IntPtr(nextNativeId++);

        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public IntPtr GetNativeTexturePtr()
        {
            return nativePtr;
        }
    }

    public sealed class Texture2D : Texture
    {
        Color32[] pixels;
        byte[] encoded;
        static Texture2D white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
            pixels = new Color32[Math.Max(0, width * height)];
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                    for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = new Color32(255, 255, 255, 255);
                }
                return white;
            }
        }

        // Reads the size of a PNG or JPEG image; the pixels stay blank.
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            // markNonReadable is ignored here. In Unity, passing true leaves the pixels unreadable
            // from script after loading.
            int w, h;
            if (!ImageSize(data, out w, out h)) return false;
            width = w;
            height = h;
            format = TextureFormat.RGBA32;
            pixels = new Color32[w * h];
            encoded = data;
            return true;
        }

        public bool LoadImage(byte[] data)
        {
            return LoadImage(data, false);
        }

        static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return w > 0 && h > 0;
            }
            if (d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    int len = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (d[i + 5] << 8) | d[i + 6];
                        w = (d[i + 7] << 8) | d[i + 8];
                        return w > 0 && h > 0;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        // Copies from the screen / active render target: nothing is drawn, so the area stays blank.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            encoded = null;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int px = destX + x, py = destY + y;
                    if (px >= 0 && py >= 0 && px < width && py < height) pixels[py * width + px] = new Color32(0, 0, 0, 0);
                }
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            ReadPixels(source, destX, destY);
        }

        /// <summary>
        /// Nothing is uploaded here, and the pixels stay as they were set. In Unity, Apply copies
        /// pixel changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        // No JPEG encoder here: the same image as PNG.
        public byte[] EncodeToJPG(int quality)
        {
            return EncodeToPNG();
        }

        public byte[] EncodeToPNG()
        {
            // Bytes that LoadImage took from a PNG come back unchanged. Unity instead encodes the
            // texture's current pixels. Any other texture is encoded from its blank pixels.
            if (encoded != null && encoded.Length > 8 && encoded[0] == 0x89) return (byte[])encoded.Clone();
            return Png.Encode(width, height, pixels);
        }
    }

    // Writes RGBA pixels as a PNG file.
    internal static class Png
    {
        static uint[] crcTable;

        static uint Crc(byte[] data, int start, int count)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    crcTable[n] = c;
                }
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = start; i < start + count; i++) crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        static void Chunk(Stream s, string type, byte[] body)
        {
            byte[] len = { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length };
            s.Write(len, 0, 4);
            byte[] tb = new byte[4 + body.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(tb, 0);
            body.CopyTo(tb, 4);
            s.Write(tb, 0, tb.Length);
            uint crc = Crc(tb, 0, tb.Length);
            byte[] cb = { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
            s.Write(cb, 0, 4);
        }

        internal static byte[] Encode(int width, int height, Color32[] pixels)
        {
            width = Math.Max(1, width);
            height = Math.Max(1, height);
            MemoryStream ms = new MemoryStream();
            ms.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
            byte[] ihdr = new byte[13];
            ihdr[0] = (byte)(width >> 24); ihdr[1] = (byte)(width >> 16); ihdr[2] = (byte)(width >> 8); ihdr[3] = (byte)width;
            ihdr[4] = (byte)(height >> 24); ihdr[5] = (byte)(height >> 16); ihdr[6] = (byte)(height >> 8); ihdr[7] = (byte)height;
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(ms, "IHDR", ihdr);
            MemoryStream raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    int i = y * width + x;
                    Color32 c = pixels != null && i < pixels.Length ? pixels[i] : new Color32(0, 0, 0, 0);
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Fastest, true))
                raw.WriteTo(zs);
            Chunk(ms, "IDAT", z.ToArray());
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int antiAliasing { get; set; } = 1;
        public bool autoGenerateMips { get; set; } = true;

        internal int depth { get; set; }
        internal RenderTextureFormat format { get; set; }

        public static RenderTexture active { get; set; }

        public void DiscardContents()
        {
        }

        public static RenderTexture GetTemporary(int width, int height)
        {
            return GetTemporary(width, height, 0, RenderTextureFormat.Default);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            RenderTexture t = pool.FirstOrDefault(r => r.width == width && r.height == height && r.depth == depthBuffer && r.format == format);
            if (t != null)
            {
                pool.Remove(t);
                return t;
            }
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !pool.Contains(temp)) pool.Add(temp);
        }
    }

    // A picture cut from a texture; pixels per unit 100, as the engine's default.
    public sealed class Sprite : Object
    {
        internal Sprite(Texture2D texture, Rect rect)
        {
            this.texture = texture;
            this.rect = rect;
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>A sprite of the texture's rect; the pivot only matters to drawing.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite(texture, rect);
        }

        public Bounds bounds
        {
            // The centre is always the origin, whatever pivot was given to Create, whereas Unity
            // offsets the bounds by the pivot. A 200 by 100 rect gives a size of 2 by 1 units.
            get { return new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0.2f)); }
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            Shader s;
            // An unknown name gives a new empty shader, which is cached for later calls. Unity
            // returns null for a shader it cannot find.
            if (!shaders.TryGetValue(name, out s))
            {
                s = new Shader();
                s.name = name;
                shaders[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            mainTexture = source.mainTexture;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get; set; }

        // The standard texture and colour properties, and the ones set on this material.
        public bool HasProperty(string name)
        {
            return name == "_MainTex" || name == "_Color" || floats.ContainsKey(name) || colors.ContainsKey(name);
        }

        public Color color
        {
            get { Color c; return colors.TryGetValue("_Color", out c) ? c : Color.white; }
            set { colors["_Color"] = value; }
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            floats.Clear();
            colors.Clear();
            foreach (var kv in other.floats) floats[kv.Key] = kv.Value;
            foreach (var kv in other.colors) colors[kv.Key] = kv.Value;
        }

        public float GetFloat(string name)
        {
            float f;
            return floats.TryGetValue(name, out f) ? f : 0f;
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }
    }

    public class ScriptableObject : Object
    {
        internal static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
            ObjectCloner.FillSerializedDefaults(o, 0);
            SceneRegistry.LooseObjects.Add(o);
            ScriptMessage(o, "Awake");
            ScriptMessage(o, "OnEnable");
            return o;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        static void ScriptMessage(ScriptableObject o, string name)
        {
            for (Type t = o.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try
                {
                    m.Invoke(o, null);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
                return;
            }
        }
    }

    // A bundle of assets. A blank bundle's bytes are its name as text (an engine's bundle carries
    // its name in its data), whether loaded from a file or from memory; its assets are blank
    // placeholders.
    public class AssetBundle : Object
    {
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            byte[] data = File.Exists(path) ? File.ReadAllBytes(path) : null;
            return new AssetBundleCreateRequest(data == null ? null : FromBytes(data));
        }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            return new AssetBundleCreateRequest(binary == null ? null : FromBytes(binary));
        }

        static AssetBundle FromBytes(byte[] data)
        {
            AssetBundle b = new AssetBundle();
            b.name = Encoding.UTF8.GetString(data);
            return b;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle)
        {
            assetBundle = bundle;
            // The request is done as soon as it is made. Unity loads the bundle over later frames.
            Finish();
        }

        public AssetBundle assetBundle { get; private set; }
    }
}
