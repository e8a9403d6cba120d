// Stand-in for Unity's rendering assets and components (UnityEngine.CoreModule): meshes and textures hold their
// data, materials their properties; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Cylinder, Cube, Quad }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = Array.Empty<Vector3>(), _normals = Array.Empty<Vector3>();
        private Vector2[] _uv = Array.Empty<Vector2>();
        private int[] _triangles = Array.Empty<int>();

        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])value.Clone(); }
        public int[] triangles { get => (int[])_triangles.Clone(); set => _triangles = (int[])value.Clone(); }

        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                var f = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }

        /// <summary>Nothing here reads bounds, so there is nothing to recalculate.</summary>
        public void RecalculateBounds() { }

        protected internal override Object CloneObject()
        {
            var m = (Mesh)base.CloneObject();
            m._vertices = (Vector3[])_vertices.Clone(); m._normals = (Vector3[])_normals.Clone();
            m._uv = (Vector2[])_uv.Clone(); m._triangles = (int[])_triangles.Clone();
            return m;
        }

        /// <summary>A primitive's mesh only names its shape: nothing here reads its vertices.</summary>
        internal static Mesh Primitive(PrimitiveType type) => new() { name = type.ToString() };
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Find always returns a new shader with the given name, so an unknown name never gives
        /// null here as it does in Unity.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new();
        private readonly Dictionary<string, float> _floats = new();
        private readonly Dictionary<string, Texture> _textures = new();
        private readonly HashSet<string> _keywords = new();
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; _colors["_Color"] = Color.white; _textures["_MainTex"] = null; }
        public Material(Material source) : this(source.shader) => CopyFrom(source);

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => _textures["_MainTex"]; set => _textures["_MainTex"] = value; }

        /// <summary>
        /// A property exists here only once something has set it (a new material starts with _Color
        /// and _MainTex), unlike Unity, where HasProperty asks the material's shader.
        /// </summary>
        public bool HasProperty(string n) => _colors.ContainsKey(n) || _floats.ContainsKey(n) || _textures.ContainsKey(n);
        public void SetColor(string n, Color c) => _colors[n] = c;
        public Color GetColor(string n) => _colors.TryGetValue(n, out var c) ? c : Color.black;
        public void SetFloat(string n, float v) => _floats[n] = v;
        public void EnableKeyword(string k) => _keywords.Add(k);
        public bool IsKeywordEnabled(string k) => _keywords.Contains(k);

        private void CopyFrom(Material m)
        {
            foreach (var kv in m._colors) _colors[kv.Key] = kv.Value;
            foreach (var kv in m._floats) _floats[kv.Key] = kv.Value;
            foreach (var kv in m._textures) _textures[kv.Key] = kv.Value;
            _keywords.UnionWith(m._keywords);
        }

        protected internal override Object CloneObject() => new Material(this) { name = name };
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode;
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] _pixels;
        private static Texture2D _white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// The format and mipChain arguments are ignored here.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height;
            _pixels = new Color32[width * height];
        }

        /// <summary>A 4x4 plain white texture, shared as Unity's is.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (_white != null) return _white;
                _white = new Texture2D(4, 4) { name = "UnityWhite" };
                Array.Fill(_white._pixels, new Color32(255, 255, 255, 255));
                return _white;
            }
        }

        /// <summary>Rows from the bottom up, as Unity stores them.</summary>
        public void SetPixels32(Color32[] px) { if (px.Length != _pixels.Length) throw new ArgumentException("Array size must match the texture."); _pixels = (Color32[])px.Clone(); }
        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();
        /// <summary>
        /// Out-of-range coordinates are always clamped here, whatever wrapMode says; Unity repeats
        /// them when the wrap mode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        public void Apply() { }

        protected internal override Object CloneObject()
        {
            var t = (Texture2D)base.CloneObject();
            t._pixels = (Color32[])_pixels.Clone();
            return t;
        }
    }

    public sealed class Sprite : Object
    {
        /// <summary>
        /// Every argument is ignored and an empty sprite comes back, unlike Unity, whose sprite
        /// keeps the texture, rect and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new();
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[1];
        public bool enabled = true;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public Material sharedMaterial { get => _materials.Length > 0 ? _materials[0] : null; set => _materials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
