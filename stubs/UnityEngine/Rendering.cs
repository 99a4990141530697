/*
 * Stand-in for the Unity engine's rendering types, with no rendering: renderers keep their
 * materials and per-slot property blocks, materials keep the values set on them and answer for
 * the properties their shader declares, meshes and textures keep their data.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] materials = new Material[0];
        private Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();

        public bool enabled { get; set; } = true;

        public Bounds bounds { get; set; }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        /// <summary>
        /// Reads and writes copies, as Unity does.
        /// </summary>
        public Material[] sharedMaterials
        {
            get { return (Material[])materials.Clone(); }
            set { materials = (Material[])value.Clone(); }
        }

        public Material sharedMaterial
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { materials = new Material[] { value }; }
        }

        /// <summary>
        /// The block that applies to the whole renderer.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock block)
        {
            GetPropertyBlock(block, -1);
        }

        /// <summary>
        /// Fills the given block with a copy of what is stored for the slot; a slot with nothing
        /// stored gives an empty block.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock block, int materialIndex)
        {
            blocks.TryGetValue(materialIndex, out MaterialPropertyBlock stored);
            block.CopyFrom(stored);
        }

        public void SetPropertyBlock(MaterialPropertyBlock block, int materialIndex)
        {
            MaterialPropertyBlock stored = new MaterialPropertyBlock();
            stored.CopyFrom(block);
            blocks[materialIndex] = stored;
        }

        internal override Component Clone()
        {
            Renderer copy = (Renderer)base.Clone();
            copy.blocks = new Dictionary<int, MaterialPropertyBlock>(blocks);
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Mesh : Object
    {
        private Vector3[] points = new Vector3[0];

        public int subMeshCount { get; set; } = 1;

        public bool isReadable
        {
            // Every mesh is readable in this stub. In Unity, a mesh imported without read/write
            // enabled reports false here.
            get { return true; }
        }

        public int vertexCount
        {
            get { return points.Length; }
        }

        /// <summary>
        /// Setting the vertices recomputes the bounds around them.
        /// </summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])points.Clone(); }
            set
            {
                points = (Vector3[])value.Clone();

                if (points.Length == 0)
                    return;

                Vector3 min = points[0];
                Vector3 max = points[0];

                foreach (Vector3 p in points)
                {
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }

                bounds = new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public Bounds bounds { get; private set; }

        /// <summary>
        /// Only positions are stored, so a mesh with vertices has one attribute.
        /// </summary>
        public int vertexAttributeCount
        {
            get { return points.Length > 0 ? 1 : 0; }
        }

        public VertexAttributeDescriptor GetVertexAttribute(int index)
        {
            if (index >= vertexAttributeCount)
                throw new IndexOutOfRangeException();

            return new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3);
        }
    }

    /// <summary>
    /// Declares the properties that materials using it have; Find returns the shaders created so
    /// far by name, and the engine's own Sprites/Default is always there.
    /// </summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly List<string> propertyIds = new List<string>();

        private readonly string[] propertyNames;
        private readonly ShaderPropertyType[] propertyTypes;

        static Shader()
        {
            new Shader(
                "Sprites/Default",
                ("_MainTex", ShaderPropertyType.Texture),
                ("_Color", ShaderPropertyType.Color));
        }

        public Shader(string name, params (string name, ShaderPropertyType type)[] properties)
        {
            this.name = name;
            propertyNames = Array.ConvertAll(properties, p => p.name);
            propertyTypes = Array.ConvertAll(properties, p => p.type);
            shaders[name] = this;
        }

        public static Shader Find(string name)
        {
            shaders.TryGetValue(name, out Shader shader);
            return shader;
        }

        public static int PropertyToID(string name)
        {
            int id = propertyIds.IndexOf(name);

            if (id >= 0)
                return id;

            propertyIds.Add(name);
            return propertyIds.Count - 1;
        }

        internal static string NameOf(int id)
        {
            return propertyIds[id];
        }

        public int GetPropertyCount()
        {
            return propertyNames.Length;
        }

        public string GetPropertyName(int index)
        {
            return propertyNames[index];
        }

        public ShaderPropertyType GetPropertyType(int index)
        {
            return propertyTypes[index];
        }

        internal bool Declares(string property)
        {
            return Array.IndexOf(propertyNames, property) >= 0;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> values;
        private readonly List<string> keywords;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
            values = new Dictionary<string, object>();
            keywords = new List<string>();
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            values = new Dictionary<string, object>(source.values);
            keywords = new List<string>(source.keywords);
        }

        public Shader shader { get; set; }

        /// <summary>
        /// Every material starts at 2000 here, whatever its shader. In Unity, a material that was
        /// never given a queue reports the queue of its shader.
        /// </summary>
        public int renderQueue { get; set; } = 2000;

        public string[] shaderKeywords
        {
            get { return keywords.ToArray(); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public bool HasProperty(string name)
        {
            return shader != null && shader.Declares(name);
        }

        public bool HasProperty(int nameID)
        {
            // An id that PropertyToID never handed out throws here, as it indexes the list of
            // names. In Unity it simply gives false.
            return HasProperty(Shader.NameOf(nameID));
        }

        public void EnableKeyword(string keyword)
        {
            if (!keywords.Contains(keyword))
                keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            keywords.Remove(keyword);
        }

        public void SetColor(string name, Color value)
        {
            values[name] = value;
        }

        public Color GetColor(string name)
        {
            // A property never set gives zeros here, even one the shader declares. In Unity, the
            // value comes from the shader's default for that property.
            return Get(name, new Color(0f, 0f, 0f, 0f));
        }

        public void SetFloat(string name, float value)
        {
            values[name] = value;
        }

        public float GetFloat(string name)
        {
            return Get(name, 0f);
        }

        public int GetInt(string name)
        {
            return (int)GetFloat(name);
        }

        public Vector4 GetVector(string name)
        {
            return Get(name, new Vector4(0f, 0f, 0f, 0f));
        }

        public void SetTexture(string name, Texture value)
        {
            values[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return Get<Texture>(name, null);
        }

        /// <summary>
        /// Tiling and offset are kept, as in Unity, in the vector named after the texture with
        /// _ST appended: tiling in x and y, offset in z and w.
        /// </summary>
        public Vector2 GetTextureScale(string name)
        {
            Vector4 st = Get(name + "_ST", new Vector4(1f, 1f, 0f, 0f));
            return new Vector2(st.x, st.y);
        }

        public Vector2 GetTextureOffset(string name)
        {
            Vector4 st = Get(name + "_ST", new Vector4(1f, 1f, 0f, 0f));
            return new Vector2(st.z, st.w);
        }

        private T Get<T>(string name, T fallback)
        {
            return values.TryGetValue(name, out object value) && value is T typed ? typed : fallback;
        }
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public bool isEmpty
        {
            get { return colors.Count == 0; }
        }

        public void SetColor(int nameID, Color value)
        {
            colors[nameID] = value;
        }

        public Color GetColor(int nameID)
        {
            colors.TryGetValue(nameID, out Color value);
            return value;
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            colors.Clear();

            if (other == null)
                return;

            foreach (KeyValuePair<int, Color> pair in other.colors)
                colors[pair.Key] = pair.Value;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private static Texture2D white;

        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            name = "";
            pixels = new Color[width * height];
        }

        /// <summary>
        /// The format and mip-chain arguments are ignored here. In Unity, they set the texture's
        /// format and whether it has mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height)
        {
        }

        /// <summary>
        /// The engine's shared 4x4 white texture.
        /// </summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4);
                    white.name = "UnityWhite";

                    for (int i = 0; i < white.pixels.Length; i++)
                        white.pixels[i] = Color.white;
                }

                return white;
            }
        }

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            // Coordinates index the pixel array directly, with no regard to wrapMode. Unity's
            // GetPixel clamps or repeats coordinates that fall outside the texture, according to
            // the wrap mode.
            return pixels[y * width + x];
        }

        /// <summary>
        /// Uploads the pixels to the graphics card in Unity; there is none here, so the pixels set
        /// stay where they are.
        /// </summary>
        public void Apply()
        {
        }
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }

    public enum ShaderPropertyType
    {
        Color,
        Vector,
        Float,
        Range,
        Texture,
        Int
    }

    public enum VertexAttribute
    {
        Position,
        Normal,
        Tangent,
        Color,
        TexCoord0
    }

    public enum VertexAttributeFormat
    {
        Float32,
        Float16,
        UNorm8
    }

    public struct VertexAttributeDescriptor
    {
        public VertexAttributeDescriptor(VertexAttribute attribute, VertexAttributeFormat format, int dimension)
        {
            this.attribute = attribute;
            this.format = format;
            this.dimension = dimension;
        }

        public VertexAttribute attribute { get; set; }

        public VertexAttributeFormat format { get; set; }

        public int dimension { get; set; }
    }
}
