// Stand-in for the Unity engine: renderers, meshes, materials, shaders, textures and sprites. They keep their values and draw nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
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
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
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

    public class Renderer : Component
    {
        public bool enabled = true;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        [SerializeField] private Material[] m_Materials = new Material[0];
        private readonly Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Bounds bounds
        {
            // Built here on each read from every mesh vertex passed through the transform, whereas
            // Unity derives the box from the mesh's stored bounds, so an out-of-date Mesh.bounds
            // still gives a tight box in this stub.
            get
            {
                Mesh mesh = BoundsMesh();
                var b = new Bounds(transform.position, Vector3.zero);
                if (mesh == null) return b;
                Vector3[] vertices = mesh.vertices;
                if (vertices.Length > 0) b = new Bounds(transform.TransformPoint(vertices[0]), Vector3.zero);
                foreach (Vector3 v in vertices) b.Encapsulate(transform.TransformPoint(v));
                return b;
            }
        }

        internal virtual Mesh BoundsMesh() => null;

        public void GetPropertyBlock(MaterialPropertyBlock properties) => GetPropertyBlock(properties, -1);

        public void SetPropertyBlock(MaterialPropertyBlock properties) => SetPropertyBlock(properties, -1);

        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            properties.Clear();
            if (blocks.TryGetValue(materialIndex, out MaterialPropertyBlock held)) properties.CopyFrom(held);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            var copy = new MaterialPropertyBlock();
            if (properties != null) copy.CopyFrom(properties);
            blocks[materialIndex] = copy;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Mesh BoundsMesh()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter ? filter.sharedMesh : null;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];

        internal override Mesh BoundsMesh() => sharedMesh;

        public void BakeMesh(Mesh mesh) => BakeMesh(mesh, false);

        // No skinning here: the bind pose is the pose; useScale applies the renderer's scale.
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            if (!sharedMesh)
            {
                mesh.Clear();
                return;
            }
            Vector3 scale = useScale ? transform.lossyScale : Vector3.one;
            Vector3[] vertices = sharedMesh.vertices;
            for (int i = 0; i < vertices.Length; i++) vertices[i] = Vector3.Scale(vertices[i], scale);
            mesh.Clear();
            mesh.vertices = vertices;
            mesh.normals = sharedMesh.normals;
            mesh.uv = sharedMesh.uv;
            mesh.uv2 = sharedMesh.uv2;
            mesh.triangles = sharedMesh.triangles;
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public float time = 5f;
        public float widthMultiplier = 1f;
    }

    public class LineRenderer : Renderer
    {
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public float widthMultiplier = 1f;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;

        public Mesh mesh
        {
            get => sharedMesh;
            set => sharedMesh = value;
        }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] meshVertices = new Vector3[0];
        private Vector3[] meshNormals = new Vector3[0];
        private Vector2[] meshUv = new Vector2[0];
        private Vector2[] meshUv2 = new Vector2[0];
        private Color[] meshColors = new Color[0];
        private int[] meshTriangles = new int[0];

        public Vector3[] vertices
        {
            get => (Vector3[])meshVertices.Clone();
            set => meshVertices = (Vector3[])(value ?? new Vector3[0]).Clone();
        }

        public Vector3[] normals
        {
            get => (Vector3[])meshNormals.Clone();
            set => meshNormals = (Vector3[])(value ?? new Vector3[0]).Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])meshUv.Clone();
            set => meshUv = (Vector2[])(value ?? new Vector2[0]).Clone();
        }

        public Vector2[] uv2
        {
            get => (Vector2[])meshUv2.Clone();
            set => meshUv2 = (Vector2[])(value ?? new Vector2[0]).Clone();
        }

        public Color[] colors
        {
            get => (Color[])meshColors.Clone();
            set => meshColors = (Color[])(value ?? new Color[0]).Clone();
        }

        // Indices past the vertices are refused, as the engine does.
        public int[] triangles
        {
            get => (int[])meshTriangles.Clone();
            set
            {
                int[] t = value ?? new int[0];
                foreach (int i in t)
                {
                    if (i < 0 || i >= meshVertices.Length) return;
                }
                meshTriangles = (int[])t.Clone();
            }
        }

        public int vertexCount => meshVertices.Length;

        /// <summary>
        /// Always true in this stub, whereas in Unity a mesh imported with Read/Write disabled
        /// reports false and refuses CPU access to its data.
        /// </summary>
        public bool isReadable => true;

        /// <summary>
        /// Only this setter and RecalculateBounds change the value here, whereas Unity recalculates
        /// a mesh's bounds itself when triangles are assigned, so code that counts on that keeps
        /// stale bounds in this stub.
        /// </summary>
        public Bounds bounds { get; set; }

        public void MarkDynamic()
        {
        }

        public void Clear()
        {
            meshVertices = new Vector3[0];
            meshNormals = new Vector3[0];
            meshUv = new Vector2[0];
            meshUv2 = new Vector2[0];
            meshColors = new Color[0];
            meshTriangles = new int[0];
        }

        public void RecalculateBounds()
        {
            if (meshVertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(meshVertices[0], Vector3.zero);
            foreach (Vector3 v in meshVertices) b.Encapsulate(v);
            bounds = b;
        }

        internal override Object CopyPlain()
        {
            var copy = (Mesh)base.CopyPlain();
            copy.vertices = meshVertices;
            copy.normals = meshNormals;
            copy.uv = meshUv;
            copy.uv2 = meshUv2;
            copy.colors = meshColors;
            copy.meshTriangles = (int[])meshTriangles.Clone();
            return copy;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        internal Shader()
        {
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                id = ids.Count + 1;
                ids[name] = id;
            }
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        internal Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            renderQueue = source.renderQueue;
            properties = new Dictionary<string, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = 2000;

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
            get => Get("_MainTex_ST_scale", Vector2.one);
            set => SetTextureScale("_MainTex", value);
        }

        public Vector2 mainTextureOffset
        {
            get => Get("_MainTex_ST_offset", Vector2.zero);
            set => SetTextureOffset("_MainTex", value);
        }

        /// <summary>
        /// True only for names already set on this material, whereas Unity asks the shader, so a
        /// shader property that was never assigned reports true there but false here.
        /// </summary>
        public bool HasProperty(string name) => properties.ContainsKey(name);

        public Color GetColor(string name) => Get(name, default(Color));

        public void SetColor(string name, Color value) => properties[name] = value;

        public float GetFloat(string name) => Get(name, 0f);

        public void SetFloat(string name, float value) => properties[name] = value;

        public void SetInt(string name, int value) => properties[name] = (float)value;

        public Texture GetTexture(string name) => Get<Texture>(name, null);

        public void SetTexture(string name, Texture value)
        {
            properties[name] = value;
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            properties[name + "_ST_scale"] = value;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            properties[name + "_ST_offset"] = value;
        }

        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        private T Get<T>(string name, T fallback) => properties.TryGetValue(name, out object v) && v is T t ? t : fallback;

        internal override Object CopyPlain() => new Material(this) { name = name + "(Clone)" };
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;

        public void SetFloat(int nameID, float value) => values[nameID] = value;

        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;

        public void SetColor(int nameID, Color value) => values[nameID] = value;

        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        public float GetFloat(int nameID) => values.TryGetValue(nameID, out object v) && v is float f ? f : 0f;

        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public Color GetColor(int nameID) => values.TryGetValue(nameID, out object v) && v is Color c ? c : default;

        public void Clear() => values.Clear();

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            foreach (KeyValuePair<int, object> pair in other.values) values[pair.Key] = pair.Value;
        }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;

        internal Texture()
        {
        }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        internal Texture2D()
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The mipChain argument is ignored here and no mip levels are kept, unlike Unity, where it
        /// decides whether the texture has a mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color[width * height];
        }

        public TextureFormat format { get; }

        public bool isReadable => pixels != null;

        public void SetPixels(Color[] colors)
        {
            if (pixels == null) throw new System.InvalidOperationException($"Texture '{name}' is not readable.");
            System.Array.Copy(colors, pixels, System.Math.Min(colors.Length, pixels.Length));
        }

        public void Apply() => Apply(true, false);

        public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable) pixels = null;
        }
    }

    public sealed class Sprite : Object
    {
        internal Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Vector2 pivot { get; private set; }

        /// <summary>
        /// The pivot is stored and returned just as passed, in normalized rect coordinates, whereas
        /// Unity's Sprite.pivot reports it in pixels from the rect's corner.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture ? texture.name : "" };
        }
    }
}
