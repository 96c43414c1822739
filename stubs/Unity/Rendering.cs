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
        Null,
        Vulkan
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
    }

    public enum TextureFormat
    {
        RGBA32
    }

    public enum RenderTextureFormat
    {
        ARGB32,
        Default
    }

    public enum TextureWrapMode
    {
        Repeat,
        Mirror
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }

    public enum LightType
    {
        Point
    }

    public enum LightShadows
    {
        None
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();

        private Shader() { }

        /// <summary>A shader by name (every name is found; the same name gives the same shader).</summary>
        public static Shader Find(string name)
        {
            lock (Shaders)
            {
                // Any name gets a shader here, including null, which is stored under an empty
                // name; the shader is created on first request. Unity's Shader.Find returns null
                // for a shader it cannot find.
                if (!Shaders.TryGetValue(name ?? "", out Shader shader) || shader == null)
                {
                    shader = new Shader { name = name ?? "" };
                    Shaders[name ?? ""] = shader;
                }
                return shader;
            }
        }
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
        private Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
        private Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        private HashSet<string> m_Keywords = new HashSet<string>();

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
            CopyEngineData(source);
        }

        internal override void CopyEngineData(Object original)
        {
            var source = (Material)original;
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
            m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
            m_Keywords = new HashSet<string>(source.m_Keywords);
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

        /// <summary>
        /// Answers from one fixed list whatever the material's shader is, whereas Unity asks the
        /// material's own shader whether it has the property.
        /// </summary>
        public bool HasProperty(string name) => name != null && Standard.Contains(name);

        public Color GetColor(string name)
        {
            if (m_Colors.TryGetValue(name, out Color c))
            {
                return c;
            }
            return name == "_Color" ? Color.white : name == "_EmissionColor" ? Color.black : Color.clear;
        }

        public void SetColor(string name, Color value) => m_Colors[name] = value;

        public void SetFloat(string name, float value) => m_Floats[name] = value;

        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out Texture t) ? t : null;
        public void SetTexture(string name, Texture value) => m_Textures[name] = value;

        public Vector2 GetTextureScale(string name) => m_Scales.TryGetValue(name, out Vector2 s) ? s : Vector2.one;
        public void SetTextureScale(string name, Vector2 value) => m_Scales[name] = value;
        public Vector2 GetTextureOffset(string name) => m_Offsets.TryGetValue(name, out Vector2 o) ? o : Vector2.zero;
        public void SetTextureOffset(string name, Vector2 value) => m_Offsets[name] = value;

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
    }

    /// <summary>Triangles over vertices, with normals, UVs, colours, sub-meshes and bounds.</summary>
    public class Mesh : Object
    {
        [SerializeField] private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] private Vector3[] m_Normals = new Vector3[0];
        [SerializeField] private List<Vector2[]> m_UVs = NewChannels();
        [SerializeField] private List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        [SerializeField] private Bounds m_Bounds;

        public Mesh() { }

        private static List<Vector2[]> NewChannels() => Enumerable.Range(0, 8).Select(_ => new Vector2[0]).ToList();

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])m_UVs[0].Clone();
            set => m_UVs[0] = (Vector2[])(value ?? new Vector2[0]).Clone();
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

        public Bounds bounds => m_Bounds;

        public void SetVertices(List<Vector3> inVertices) => m_Vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => m_Normals = inNormals.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => m_UVs[channel] = uvs.ToArray();

        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh);

        public void SetTriangles(int[] tris, int submesh)
        {
            // An index past the last sub-mesh grows subMeshCount to fit. Unity instead logs an
            // out-of-bounds error and sets nothing.
            if (submesh >= m_SubMeshes.Count)
            {
                subMeshCount = submesh + 1;
            }
            m_SubMeshes[submesh] = (int[])tris.Clone();
        }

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

        public int width => m_Width;
        public int height => m_Height;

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
        [SerializeField] private bool m_Readable = true;

        private Texture2D() { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // textureFormat and mipChain are ignored, so every texture here is a single level of
            // Color values. Unity with mipChain true also keeps mip levels.
            Allocate(width, height);
        }

        private void CheckReadable()
        {
            if (!m_Readable)
            {
                throw new UnityException("Texture '" + name + "' is not readable, the memory for its data is not accessible on the CPU.");
            }
        }

        public Color GetPixelBilinear(float u, float v)
        {
            CheckReadable();
            return Sample(u, v);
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

        public void Apply() => Apply(true, false);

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
            // With no active render texture, this stub logs a warning and copies nothing, whereas
            // Unity reads from the screen.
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
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> Pool = new List<RenderTexture>();

        [SerializeField] private RenderTextureFormat m_Format = RenderTextureFormat.Default;

        /// <summary>What ReadPixels reads from, and cameras without a target draw to (nothing here).</summary>
        public static RenderTexture active { get; set; }

        private RenderTexture() { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Allocate(width, height);
            m_Format = format;
        }

        /// <summary>
        /// The pixels already exist from the constructor, so Create only reports success. In Unity,
        /// Create is what allocates the texture on the GPU.
        /// </summary>
        public bool Create() => true;

        public void Release()
        {
            // Clears the pixels to transparent but keeps the buffer, so the texture stays usable.
            // Unity's Release frees the hardware texture.
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Color.clear;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default)
        {
            lock (Pool)
            {
                RenderTexture reuse = Pool.FirstOrDefault(t => t != null && t.m_Width == width && t.m_Height == height && t.m_Format == format);
                if (reuse != null)
                {
                    Pool.Remove(reuse);
                    // A pooled texture handed out again is cleared first, so it starts
                    // transparent. Unity leaves a reused temporary's contents undefined.
                    reuse.Release();
                    reuse.Create();
                    return reuse;
                }
            }
            var made = new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
            made.Create();
            return made;
        }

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
            // RenderTexture.active is left as it was, whereas Unity's Blit leaves dest as the
            // active render target.
            int w = dest.m_Width, h = dest.m_Height;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // When the sizes match, pixels are copied one for one. Any other size samples
                    // bilinearly at each destination pixel's centre, whatever the source's
                    // filterMode; Unity's Blit follows the source's filter mode.
                    dest.m_Pixels[y * w + x] = source.m_Width == w && source.m_Height == h
                        ? source.m_Pixels[y * w + x]
                        : source.Sample((x + 0.5f) / w, (y + 0.5f) / h);
                }
            }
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
    }

    // ---- Components ----

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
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
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class Light : Behaviour
    {
        [SerializeField] private LightType m_Type = LightType.Point;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private float m_Range = 10f;
        [SerializeField] private LightShadows m_Shadows = LightShadows.None;

        public LightType type { get => m_Type; set => m_Type = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = Math.Max(0f, value); }
        public float range { get => m_Range; set => m_Range = value; }
        public LightShadows shadows { get => m_Shadows; set => m_Shadows = value; }
    }

    /// <summary>Keeps its settings; Render draws nothing (a target texture is at most cleared to the background).</summary>
    public class Camera : Behaviour
    {
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] private Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }

        /// <summary>Draws nothing: with a solid-colour clear the target becomes the background colour.</summary>
        public void Render()
        {
            // With Skybox clearing or no target texture, every pixel is left as it was, whereas
            // Unity would draw the skybox or render to the screen.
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
