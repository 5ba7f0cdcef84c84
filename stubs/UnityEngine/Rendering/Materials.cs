// Stand-in for Unity's shaders, materials and meshes: they hold their data and draw nothing.
using System.Collections.Generic;
using System.Collections.Immutable;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        Shader() { }

        // Every name finds a shader, the same one each time.
        public static Shader Find(string name)
        {
            // Unlike Unity, which returns null for a shader name it does not know, any name makes
            // a shader here.
            Shader s;
            if (!s_shaders.TryGetValue(name, out s)) s_shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    // The property tables are immutable, so a copy made by Instantiate never shares changes with its original.
    public class Material : Object
    {
        ImmutableDictionary<string, Color> m_colors = ImmutableDictionary<string, Color>.Empty;
        ImmutableDictionary<string, float> m_floats = ImmutableDictionary<string, float>.Empty;
        ImmutableDictionary<string, Vector4> m_vectors = ImmutableDictionary<string, Vector4>.Empty;
        ImmutableDictionary<string, Texture> m_textures = ImmutableDictionary<string, Texture>.Empty;

        Material() : this(Shader.Find("Diffuse")) { }

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// Always 1 in this stub, while Unity reports the pass count of the material's shader.
        /// </summary>
        public int passCount { get { return 1; } }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string propertyName, Color value) { m_colors = m_colors.SetItem(propertyName, value); }
        public void SetFloat(string propertyName, float value) { m_floats = m_floats.SetItem(propertyName, value); }
        public void SetInt(string propertyName, int value) { SetFloat(propertyName, value); }
        public void SetVector(string propertyName, Vector4 value) { m_vectors = m_vectors.SetItem(propertyName, value); }
        public void SetTexture(string propertyName, Texture value) { m_textures = m_textures.SetItem(propertyName, value); }

        // A colour never set reads as white, so tints and fades start from the untinted look.
        public Color GetColor(string propertyName) { Color c; return m_colors.TryGetValue(propertyName, out c) ? c : Color.white; }
        public float GetFloat(string propertyName) { float f; return m_floats.TryGetValue(propertyName, out f) ? f : 0f; }
        public Vector4 GetVector(string propertyName) { Vector4 v; return m_vectors.TryGetValue(propertyName, out v) ? v : default(Vector4); }
        public Texture GetTexture(string propertyName) { Texture t; return m_textures.TryGetValue(propertyName, out t) ? t : null; }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            shader = mat.shader;
            renderQueue = mat.renderQueue;
            m_colors = mat.m_colors;
            m_floats = mat.m_floats;
            m_vectors = mat.m_vectors;
            m_textures = mat.m_textures;
        }

        /// <summary>
        /// Always true in this stub, while Unity can return false to say the pass should not be
        /// drawn.
        /// </summary>
        public bool SetPass(int pass) { return true; }
    }

    public enum MeshTopology { Triangles = 0 }

    // Arrays are copied in and out and never changed in place, so copies of a mesh stay independent.
    public class Mesh : Object
    {
        static readonly Vector3[] s_noVectors = new Vector3[0];

        Vector3[] m_vertices = s_noVectors;
        Vector3[] m_normals = s_noVectors;
        Vector2[] m_uv = new Vector2[0];
        Vector2[] m_uv2 = new Vector2[0];
        Color[] m_colors = new Color[0];
        int[] m_triangles = new int[0];

        public Mesh() { }

        public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = Copy(value); } }
        public Vector3[] normals { get { return (Vector3[])m_normals.Clone(); } set { m_normals = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])m_uv.Clone(); } set { m_uv = Copy(value); } }
        public Vector2[] uv1 { get { return uv2; } set { uv2 = value; } }   // Unity 4's second UV set goes by both names
        public Vector2[] uv2 { get { return (Vector2[])m_uv2.Clone(); } set { m_uv2 = Copy(value); } }
        public Color[] colors { get { return (Color[])m_colors.Clone(); } set { m_colors = Copy(value); } }
        public int[] triangles { get { return (int[])m_triangles.Clone(); } set { m_triangles = Copy(value); RecalculateBounds(); } }
        public int vertexCount { get { return m_vertices.Length; } }
        public Bounds bounds { get; set; }

        static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }

        /// <summary>
        /// The topology and submesh are ignored, so the indices replace the one triangle list,
        /// while Unity keeps an index list for each submesh.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { triangles = indices; }

        public void Clear()
        {
            m_vertices = m_normals = s_noVectors;
            m_uv = new Vector2[0];
            m_uv2 = new Vector2[0];
            m_colors = new Color[0];
            m_triangles = new int[0];
            bounds = default(Bounds);
        }

        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = default(Bounds); return; }
            Vector3 min = m_vertices[0], max = m_vertices[0];
            foreach (Vector3 v in m_vertices)
            {
                min = new Vector3(System.Math.Min(min.x, v.x), System.Math.Min(min.y, v.y), System.Math.Min(min.z, v.z));
                max = new Vector3(System.Math.Max(max.x, v.x), System.Math.Max(max.y, v.y), System.Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }
}
