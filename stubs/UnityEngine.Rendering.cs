// Stand-in for the Unity engine: rendering (renderers, meshes, materials, sprites, camera, particles, gizmos), URP Volume and VFX Graph's VisualEffect.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    public enum IndexFormat { UInt16, UInt32 }

    // URP post-processing volume; only its blend weight is used.
    public class Volume : MonoBehaviour
    {
        public float weight = 1f;
    }
}

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        // Stand-in only: the events sent, in order.
        [NonSerialized] public List<string> sentEvents = new List<string>();

        public void SendEvent(string eventName)
        {
            sentEvents.Add(eventName);
        }
    }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Find never fails here: any name, even one that matches no shader, gives a new Shader
        /// carrying that name, unlike Unity, which returns null when no shader of that name is
        /// found.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class Sprite : Object { }

    public class Material : Object
    {
        // Colors and vectors share one store, as in Unity.
        private Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            vectors = new Dictionary<string, Vector4>(source.vectors);
        }

        public void SetVector(string name, Vector4 value) { vectors[name] = value; }

        public Vector4 GetVector(string name)
        {
            return vectors.TryGetValue(name, out Vector4 v) ? v : Vector4.zero;
        }

        public void SetColor(string name, Color value) { vectors[name] = new Vector4(value.r, value.g, value.b, value.a); }

        public Color GetColor(string name)
        {
            Vector4 v = GetVector(name);
            return new Color(v.x, v.y, v.z, v.w);
        }
    }

    public abstract class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        // Materials this renderer made for itself through .material / .materials.
        [NonSerialized] private HashSet<Material> m_Instances;

        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public uint renderingLayerMask { get; set; } = 1;
        [field: SerializeField] public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        [field: SerializeField] public int sortingOrder { get; set; }

        private Material[] Mats
        {
            get { return m_Materials ?? (m_Materials = new Material[0]); }
        }

        private Material Instance(int i)
        {
            if (m_Instances == null) m_Instances = new HashSet<Material>();
            Material m = Mats[i];
            if (m == null || m_Instances.Contains(m)) return m;
            Material inst = new Material(m) { name = m.name + " (Instance)" };
            m_Instances.Add(inst);
            Mats[i] = inst;
            return inst;
        }

        public Material sharedMaterial
        {
            get { return Mats.Length > 0 ? Mats[0] : null; }
            set
            {
                if (Mats.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material material
        {
            get { return Mats.Length > 0 ? Instance(0) : null; }
            set { sharedMaterial = value; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])Mats.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < Mats.Length; i++) Instance(i);
                return (Material[])Mats.Clone();
            }
            set { sharedMaterials = value; }
        }

        public void GetSharedMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(Mats);
        }

        public void SetSharedMaterials(List<Material> materials)
        {
            m_Materials = materials.ToArray();
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] private Transform[] m_Bones = new Transform[0];

        [field: SerializeField] public Mesh sharedMesh { get; set; }
        [field: SerializeField] public bool updateWhenOffscreen { get; set; }

        public Transform[] bones
        {
            get { return m_Bones == null ? new Transform[0] : (Transform[])m_Bones.Clone(); }
            set { m_Bones = value == null ? new Transform[0] : (Transform[])value.Clone(); }
        }
    }

    public class SpriteRenderer : Renderer
    {
        [field: SerializeField] public Sprite sprite { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = new Vector3[2];

        [field: SerializeField] public float startWidth { get; set; } = 1f;
        [field: SerializeField] public float endWidth { get; set; } = 1f;

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
                throw new ArgumentOutOfRangeException(nameof(index), "LineRenderer.SetPosition index out of bounds");
            m_Positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return m_Positions[index];
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        [NonSerialized] private Mesh m_Owned;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        // Like Unity: the first read makes a copy of the shared mesh that this filter owns.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !ReferenceEquals(m_Mesh, m_Owned))
                {
                    m_Owned = m_Mesh.Duplicate();
                    m_Owned.name = m_Mesh.name + " Instance";
                    m_Mesh = m_Owned;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Owned = value; }
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public class Mesh : Object
    {
        // Arrays are only ever replaced, never written in place, so shallow copies stay independent.
        [SerializeField] private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] private Vector3[] m_Normals = new Vector3[0];
        [SerializeField] private Vector4[] m_Tangents = new Vector4[0];
        [SerializeField] private Vector2[] m_UV = new Vector2[0];
        [SerializeField] private int[][] m_SubMeshes = { new int[0] };
        [SerializeField] private Bounds m_Bounds;
        [SerializeField] private Rendering.IndexFormat m_IndexFormat;

        internal Mesh Duplicate()
        {
            return new Mesh
            {
                m_Vertices = m_Vertices, m_Normals = m_Normals, m_Tangents = m_Tangents, m_UV = m_UV,
                m_SubMeshes = m_SubMeshes, m_Bounds = m_Bounds, m_IndexFormat = m_IndexFormat, name = name
            };
        }

        public Rendering.IndexFormat indexFormat { get { return m_IndexFormat; } set { m_IndexFormat = value; } }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }
        public int subMeshCount { get { return m_SubMeshes.Length; } }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = Copy(value); } }
        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { m_Normals = Copy(value); } }
        public Vector4[] tangents { get { return (Vector4[])m_Tangents.Clone(); } set { m_Tangents = Copy(value); } }
        public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = Copy(value); } }

        // All submeshes one after another; setting makes a single submesh and recalculates bounds.
        public int[] triangles
        {
            get { return m_SubMeshes.SelectMany(s => s).ToArray(); }
            set
            {
                m_SubMeshes = new[] { Copy(value) };
                RecalculateBounds();
            }
        }

        private static T[] Copy<T>(T[] a)
        {
            return a == null ? new T[0] : (T[])a.Clone();
        }

        public void SetVertices(List<Vector3> inVertices) { m_Vertices = inVertices.ToArray(); }
        public void SetNormals(List<Vector3> inNormals) { m_Normals = inNormals.ToArray(); }
        public void SetTangents(List<Vector4> inTangents) { m_Tangents = inTangents.ToArray(); }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only UV channel 0 is kept here, and any other channel throws NotSupportedException,
            // unlike Unity, which accepts UV channels 0 to 7.
            if (channel != 0) throw new NotSupportedException("Mesh stand-in keeps UV channel 0 only");
            m_UV = uvs.ToArray();
        }

        public int[] GetTriangles(int submesh)
        {
            return (int[])m_SubMeshes[submesh].Clone();
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            int[][] subs = m_SubMeshes;
            if (submesh >= subs.Length) Array.Resize(ref subs, submesh + 1);
            else subs = (int[][])subs.Clone();
            for (int i = 0; i < subs.Length; i++) if (subs[i] == null) subs[i] = new int[0];
            subs[submesh] = Copy(triangles);
            m_SubMeshes = subs;
            if (calculateBounds) RecalculateBounds();
        }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true)
        {
            SetTriangles(triangles.ToArray(), submesh, calculateBounds);
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Area-weighted face normals summed per vertex; clockwise triangles face the viewer.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            foreach (int[] tris in m_SubMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 a = m_Vertices[tris[i]], b = m_Vertices[tris[i + 1]], c = m_Vertices[tris[i + 2]];
                    Vector3 face = Vector3.Cross(b - a, c - a);
                    n[tris[i]] += face;
                    n[tris[i + 1]] += face;
                    n[tris[i + 2]] += face;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        // Tangents from UV 0 and the normals, with w = +1 or -1 for the bitangent's handedness.
        public void RecalculateTangents()
        {
            int count = m_Vertices.Length;
            Vector3[] tan = new Vector3[count], bit = new Vector3[count];
            if (m_UV.Length == count)
            {
                foreach (int[] tris in m_SubMeshes)
                {
                    for (int i = 0; i + 2 < tris.Length; i += 3)
                    {
                        int i0 = tris[i], i1 = tris[i + 1], i2 = tris[i + 2];
                        Vector3 e1 = m_Vertices[i1] - m_Vertices[i0], e2 = m_Vertices[i2] - m_Vertices[i0];
                        Vector2 d1 = m_UV[i1] - m_UV[i0], d2 = m_UV[i2] - m_UV[i0];
                        float det = d1.x * d2.y - d2.x * d1.y;
                        if (Math.Abs(det) < 1e-12f) continue;
                        float r = 1f / det;
                        Vector3 t = (e1 * d2.y - e2 * d1.y) * r;
                        Vector3 b = (e2 * d1.x - e1 * d2.x) * r;
                        tan[i0] += t; tan[i1] += t; tan[i2] += t;
                        bit[i0] += b; bit[i1] += b; bit[i2] += b;
                    }
                }
            }
            Vector4[] result = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                Vector3 n = i < m_Normals.Length ? m_Normals[i] : Vector3.zero;
                Vector3 t = (tan[i] - n * Vector3.Dot(n, tan[i])).normalized;
                float w = Vector3.Dot(Vector3.Cross(n, t), bit[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            m_Tangents = result;
        }

        // Appends every instance's vertices (moved by its transform) and the triangles of its
        // subMeshIndex, into one submesh or one submesh per instance.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tans = new List<Vector4>();
            var uvs = new List<Vector2>();
            var subs = new List<List<int>>();
            bool anyNormals = false, anyTangents = false, anyUV = false;
            if (mergeSubMeshes) subs.Add(new List<int>());

            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int start = verts.Count;
                int n = m.m_Vertices.Length;
                Matrix4x4 mx = ci.transform;
                for (int i = 0; i < n; i++)
                {
                    verts.Add(useMatrices ? mx.MultiplyPoint3x4(m.m_Vertices[i]) : m.m_Vertices[i]);
                    if (m.m_Normals.Length == n)
                        norms.Add(useMatrices ? mx.MultiplyVector(m.m_Normals[i]).normalized : m.m_Normals[i]);
                    else
                        norms.Add(Vector3.zero);
                    if (m.m_Tangents.Length == n)
                    {
                        Vector4 t = m.m_Tangents[i];
                        Vector3 t3 = new Vector3(t.x, t.y, t.z);
                        if (useMatrices) t3 = mx.MultiplyVector(t3).normalized;
                        tans.Add(new Vector4(t3.x, t3.y, t3.z, t.w));
                    }
                    else
                        tans.Add(Vector4.zero);
                    uvs.Add(m.m_UV.Length == n ? m.m_UV[i] : Vector2.zero);
                }
                anyNormals |= m.m_Normals.Length == n && n > 0;
                anyTangents |= m.m_Tangents.Length == n && n > 0;
                anyUV |= m.m_UV.Length == n && n > 0;

                List<int> target = mergeSubMeshes ? subs[0] : new List<int>();
                if (!mergeSubMeshes) subs.Add(target);
                if (ci.subMeshIndex >= 0 && ci.subMeshIndex < m.m_SubMeshes.Length)
                    foreach (int index in m.m_SubMeshes[ci.subMeshIndex]) target.Add(index + start);
            }

            m_Vertices = verts.ToArray();
            m_Normals = anyNormals ? norms.ToArray() : new Vector3[0];
            m_Tangents = anyTangents ? tans.ToArray() : new Vector4[0];
            m_UV = anyUV ? uvs.ToArray() : new Vector2[0];
            m_SubMeshes = subs.Count == 0 ? new[] { new int[0] } : subs.Select(s => s.ToArray()).ToArray();
            RecalculateBounds();
        }
    }

    public class ParticleSystem : Component
    {
        // Stand-in only: how many times Play was called.
        [NonSerialized] public int playCount;

        /// <summary>
        /// The withChildren argument is ignored and nothing is emitted; in Unity, Play starts the
        /// system and, when withChildren is true, its child particle systems as well.
        /// </summary>
        public void Play(bool withChildren = true)
        {
            playCount++;
        }
    }

    public class Camera : Behaviour
    {
        [field: SerializeField] public float fieldOfView { get; set; } = 60f;

        /// <summary>
        /// These are always the full screen size here, whereas in Unity pixelWidth and pixelHeight
        /// follow the camera's viewport rect, and the target texture when one is set.
        /// </summary>
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in Host.Live<Camera>())
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // Perspective projection to pixels (origin bottom-left); z is the depth along the view.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // This is always a perspective projection, since this stub has no orthographic mode,
            // while Unity also projects for orthographic cameras.
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
            float w = pixelWidth, h = pixelHeight;
            float depth = Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            float nx = local.x / (depth * tan * (w / h));
            float ny = local.y / (depth * tan);
            return new Vector3((nx + 1f) * 0.5f * w, (ny + 1f) * 0.5f * h, local.z);
        }
    }

    // Editor-only drawing; nothing is drawn here.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }

        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
