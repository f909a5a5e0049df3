// Stand-in for the Unity engine: meshes, renderers, materials, cameras, textures (with real PNG
// encoding), the screen, the application and PlayerPrefs. No renderer is rebuilt: a camera's
// Render fills its target with the background colour.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch,
        English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian = 18,
        Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish,
        Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai,
        Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public enum RenderTextureFormat { ARGB32 }

    public enum TextureFormat { RGB24 = 3, ARGB32 = 5 }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Color color = Color.white;

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            foreach (var pair in source.floats) floats[pair.Key] = pair.Value;
        }

        public void SetFloat(string property, float value) => floats[property] = value;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
        }

        public void SetVertices(List<Vector3> list) => vertices = list.ToArray();
        /// <summary>
        /// The submesh index is ignored, so every call replaces the one triangle list, unlike
        /// Unity, which sets only the given submesh.
        /// </summary>
        public void SetTriangles(List<int> list, int submesh) => triangles = list.ToArray();
        /// <summary>
        /// Does nothing in this stub, whereas Unity recomputes the normals from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh _mesh;

        public Mesh mesh { get => _mesh; set => _mesh = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] private Material _sharedMaterial;
        [SerializeField] private bool _enabled = true;
        private Material _instance;

        public bool enabled { get => _enabled; set => _enabled = value; }

        public Material sharedMaterial
        {
            get => _sharedMaterial;
            set
            {
                _sharedMaterial = value;
                if (value != _instance) _instance = null;
            }
        }

        /// <summary>A copy of sharedMaterial of this renderer's own, made on first use.</summary>
        public Material material
        {
            get
            {
                if (_instance == null && _sharedMaterial != null)
                {
                    _instance = new Material(_sharedMaterial) { name = _sharedMaterial.name + " (Instance)" };
                    _sharedMaterial = _instance;
                }
                return _instance;
            }
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class RenderTexture : Object
    {
        public static RenderTexture active;

        public readonly int width, height;
        internal readonly Color[] pixels;

        /// <summary>
        /// Depth and format are ignored: every texture is one Color per pixel.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
    }

    public class Texture2D : Object
    {
        public readonly int width, height;
        private readonly Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>Copies a rect of the active render texture to destX, destY.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active ?? throw new UnityException("ReadPixels needs an active RenderTexture");
            for (var y = 0; y < (int)source.height; y++)
                for (var x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < rt.width && sy < rt.height && dx < width && dy < height)
                        pixels[dy * width + dx] = rt.pixels[sy * rt.width + sx];
                }
        }

        /// <summary>
        /// Does nothing in this stub, whereas Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps) { }

        /// <summary>An 8-bit RGBA PNG of the pixels, top row first.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new byte[height * (width * 4 + 1)];
            var i = 0;
            for (var y = height - 1; y >= 0; y--)
            {
                raw[i++] = 0;
                for (var x = 0; x < width; x++)
                {
                    var c = pixels[y * width + x];
                    raw[i++] = ToByte(c.r);
                    raw[i++] = ToByte(c.g);
                    raw[i++] = ToByte(c.b);
                    raw[i++] = ToByte(c.a);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            var data = new MemoryStream();
            using (var z = new ZLibStream(data, CompressionLevel.Fastest, true)) z.Write(raw);
            Chunk(png, "IDAT", data.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255);

        private static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteInt(head, 0, data.Length);
            for (var i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head);
            s.Write(data);
            var crc = 0xFFFFFFFFu;
            foreach (var b in new ArraySegment<byte>(head, 4, 4)) crc = Crc(crc, b);
            foreach (var b in data) crc = Crc(crc, b);
            var tail = new byte[4];
            WriteInt(tail, 0, (int)(crc ^ 0xFFFFFFFFu));
            s.Write(tail);
        }

        private static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            return crc;
        }
    }

    public class Camera : Behaviour
    {
        private static Camera main_;

        [SerializeField] private float _fieldOfView = 60f;
        public float fieldOfView { get => _fieldOfView; set => _fieldOfView = value; }
        public int cullingMask = -1;
        public Color backgroundColor = new Color(0, 0, 0, 1);
        public RenderTexture targetTexture;

        /// <summary>The first living camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                if (main_ != null) return main_;
                foreach (var go in Host.Objects)
                {
                    var cam = go.GetComponent<Camera>();
                    if (cam != null && go.tag == "MainCamera") return main_ = cam;
                }
                return null;
            }
        }

        internal static void ResetMain() => main_ = null;

        /// <summary>Fills the target texture with the background colour; nothing is drawn.</summary>
        public void Render()
        {
            if (targetTexture == null) return;
            for (var i = 0; i < targetTexture.pixels.Length; i++) targetTexture.pixels[i] = backgroundColor;
        }
    }

    public static class Screen
    {
        public static int DefaultWidth = 1080, DefaultHeight = 1920;

        public static int width { get; private set; } = DefaultWidth;
        public static int height { get; private set; } = DefaultHeight;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            Host.Print($"screen: resolution {width}x{height}");
        }

        /// <summary>Host: the device's screen changes size (a rotation or a window resize).</summary>
        public static void Resize(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        internal static void Reset() => Resize(DefaultWidth, DefaultHeight);
    }

    public static class Application
    {
        public static RuntimePlatform platform => Host.Platform;
        public static SystemLanguage systemLanguage => Host.Language;
        public static string persistentDataPath => Host.DataPath;
        public static int targetFrameRate { get; set; } = -1;
        public static bool isShowingSplashScreen => Time.frameCount < 2;

        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>
        /// Only records and prints the URL, whereas Unity opens it.
        /// </summary>
        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Host.Print("url: " + url);
        }
    }

    /// <summary>Kept in playerprefs.json in persistentDataPath, written by Save.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        internal static void Load()
        {
            values = File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                : new Dictionary<string, JsonElement>();
        }

        public static bool HasKey(string key) => values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) =>
            values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;

        public static string GetString(string key, string defaultValue = "") =>
            values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;

        public static void SetInt(string key, int value) => values[key] = JsonSerializer.SerializeToElement(value);
        public static void SetString(string key, string value) => values[key] = JsonSerializer.SerializeToElement(value);

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }
    }
}
