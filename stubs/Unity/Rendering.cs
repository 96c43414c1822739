// Stand-in for part of the Unity engine: rendering data (graphics device, shaders, materials,
// meshes, textures with readable pixels, render textures and Blit, sprites, renderers, lights,
// cameras). Not the engine rebuilt: only the members the plug-in and the game stand-in call. It
// keeps data only and draws nothing: a camera's Render clears its target at most, so an icon
// rendered here is blank (the placeholder art).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        OpenGL2,
        Direct3D9,
        Direct3D11,
        PlayStation3,
        Null,
        Xbox360,
        OpenGLES2,
        OpenGLES3,
        PlayStationVita,
        PlayStation4,
        XboxOne,
        Metal,
        OpenGLCore,
        Direct3D12,
        Switch,
        Vulkan,
        XboxOneD3D12,
        GameCoreXboxOne,
        GameCoreXboxSeries,
        PlayStation5,
        WebGPU
    }

    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

namespace UnityEngine
{
    public static class SystemInfo
    {
        private static GraphicsDeviceType _device = GraphicsDeviceType.Vulkan;

        /// <summary>A real device (Vulkan) unless the stand-in world set Null, as on a dedicated server.</summary>
        public static GraphicsDeviceType graphicsDeviceType => _device;

        /// <summary>Stand-in only: the device the world runs with (Null for a dedicated server).</summary>
        public static void SetGraphicsDevice(GraphicsDeviceType device) => _device = device;

        public static string graphicsDeviceName => _device == GraphicsDeviceType.Null ? "Null Device" : "Stand-in GPU";
        public static int graphicsMemorySize => _device == GraphicsDeviceType.Null ? 0 : 4096;
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => 16384;
        public static string deviceUniqueIdentifier => "stand-in-device";
        public static string deviceName => Environment.MachineName;
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444,
        RGB24,
        RGBA32,
        ARGB32,
        RGB565 = 7,
        R16 = 9,
        DXT1,
        DXT5 = 12,
        RGBA4444,
        BGRA32,
        RHalf,
        RGHalf,
        RGBAHalf,
        RFloat,
        RGFloat,
        RGBAFloat
    }

    public enum RenderTextureFormat
    {
        ARGB32,
        Depth,
        ARGBHalf,
        Shadowmap,
        RGB565,
        ARGB4444,
        ARGB1555,
        Default,
        ARGB2101010,
        DefaultHDR,
        ARGB64,
        ARGBFloat,
        RGFloat,
        RGHalf,
        RFloat,
        RHalf,
        R8
    }

    public enum RenderTextureReadWrite
    {
        Default,
        Linear,
        sRGB
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum LightType
    {
        Spot,
        Directional,
        Point,
        Area,
        Disc
    }

    public enum LightShadows
    {
        None,
        Hard,
        Soft
    }

    public enum LightRenderMode
    {
        Auto,
        ForcePixel,
        ForceVertex
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static readonly List<string> IdNames = new List<string>();

        private Shader() { }

        /// <summary>A shader by name (every name is found; the same name gives the same shader).</summary>
        public static Shader Find(string name)
        {
            lock (Shaders)
            {
                if (!Shaders.TryGetValue(name ?? "", out Shader shader) || shader == null)
                {
                    shader = new Shader { name = name ?? "" };
                    Shaders[name ?? ""] = shader;
                }
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out int id))
                {
                    id = IdNames.Count + 1;
                    Ids[name] = id;
                    IdNames.Add(name);
                }
                return id;
            }
        }

        internal static string NameOf(int id)
        {
            lock (Ids)
            {
                return id >= 1 && id <= IdNames.Count ? IdNames[id - 1] : "";
            }
        }

        public bool isSupported => true;
        public int renderQueue => 2000;
    }

    /// <summary>A shader and named properties (colours, floats, textures with scale and offset, keywords).</summary>
    public class Material : Object
    {
        /// <summary>The properties every material here answers HasProperty for (the standard shader's).</summary>
        private static readonly HashSet<string> Standard = new HashSet<string>
        {
            "_Color", "_MainTex", "_BumpMap", "_MetallicGlossMap", "_OcclusionMap", "_EmissionMap", "_EmissionColor",
            "_DetailAlbedoMap", "_DetailNormalMap", "_Metallic", "_Glossiness"
        };

        [SerializeField] private Shader m_Shader;
        private Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        private Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
        private Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        private HashSet<string> m_Keywords = new HashSet<string>();
        [SerializeField] private int m_RenderQueue = -1;

        /// <summary>The renderer this is the own instance of (made by Renderer.material), if any.</summary>
        internal Renderer m_Owner;

        private Material() { }

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        /// <summary>A copy of the source's shader, name and properties.</summary>
        public Material(Material source)
        {
            name = source.name;
            m_Shader = source.m_Shader;
            m_RenderQueue = source.m_RenderQueue;
            CopyEngineData(source);
        }

        internal override void CopyEngineData(Object original)
        {
            var source = (Material)original;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Vectors = new Dictionary<string, Vector4>(source.m_Vectors);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
            m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
            m_Keywords = new HashSet<string>(source.m_Keywords);
        }

        public void CopyPropertiesFromMaterial(Material mat) => CopyEngineData(mat);

        public Shader shader
        {
            get => m_Shader;
            set => m_Shader = value;
        }

        public int renderQueue
        {
            get => m_RenderQueue >= 0 ? m_RenderQueue : 2000;
            set => m_RenderQueue = value;
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public Vector2 mainTextureScale
        {
            get => GetTextureScale("_MainTex");
            set => SetTextureScale("_MainTex", value);
        }

        public Vector2 mainTextureOffset
        {
            get => GetTextureOffset("_MainTex");
            set => SetTextureOffset("_MainTex", value);
        }

        public bool HasProperty(string name) => name != null && Standard.Contains(name);
        public bool HasProperty(int nameID) => HasProperty(Shader.NameOf(nameID));

        public Color GetColor(string name)
        {
            if (m_Colors.TryGetValue(name, out Color c))
            {
                return c;
            }
            return name == "_Color" ? Color.white : name == "_EmissionColor" ? Color.black : Color.clear;
        }

        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public Color GetColor(int nameID) => GetColor(Shader.NameOf(nameID));
        public void SetColor(int nameID, Color value) => SetColor(Shader.NameOf(nameID), value);

        public Vector4 GetVector(string name) => m_Vectors.TryGetValue(name, out Vector4 v) ? v : (Vector4)GetColor(name);
        public void SetVector(string name, Vector4 value) => m_Vectors[name] = value;

        public float GetFloat(string name)
        {
            if (m_Floats.TryGetValue(name, out float f))
            {
                return f;
            }
            return name == "_Glossiness" ? 0.5f : 0f;
        }

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public float GetFloat(int nameID) => GetFloat(Shader.NameOf(nameID));
        public void SetFloat(int nameID, float value) => SetFloat(Shader.NameOf(nameID), value);
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetInt(string name, int value) => SetFloat(name, value);

        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out Texture t) ? t : null;
        public void SetTexture(string name, Texture value) => m_Textures[name] = value;
        public Texture GetTexture(int nameID) => GetTexture(Shader.NameOf(nameID));
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.NameOf(nameID), value);

        public Vector2 GetTextureScale(string name) => m_Scales.TryGetValue(name, out Vector2 s) ? s : Vector2.one;
        public void SetTextureScale(string name, Vector2 value) => m_Scales[name] = value;
        public Vector2 GetTextureOffset(string name) => m_Offsets.TryGetValue(name, out Vector2 o) ? o : Vector2.zero;
        public void SetTextureOffset(string name, Vector2 value) => m_Offsets[name] = value;

        public string[] GetTexturePropertyNames() => m_Textures.Keys.Union(Standard.Where(n => n.EndsWith("Map") || n.EndsWith("Tex"))).ToArray();

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);

        public string[] shaderKeywords
        {
            get => m_Keywords.ToArray();
            set => m_Keywords = new HashSet<string>(value ?? new string[0]);
        }

        public bool enableInstancing { get; set; }
    }

    /// <summary>Triangles over vertices, with normals, UVs, colours, sub-meshes and bounds.</summary>
    public class Mesh : Object
    {
        [SerializeField] private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] private Vector3[] m_Normals = new Vector3[0];
        [SerializeField] private Vector4[] m_Tangents = new Vector4[0];
        [SerializeField] private Color[] m_Colors = new Color[0];
        [SerializeField] private List<Vector2[]> m_UVs = NewChannels();
        [SerializeField] private List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        [SerializeField] private Bounds m_Bounds;
        [SerializeField] private bool m_Readable = true;

        /// <summary>The MeshFilter this is the own instance of (made by MeshFilter.mesh), if any.</summary>
        internal MeshFilter m_Owner;

        public Mesh() { }

        private static List<Vector2[]> NewChannels() => Enumerable.Range(0, 8).Select(_ => new Vector2[0]).ToList();

        public bool isReadable => m_Readable;
        public int vertexCount => m_Vertices.Length;

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone();
        }

        public Vector3[] normals
        {
            get => (Vector3[])m_Normals.Clone();
            set => m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone();
        }

        public Vector4[] tangents
        {
            get => (Vector4[])m_Tangents.Clone();
            set => m_Tangents = (Vector4[])(value ?? new Vector4[0]).Clone();
        }

        public Color[] colors
        {
            get => (Color[])m_Colors.Clone();
            set => m_Colors = (Color[])(value ?? new Color[0]).Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])m_UVs[0].Clone();
            set => m_UVs[0] = (Vector2[])(value ?? new Vector2[0]).Clone();
        }

        public Vector2[] uv2
        {
            get => (Vector2[])m_UVs[1].Clone();
            set => m_UVs[1] = (Vector2[])(value ?? new Vector2[0]).Clone();
        }

        /// <summary>Every sub-mesh's triangles together; setting makes it one sub-mesh.</summary>
        public int[] triangles
        {
            get => m_SubMeshes.SelectMany(t => t).ToArray();
            set => m_SubMeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() };
        }

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
                while (m_SubMeshes.Count > Math.Max(1, value)) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
            }
        }

        public Bounds bounds
        {
            get => m_Bounds;
            set => m_Bounds = value;
        }

        public void SetVertices(List<Vector3> inVertices) => m_Vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(m_Vertices); }
        public void SetNormals(List<Vector3> inNormals) => m_Normals = inNormals.ToArray();
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;
        public void GetNormals(List<Vector3> result) { result.Clear(); result.AddRange(m_Normals); }
        public void SetColors(List<Color> inColors) => m_Colors = inColors.ToArray();
        public void SetColors(Color[] inColors) => colors = inColors;
        public void SetTangents(List<Vector4> inTangents) => m_Tangents = inTangents.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => m_UVs[channel] = uvs.ToArray();
        public void SetUVs(int channel, Vector2[] uvs) => m_UVs[channel] = (Vector2[])uvs.Clone();
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); uvs.AddRange(m_UVs[channel]); }

        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh);

        public void SetTriangles(int[] tris, int submesh)
        {
            if (submesh >= m_SubMeshes.Count)
            {
                subMeshCount = submesh + 1;
            }
            m_SubMeshes[submesh] = (int[])tris.Clone();
        }

        public void SetTriangles(List<int> tris, int submesh, bool calculateBounds)
        {
            SetTriangles(tris, submesh);
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();
        public int[] GetIndices(int submesh) => GetTriangles(submesh);

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices)
            {
                b.Encapsulate(v);
            }
            m_Bounds = b;
        }

        /// <summary>Each vertex gets the area-weighted normal of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[m_Vertices.Length];
            foreach (int[] tris in m_SubMeshes)
            {
                for (int t = 0; t + 2 < tris.Length; t += 3)
                {
                    Vector3 a = m_Vertices[tris[t]], b = m_Vertices[tris[t + 1]], c = m_Vertices[tris[t + 2]];
                    Vector3 n = Vector3.Cross(b - a, c - a);
                    sums[tris[t]] += n;
                    sums[tris[t + 1]] += n;
                    sums[tris[t + 2]] += n;
                }
            }
            m_Normals = sums.Select(s => s.normalized).ToArray();
        }

        public void RecalculateTangents() => m_Tangents = new Vector4[m_Vertices.Length];

        public void Clear() => Clear(true);

        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Colors = new Color[0];
            m_UVs = NewChannels();
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Bounds = default;
        }

        public void MarkDynamic() { }

        public void UploadMeshData(bool markNoLongerReadable)
        {
            if (markNoLongerReadable)
            {
                m_Readable = false;
            }
        }
    }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width;
        [SerializeField] internal int m_Height;
        /// <summary>The pixels, row by row from the bottom. Always there (the "GPU copy"), readable or not.</summary>
        [SerializeField] internal Color[] m_Pixels = new Color[0];
        [SerializeField] private TextureWrapMode m_WrapMode = TextureWrapMode.Repeat;
        [SerializeField] private FilterMode m_FilterMode = FilterMode.Bilinear;

        internal Texture() { }

        public virtual int width
        {
            get => m_Width;
            set => throw new NotSupportedException("A texture's width cannot be set");
        }

        public virtual int height
        {
            get => m_Height;
            set => throw new NotSupportedException("A texture's height cannot be set");
        }

        public virtual bool isReadable => true;

        public TextureWrapMode wrapMode
        {
            get => m_WrapMode;
            set => m_WrapMode = value;
        }

        public FilterMode filterMode
        {
            get => m_FilterMode;
            set => m_FilterMode = value;
        }

        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }

        internal void Allocate(int w, int h)
        {
            m_Width = Math.Max(0, w);
            m_Height = Math.Max(0, h);
            m_Pixels = new Color[m_Width * m_Height];
        }

        internal Color Texel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0)
            {
                return Color.clear;
            }
            x = Wrap(x, m_Width);
            y = Wrap(y, m_Height);
            return m_Pixels[y * m_Width + x];
        }

        private int Wrap(int i, int size)
        {
            switch (m_WrapMode)
            {
                case TextureWrapMode.Repeat:
                    return ((i % size) + size) % size;
                case TextureWrapMode.Mirror:
                    int period = ((i % (2 * size)) + 2 * size) % (2 * size);
                    return period < size ? period : 2 * size - 1 - period;
                default:
                    return Mathf.Clamp(i, 0, size - 1);
            }
        }

        /// <summary>Bilinear sample at normalised coordinates (0..1 across the texture).</summary>
        internal Color Sample(float u, float v)
        {
            float x = u * m_Width - 0.5f, y = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color bottom = Color.LerpUnclamped(Texel(x0, y0), Texel(x0 + 1, y0), fx);
            Color top = Color.LerpUnclamped(Texel(x0, y0 + 1), Texel(x0 + 1, y0 + 1), fx);
            return Color.LerpUnclamped(bottom, top, fy);
        }
    }

    /// <summary>A texture whose pixels can be set and read back until Apply(…, makeNoLongerReadable: true).</summary>
    public class Texture2D : Texture
    {
        [SerializeField] private TextureFormat m_Format = TextureFormat.RGBA32;
        [SerializeField] private bool m_Readable = true;
        [SerializeField] private int m_MipCount = 1;

        private Texture2D() { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Allocate(width, height);
            m_Format = textureFormat;
            m_MipCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
            : this(width, height, textureFormat, mipChain) { }

        public TextureFormat format => m_Format;
        public int mipmapCount => m_MipCount;
        public override bool isReadable => m_Readable;

        public static Texture2D whiteTexture => Filled(Color.white);
        public static Texture2D blackTexture => Filled(Color.black);

        private static Texture2D Filled(Color c)
        {
            var t = new Texture2D(4, 4);
            for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = c;
            return t;
        }

        private void CheckReadable()
        {
            if (!m_Readable)
            {
                throw new UnityException("Texture '" + name + "' is not readable, the memory for its data is not accessible on the CPU.");
            }
        }

        public Color GetPixel(int x, int y)
        {
            CheckReadable();
            return Texel(x, y);
        }

        public Color GetPixelBilinear(float u, float v)
        {
            CheckReadable();
            return Sample(u, v);
        }

        public Color[] GetPixels()
        {
            CheckReadable();
            return (Color[])m_Pixels.Clone();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckReadable();
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    block[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
                }
            }
            return block;
        }

        public Color32[] GetPixels32() => GetPixels().Select(c => (Color32)c).ToArray();

        public void SetPixel(int x, int y, Color color)
        {
            CheckReadable();
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
            {
                m_Pixels[y * m_Width + x] = color;
            }
        }

        public void SetPixels(Color[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length != m_Pixels.Length)
            {
                throw new ArgumentException("Texture2D.SetPixels: the array has " + (colors?.Length ?? 0) + " colours, the texture " + m_Pixels.Length + " pixels");
            }
            Array.Copy(colors, m_Pixels, colors.Length);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckReadable();
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    m_Pixels[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
                }
            }
        }

        public void SetPixels32(Color32[] colors) => SetPixels(colors.Select(c => (Color)c).ToArray());

        public void Apply() => Apply(true, false);
        public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);

        /// <summary>With makeNoLongerReadable the pixels stay (for Blit) but can no longer be read or set.</summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            CheckReadable();
            if (makeNoLongerReadable)
            {
                m_Readable = false;
            }
        }

        /// <summary>Copies a block of RenderTexture.active's pixels into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            CheckReadable();
            RenderTexture from = RenderTexture.active;
            if (from == null)
            {
                Debug.LogWarning("ReadPixels: no active render texture (the screen is not drawn in this stand-in)");
                return;
            }
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    int fx = sx + i, fy = sy + j, tx = destX + i, ty = destY + j;
                    if (fx < 0 || fy < 0 || fx >= from.m_Width || fy >= from.m_Height || tx < 0 || ty < 0 || tx >= m_Width || ty >= m_Height)
                    {
                        continue;
                    }
                    m_Pixels[ty * m_Width + tx] = from.m_Pixels[fy * from.m_Width + fx];
                }
            }
        }

        public bool Reinitialize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        public bool Resize(int width, int height) => Reinitialize(width, height);
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> Pool = new List<RenderTexture>();

        [SerializeField] private int m_Depth;
        [SerializeField] private RenderTextureFormat m_Format = RenderTextureFormat.Default;
        private bool m_Created;

        /// <summary>What ReadPixels reads from, and cameras without a target draw to (nothing here).</summary>
        public static RenderTexture active { get; set; }

        private RenderTexture() { }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Allocate(width, height);
            m_Depth = depth;
            m_Format = format;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            : this(width, height, depth, format) { }

        public override int width
        {
            get => m_Width;
            set => Allocate(value, m_Height);
        }

        public override int height
        {
            get => m_Height;
            set => Allocate(m_Width, value);
        }

        public int depth
        {
            get => m_Depth;
            set => m_Depth = value;
        }

        public RenderTextureFormat format
        {
            get => m_Format;
            set => m_Format = value;
        }

        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }

        public bool Create()
        {
            m_Created = true;
            return true;
        }

        public bool IsCreated() => m_Created;

        public void Release()
        {
            m_Created = false;
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Color.clear;
        }

        public void DiscardContents() { }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default)
        {
            lock (Pool)
            {
                RenderTexture reuse = Pool.FirstOrDefault(t => t != null && t.m_Width == width && t.m_Height == height && t.m_Format == format);
                if (reuse != null)
                {
                    Pool.Remove(reuse);
                    reuse.Release();
                    reuse.Create();
                    return reuse;
                }
            }
            var made = new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
            made.Create();
            return made;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) =>
            GetTemporary(width, height, depthBuffer, format);

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null)
            {
                return;
            }
            lock (Pool)
            {
                if (!Pool.Contains(temp))
                {
                    Pool.Add(temp);
                }
            }
        }
    }

    public static class Graphics
    {
        /// <summary>Copies the source's pixels into the destination, stretched to its size (readable or not).</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source == null || dest == null)
            {
                return;
            }
            int w = dest.m_Width, h = dest.m_Height;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    dest.m_Pixels[y * w + x] = source.m_Width == w && source.m_Height == h
                        ? source.m_Pixels[y * w + x]
                        : source.Sample((x + 0.5f) / w, (y + 0.5f) / h);
                }
            }
        }

        /// <summary>The material is ignored: nothing is shaded here.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest);

        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src == null || dst == null || src.m_Width != dst.m_Width || src.m_Height != dst.m_Height)
            {
                throw new ArgumentException("Graphics.CopyTexture needs two textures of the same size");
            }
            Array.Copy(src.m_Pixels, dst.m_Pixels, src.m_Pixels.Length);
        }
    }

    public class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;
        [SerializeField] private Rect m_Rect;
        [SerializeField] private Vector2 m_Pivot;
        [SerializeField] private float m_PixelsPerUnit = 100f;

        private Sprite() { }

        /// <summary>A sprite over a rect of the texture; pivot is normalised (0.5, 0.5 is the centre).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null)
            {
                throw new ArgumentNullException(nameof(texture));
            }
            return new Sprite
            {
                name = texture.name,
                m_Texture = texture,
                m_Rect = rect,
                m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit
            };
        }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Rect textureRect => m_Rect;

        /// <summary>In pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot => m_Pivot;
        public float pixelsPerUnit => m_PixelsPerUnit;

        public Bounds bounds => new Bounds(
            new Vector3((m_Rect.width / 2f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height / 2f - m_Pivot.y) / m_PixelsPerUnit, 0f),
            new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f));
    }

    // ---- Components ----

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        [SerializeField] private bool m_ReceiveShadows = true;
        [SerializeField] private int m_SortingOrder;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public bool isVisible => false;

        public ShadowCastingMode shadowCastingMode
        {
            get => m_CastShadows;
            set => m_CastShadows = value;
        }

        public bool receiveShadows
        {
            get => m_ReceiveShadows;
            set => m_ReceiveShadows = value;
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = (Material[])(value ?? new Material[0]).Clone();
        }

        /// <summary>This renderer's own copy of its first material, made on first use (as the engine does).</summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = Own(m_Materials[0]);
                return m_Materials[0];
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                {
                    m_Materials[i] = Own(m_Materials[i]);
                }
                return (Material[])m_Materials.Clone();
            }
            set => sharedMaterials = value;
        }

        private Material Own(Material m)
        {
            if (m != null && m.m_Owner == this)
            {
                return m;
            }
            Material copy = m != null
                ? new Material(m) { name = m.name + " (Instance)" }
                : new Material(Shader.Find("Standard")) { name = "Default-Material (Instance)" };
            copy.m_Owner = this;
            return copy;
        }

        /// <summary>The world box around what it draws (a point at its position when there is nothing to measure).</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal Bounds WorldBounds(Mesh mesh, Transform space, Bounds? local = null)
        {
            if (mesh == null && !local.HasValue)
            {
                return new Bounds(transform.position, Vector3.zero);
            }
            Bounds box = local ?? mesh.bounds;
            Matrix4x4 m = space.localToWorldMatrix;
            Bounds world = new Bounds(m.MultiplyPoint3x4(box.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = box.center + Vector3.Scale(box.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                world.Encapsulate(m.MultiplyPoint3x4(corner));
            }
            return world;
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds => WorldBounds(GetComponent<MeshFilter>()?.sharedMesh, transform);
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }

        /// <summary>This filter's own copy of its mesh, made on first use (as the engine does).</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && m_Mesh.m_Owner == this)
                {
                    return m_Mesh;
                }
                Mesh copy = m_Mesh != null ? Object.Instantiate(m_Mesh) : new Mesh();
                if (m_Mesh != null)
                {
                    copy.name = m_Mesh.name + " Instance";
                }
                copy.m_Owner = this;
                m_Mesh = copy;
                return copy;
            }
            set => m_Mesh = value;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private Transform[] m_Bones = new Transform[0];
        [SerializeField] private Transform m_RootBone;
        [SerializeField] private Bounds m_LocalBounds;
        [SerializeField] private bool m_UpdateWhenOffscreen;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set
            {
                m_Mesh = value;
                if (value != null)
                {
                    m_LocalBounds = value.bounds;
                }
            }
        }

        public Transform[] bones
        {
            get => (Transform[])m_Bones.Clone();
            set => m_Bones = (Transform[])(value ?? new Transform[0]).Clone();
        }

        public Transform rootBone
        {
            get => m_RootBone;
            set => m_RootBone = value;
        }

        public Bounds localBounds
        {
            get => m_LocalBounds;
            set => m_LocalBounds = value;
        }

        public bool updateWhenOffscreen
        {
            get => m_UpdateWhenOffscreen;
            set => m_UpdateWhenOffscreen = value;
        }

        public override Bounds bounds => WorldBounds(m_Mesh, m_RootBone != null ? m_RootBone : transform, m_LocalBounds);

        /// <summary>The mesh as it stands (no skinning here): a copy of the shared mesh's data.</summary>
        public void BakeMesh(Mesh mesh)
        {
            if (mesh == null || m_Mesh == null)
            {
                return;
            }
            mesh.Clear();
            mesh.vertices = m_Mesh.vertices;
            mesh.normals = m_Mesh.normals;
            mesh.uv = m_Mesh.uv;
            mesh.triangles = m_Mesh.triangles;
            mesh.RecalculateBounds();
        }
    }

    public class Light : Behaviour
    {
        [SerializeField] private LightType m_Type = LightType.Point;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private float m_Range = 10f;
        [SerializeField] private float m_SpotAngle = 30f;
        [SerializeField] private LightShadows m_Shadows = LightShadows.None;
        [SerializeField] private float m_ShadowStrength = 1f;
        [SerializeField] private float m_BounceIntensity = 1f;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private LightRenderMode m_RenderMode = LightRenderMode.Auto;

        public LightType type { get => m_Type; set => m_Type = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = Math.Max(0f, value); }
        public float range { get => m_Range; set => m_Range = value; }
        public float spotAngle { get => m_SpotAngle; set => m_SpotAngle = value; }
        public LightShadows shadows { get => m_Shadows; set => m_Shadows = value; }
        public float shadowStrength { get => m_ShadowStrength; set => m_ShadowStrength = value; }
        public float bounceIntensity { get => m_BounceIntensity; set => m_BounceIntensity = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public LightRenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
    }

    /// <summary>Keeps its settings; Render draws nothing (a target texture is at most cleared to the background).</summary>
    public class Camera : Behaviour
    {
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_Depth;
        [SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] private bool m_AllowHDR = true;
        [SerializeField] private bool m_AllowMSAA = true;

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float depth { get => m_Depth; set => m_Depth = value; }
        public Rect rect { get => m_Rect; set => m_Rect = value; }
        public bool allowHDR { get => m_AllowHDR; set => m_AllowHDR = value; }
        public bool allowMSAA { get => m_AllowMSAA; set => m_AllowMSAA = value; }

        public int pixelWidth => m_TargetTexture != null ? m_TargetTexture.width : 1920;
        public int pixelHeight => m_TargetTexture != null ? m_TargetTexture.height : 1080;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main => allCameras.FirstOrDefault(c => c.CompareTag("MainCamera"));

        public static Camera current => null;

        public static Camera[] allCameras => Object.FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();

        /// <summary>Draws nothing: with a solid-colour clear the target becomes the background colour.</summary>
        public void Render()
        {
            if (m_TargetTexture == null || m_ClearFlags != CameraClearFlags.SolidColor)
            {
                return;
            }
            for (int i = 0; i < m_TargetTexture.m_Pixels.Length; i++)
            {
                m_TargetTexture.m_Pixels[i] = m_BackgroundColor;
            }
        }
    }
}
