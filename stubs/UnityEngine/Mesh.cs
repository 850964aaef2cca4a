// Stand-in for the Unity engine (UnityEngine): Mesh as plain vertex data, MeshFilter, and Renderer/MeshRenderer that hold materials.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Arrays are copied in and out, as the engine does; bounds are computed by RecalculateBounds
    // and when triangles are set.
    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_Uv = new Vector2[0];
        Vector2[] m_Uv2 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;

        public Mesh()
        {
        }

        public int vertexCount { get { return m_Vertices.Length; } }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = Checked(value, "normals"); }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])m_Tangents.Clone(); }
            set { m_Tangents = Checked(value, "tangents"); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_Uv.Clone(); }
            set { m_Uv = Checked(value, "uv"); }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])m_Uv2.Clone(); }
            set { m_Uv2 = Checked(value, "uv2"); }
        }

        public Color[] colors
        {
            get { return (Color[])m_Colors.Clone(); }
            set { m_Colors = Checked(value, "colors"); }
        }

        // Per-vertex arrays must match the vertex count (or be empty).
        T[] Checked<T>(T[] value, string what)
        {
            if (value == null || value.Length == 0)
            {
                return new T[0];
            }
            if (value.Length != m_Vertices.Length)
            {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return (T[])(object)GetArray(what);
            }
            return (T[])value.Clone();
        }

        Array GetArray(string what)
        {
            switch (what)
            {
                case "normals": return m_Normals;
                case "tangents": return m_Tangents;
                case "uv": return m_Uv;
                case "uv2": return m_Uv2;
                default: return m_Colors;
            }
        }

        // All submeshes' indices together.
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] t in m_SubMeshes)
                {
                    all.AddRange(t);
                }
                return all.ToArray();
            }
            set
            {
                int[] t = value ?? new int[0];
                if (!IndicesValid(t))
                {
                    return;
                }
                m_SubMeshes = new List<int[]> { (int[])t.Clone() };
                RecalculateBounds();
            }
        }

        bool IndicesValid(int[] t)
        {
            if (t.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int i in t)
            {
                if (i < 0 || i >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return false;
                }
            }
            return true;
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                int n = Math.Max(1, value);
                while (m_SubMeshes.Count < n)
                {
                    m_SubMeshes.Add(new int[0]);
                }
                if (m_SubMeshes.Count > n)
                {
                    m_SubMeshes.RemoveRange(n, m_SubMeshes.Count - n);
                }
            }
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            int[] t = triangles ?? new int[0];
            if (IndicesValid(t))
            {
                m_SubMeshes[submesh] = (int[])t.Clone();
                RecalculateBounds();
            }
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Uv = new Vector2[0];
            m_Uv2 = new Vector2[0];
            m_Colors = new Color[0];
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds();
                return;
            }
            Vector3 lo = m_Vertices[0], hi = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            Bounds b = new Bounds();
            b.SetMinMax(lo, hi);
            m_Bounds = b;
        }

        // Area-weighted face normals summed per vertex.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            foreach (int[] t in m_SubMeshes)
            {
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
                    Vector3 face = Vector3.Cross(b - a, c - a);
                    n[t[i]] += face;
                    n[t[i + 1]] += face;
                    n[t[i + 2]] += face;
                }
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            m_Normals = n;
        }

        /// <summary>
        /// Empty in this stub. In Unity, MarkDynamic only hints that the mesh will be updated
        /// often, so the mesh data comes out the same either way.
        /// </summary>
        public void MarkDynamic()
        {
        }

        /// <summary>
        /// Empty in this stub, whereas Unity reorders the mesh's vertices and indices for
        /// rendering. Code that relies on vertex order staying the same after this call holds here
        /// but not in Unity.
        /// </summary>
        public void Optimize()
        {
        }

        // Appends every instance's mesh (moved by its transform when useMatrices) into this one.
        public void CombineMeshes(CombineInstance[] combine)
        {
            CombineMeshes(combine, true, true);
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
        {
            CombineMeshes(combine, mergeSubMeshes, true);
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            List<Vector3> verts = new List<Vector3>();
            List<Vector3> norms = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<Vector2> uvs2 = new List<Vector2>();
            List<Color> cols = new List<Color>();
            List<int[]> subs = new List<int[]>();
            List<int> merged = new List<int>();
            bool allNormals = true, allUv = true, allUv2 = true, allColors = true;
            foreach (CombineInstance ci in combine ?? new CombineInstance[0])
            {
                Mesh m = ci.mesh;
                if (!IsAlive(m))
                {
                    continue;
                }
                allNormals &= m.m_Normals.Length == m.m_Vertices.Length;
                allUv &= m.m_Uv.Length == m.m_Vertices.Length;
                allUv2 &= m.m_Uv2.Length == m.m_Vertices.Length;
                allColors &= m.m_Colors.Length == m.m_Vertices.Length;
            }
            foreach (CombineInstance ci in combine ?? new CombineInstance[0])
            {
                Mesh m = ci.mesh;
                if (!IsAlive(m))
                {
                    continue;
                }
                int offset = verts.Count;
                Matrix4x4 mat = ci.transform;
                foreach (Vector3 v in m.m_Vertices)
                {
                    verts.Add(useMatrices ? mat.MultiplyPoint3x4(v) : v);
                }
                if (allNormals)
                {
                    foreach (Vector3 v in m.m_Normals)
                    {
                        norms.Add(useMatrices ? mat.MultiplyVector(v).normalized : v);
                    }
                }
                if (allUv)
                {
                    uvs.AddRange(m.m_Uv);
                }
                if (allUv2)
                {
                    uvs2.AddRange(m.m_Uv2);
                }
                if (allColors)
                {
                    cols.AddRange(m.m_Colors);
                }
                int from = ci.subMeshIndex >= 0 && ci.subMeshIndex < m.m_SubMeshes.Count ? ci.subMeshIndex : 0;
                int[] src = m.m_SubMeshes[from];
                int[] shifted = new int[src.Length];
                for (int i = 0; i < src.Length; i++)
                {
                    shifted[i] = src[i] + offset;
                }
                if (mergeSubMeshes)
                {
                    merged.AddRange(shifted);
                }
                else
                {
                    subs.Add(shifted);
                }
            }
            // Clear() empties the tangents and nothing below refills them, so the combined mesh
            // never has tangents in this stub, whereas Unity carries tangents into the combined
            // mesh.
            Clear();
            m_Vertices = verts.ToArray();
            m_Normals = allNormals ? norms.ToArray() : new Vector3[0];
            m_Uv = allUv ? uvs.ToArray() : new Vector2[0];
            m_Uv2 = allUv2 ? uvs2.ToArray() : new Vector2[0];
            m_Colors = allColors ? cols.ToArray() : new Color[0];
            if (mergeSubMeshes)
            {
                m_SubMeshes = new List<int[]> { merged.ToArray() };
            }
            else
            {
                m_SubMeshes = subs.Count > 0 ? subs : new List<int[]> { new int[0] };
            }
            RecalculateBounds();
        }

        internal override Object CloneAsset()
        {
            Mesh copy = (Mesh)base.CloneAsset();
            copy.m_SubMeshes = new List<int[]>();
            foreach (int[] t in m_SubMeshes)
            {
                copy.m_SubMeshes.Add((int[])t.Clone());
            }
            return copy;
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }

        public int subMeshIndex { get; set; }

        public Matrix4x4 transform { get; set; }
    }

    // The mesh a renderer on the same object shows. mesh gives this filter its own copy of a
    // shared mesh the first time it is read, as the engine does.
    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Owned;

        internal override void OnClonedInternal()
        {
            m_Owned = false;
        }

        public Mesh sharedMesh
        {
            get { return IsAlive(m_Mesh) ? m_Mesh : null; }
            set
            {
                m_Mesh = value;
                m_Owned = false;
            }
        }

        public Mesh mesh
        {
            get
            {
                if (!IsAlive(m_Mesh))
                {
                    m_Mesh = new Mesh();
                    m_Owned = true;
                }
                else if (!m_Owned)
                {
                    Mesh copy = (Mesh)m_Mesh.CloneAsset();
                    copy.m_Name = m_Mesh.m_Name + " Instance";
                    m_Mesh = copy;
                    m_Owned = true;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                m_Owned = true;
            }
        }
    }

    // Materials by slot; material and materials give this renderer its own copies of shared
    // materials the first time they are read, as the engine does.
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool[] m_Owned = new bool[0];
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        internal override void OnClonedInternal()
        {
            m_Owned = new bool[m_Materials.Length];
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 && IsAlive(m_Materials[0]) ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                    m_Owned = new bool[1];
                }
                m_Materials[0] = value;
                m_Owned[0] = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                m_Owned = new bool[m_Materials.Length];
            }
        }

        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || !IsAlive(m_Materials[0]))
                {
                    return null;
                }
                return Own(0);
            }
            set
            {
                sharedMaterial = value;
                m_Owned[0] = true;
            }
        }

        public Material[] materials
        {
            get
            {
                Material[] result = new Material[m_Materials.Length];
                for (int i = 0; i < m_Materials.Length; i++)
                {
                    result[i] = IsAlive(m_Materials[i]) ? Own(i) : null;
                }
                return result;
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < m_Owned.Length; i++)
                {
                    m_Owned[i] = true;
                }
            }
        }

        Material Own(int i)
        {
            if (!m_Owned[i])
            {
                Material copy = new Material(m_Materials[i]);
                copy.m_Name = m_Materials[i].m_Name + " (Instance)";
                m_Materials[i] = copy;
                m_Owned[i] = true;
            }
            return m_Materials[i];
        }

        // The world-space box around the mesh of the MeshFilter on the same object.
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = m_GameObject != null ? m_GameObject.GetComponent<MeshFilter>() : null;
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                Transform t = transform;
                if (mesh == null || t == null)
                {
                    return new Bounds(t != null ? t.position : Vector3.zero, Vector3.zero);
                }
                Bounds local = mesh.bounds;
                Matrix4x4 m = t.localToWorldMatrix;
                Vector3 lo = local.min, hi = local.max;
                Bounds result = new Bounds(m.MultiplyPoint3x4(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    result.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
                }
                return result;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
