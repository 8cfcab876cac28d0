// Stands in for UnityEngine Mesh, MeshFilter, Renderer, MeshRenderer, LineRenderer and
// TrailRenderer: meshes hold their data and a local Bounds; Renderer.bounds is the world
// axis-aligned box of the object's mesh. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Meshes keep private copies of their arrays and recompute their local box whenever vertices
    /// are set. Renderer.bounds carries that box from the object's MeshFilter through its transform
    /// via WorldBounds.ofLocal. Reads of mesh and material copy shared assets once into instances
    /// owned by the component.
    /// </summary>
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private int[] m_Triangles = new int[0];
        private Color32[] m_Colors32 = new Color32[0];
        private Vector2[] m_Uv = new Vector2[0];

        public Mesh() { }

        /// <summary>Local bounds; recalculated when vertices are set, as in the engine.</summary>
        public Bounds bounds { get; set; }

        public int vertexCount { get { return m_Vertices.Length; } }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set { m_Triangles = value != null ? (int[])value.Clone() : new int[0]; }
        }

        public Color32[] colors32
        {
            get { return (Color32[])m_Colors32.Clone(); }
            set { m_Colors32 = value != null ? (Color32[])value.Clone() : new Color32[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_Uv.Clone(); }
            set { m_Uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public void GetVertices(List<Vector3> vertices)
        {
            if (vertices == null) throw new ArgumentNullException(nameof(vertices));
            vertices.Clear();
            vertices.AddRange(m_Vertices);
        }

        public void GetNormals(List<Vector3> normals)
        {
            if (normals == null) throw new ArgumentNullException(nameof(normals));
            normals.Clear();
            normals.AddRange(m_Normals);
        }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices != null ? inVertices.ToArray() : null; }
        /// <summary>
        /// The submesh index is ignored, so every call replaces the single triangle list, unlike
        /// Unity, which sets triangles per submesh.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh) { this.triangles = triangles; }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Triangles = new int[0];
            m_Colors32 = new Color32[0];
            m_Uv = new Vector2[0];
            bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            for (int i = 1; i < m_Vertices.Length; i++)
            {
                min = Vector3.Min(min, m_Vertices[i]);
                max = Vector3.Max(max, m_Vertices[i]);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Area-weighted face normals summed per vertex.</summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                if (a < 0 || b < 0 || c < 0 || a >= n.Length || b >= n.Length || c >= n.Length) continue;
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        internal Mesh copy()
        {
            Mesh m = new Mesh();
            m.name = name;
            m.m_Vertices = (Vector3[])m_Vertices.Clone();
            m.m_Normals = (Vector3[])m_Normals.Clone();
            m.m_Triangles = (int[])m_Triangles.Clone();
            m.m_Colors32 = (Color32[])m_Colors32.Clone();
            m.m_Uv = (Vector2[])m_Uv.Clone();
            m.bounds = bounds;
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_SharedMesh;
        private bool m_OwnsInstance;

        public Mesh sharedMesh
        {
            get { return m_SharedMesh; }
            set { m_SharedMesh = value; m_OwnsInstance = false; }
        }

        /// <summary>As in the engine: the first read makes a copy of the shared mesh owned by this filter.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_SharedMesh == null) return null;
                if (!m_OwnsInstance)
                {
                    Mesh copy = m_SharedMesh.copy();
                    copy.name = m_SharedMesh.name + " Instance";
                    m_SharedMesh = copy;
                    m_OwnsInstance = true;
                }
                return m_SharedMesh;
            }
            set { m_SharedMesh = value; m_OwnsInstance = true; }
        }
    }

    /// <summary>Base of the renderers: holds materials; bounds is the world AABB of the object's mesh.</summary>
    public class Renderer : Component
    {
        private static Material s_Default;
        private Material[] m_SharedMaterials;
        private bool[] m_Instanced;

        internal static Material defaultMaterial
        {
            get
            {
                if (s_Default == null) s_Default = new Material(Shader.Find("Standard")) { name = "Default-Material" };
                return s_Default;
            }
        }

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Unity's isVisible means some camera renders the object; here it only checks that the
        /// renderer is enabled and active in the hierarchy.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }
        public int sortingOrder { get; set; }
        public bool receiveShadows { get; set; } = true;

        private void ensureMaterials()
        {
            if (m_SharedMaterials == null)
            {
                m_SharedMaterials = new Material[] { defaultMaterial };
                m_Instanced = new bool[1];
            }
        }

        public Material sharedMaterial
        {
            get { ensureMaterials(); return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
            set
            {
                ensureMaterials();
                if (m_SharedMaterials.Length == 0) { m_SharedMaterials = new Material[1]; m_Instanced = new bool[1]; }
                m_SharedMaterials[0] = value;
                m_Instanced[0] = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { ensureMaterials(); return (Material[])m_SharedMaterials.Clone(); }
            set
            {
                m_SharedMaterials = value != null ? (Material[])value.Clone() : new Material[0];
                m_Instanced = new bool[m_SharedMaterials.Length];
            }
        }

        /// <summary>As in the engine: reading gives this renderer its own copy of the first material.</summary>
        public Material material
        {
            get
            {
                ensureMaterials();
                if (m_SharedMaterials.Length == 0) return null;
                instance(0);
                return m_SharedMaterials[0];
            }
            set { sharedMaterial = value; if (m_Instanced.Length > 0) m_Instanced[0] = true; }
        }

        /// <summary>As in the engine: reading gives this renderer its own copies of all its materials.</summary>
        public Material[] materials
        {
            get
            {
                ensureMaterials();
                for (int i = 0; i < m_SharedMaterials.Length; i++) instance(i);
                return (Material[])m_SharedMaterials.Clone();
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < m_Instanced.Length; i++) m_Instanced[i] = true;
            }
        }

        private void instance(int i)
        {
            if (m_Instanced[i] || m_SharedMaterials[i] == null) return;
            Material copy = new Material(m_SharedMaterials[i]);
            copy.name = m_SharedMaterials[i].name + " (Instance)";
            m_SharedMaterials[i] = copy;
            m_Instanced[i] = true;
        }

        private MaterialPropertyBlock m_Block;
        public void SetPropertyBlock(MaterialPropertyBlock properties) { m_Block = properties; }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { if (dest != null && m_Block != null) dest.copyFrom(m_Block); }

        /// <summary>World axis-aligned box of the mesh on this object (a point at the position when there is none).</summary>
        public Bounds bounds
        {
            get
            {
                if (gameObject == null) return new Bounds(Vector3.zero, Vector3.zero);
                Transform t = transform;
                Mesh mesh = localMesh();
                if (mesh == null) return new Bounds(t.position, Vector3.zero);
                return WorldBounds.ofLocal(t, mesh.bounds);
            }
        }

        /// <summary>
        /// LineRenderer and TrailRenderer do not override this, so their bounds come from a
        /// MeshFilter or collapse to a point at the position, whereas Unity's enclose the drawn
        /// line or trail.
        /// </summary>
        internal virtual Mesh localMesh()
        {
            MeshFilter mf = gameObject.GetComponent<MeshFilter>();
            return mf != null ? mf.sharedMesh : null;
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[0];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }

        public int positionCount
        {
            get { return m_Positions.Length; }
            set
            {
                Vector3[] p = new Vector3[Math.Max(0, value)];
                Array.Copy(m_Positions, p, Math.Min(p.Length, m_Positions.Length));
                m_Positions = p;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length) return;
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= m_Positions.Length) return Vector3.zero;
            return m_Positions[index];
        }

        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            for (int i = 0; i < positions.Length && i < m_Positions.Length; i++) m_Positions[i] = positions[i];
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool emitting { get; set; } = true;
        public void Clear() { }
    }

    internal static class WorldBounds
    {
        /// <summary>The world axis-aligned box around a local box carried through a transform.</summary>
        internal static Bounds ofLocal(Transform t, Bounds local)
        {
            Vector3 c = t.TransformPoint(local.center);
            Vector3 ex = t.TransformVector(new Vector3(local.extents.x, 0f, 0f));
            Vector3 ey = t.TransformVector(new Vector3(0f, local.extents.y, 0f));
            Vector3 ez = t.TransformVector(new Vector3(0f, 0f, local.extents.z));
            Vector3 h = new Vector3(
                Math.Abs(ex.x) + Math.Abs(ey.x) + Math.Abs(ez.x),
                Math.Abs(ex.y) + Math.Abs(ey.y) + Math.Abs(ez.y),
                Math.Abs(ex.z) + Math.Abs(ey.z) + Math.Abs(ez.z));
            return new Bounds(c, h * 2f);
        }
    }
}
