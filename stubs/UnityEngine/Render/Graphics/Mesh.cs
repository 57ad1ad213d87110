// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Geometry kept as plain arrays: vertices, per-vertex channels and one index list per
    /// submesh. Normals, tangents and bounds are really computed when asked to.
    /// </summary>
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Color[] m_Colors = new Color[0];
        private readonly Vector2[][] m_Uvs = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
        private BoneWeight[] m_BoneWeights = new BoneWeight[0];
        private Matrix4x4[] m_Bindposes = new Matrix4x4[0];
        private List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        private Bounds m_Bounds;
        private bool m_Readable = true;
        private int m_Version;

        public Mesh()
        {
        }

        /// <summary>Grows by one whenever the geometry changes (lets colliders refresh caches).</summary>
        internal int version
        {
            get { return m_Version; }
        }

        public bool isReadable
        {
            get { return m_Readable; }
        }

        /// <summary>
        /// Only kept as set: the 16-bit format still takes more than 65535 vertices here, which
        /// Unity does not allow.
        /// </summary>
        public IndexFormat indexFormat { get; set; }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { SetVertices(value); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            // Any length is taken for normals, tangents, colours and uvs here; Unity refuses an
            // array whose size differs from the vertex count.
            set { m_Normals = CopyOf(value); }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])m_Tangents.Clone(); }
            set { m_Tangents = CopyOf(value); }
        }

        public Color[] colors
        {
            get { return (Color[])m_Colors.Clone(); }
            set { m_Colors = CopyOf(value); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_Uvs[0].Clone(); }
            set { m_Uvs[0] = CopyOf(value); }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])m_Uvs[1].Clone(); }
            set { m_Uvs[1] = CopyOf(value); }
        }

        public BoneWeight[] boneWeights
        {
            get { return (BoneWeight[])m_BoneWeights.Clone(); }
            set { m_BoneWeights = CopyOf(value); }
        }

        public Matrix4x4[] bindposes
        {
            get { return (Matrix4x4[])m_Bindposes.Clone(); }
            set { m_Bindposes = CopyOf(value); }
        }

        /// <summary>Every submesh's indices, one after the other.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] sub in m_SubMeshes)
                {
                    all.AddRange(sub);
                }
                return all.ToArray();
            }
            set
            {
                // No index is checked against the vertex count here, unlike in SetTriangles; Unity
                // rejects out-of-range indices with an error.
                m_SubMeshes = new List<int[]> { CopyOf(value) };
                Changed();
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }
                while (m_SubMeshes.Count > value)
                {
                    m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                }
                while (m_SubMeshes.Count < value)
                {
                    m_SubMeshes.Add(new int[0]);
                }
                Changed();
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
            m_Colors = new Color[0];
            for (int i = 0; i < m_Uvs.Length; i++)
            {
                m_Uvs[i] = new Vector2[0];
            }
            m_BoneWeights = new BoneWeight[0];
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Bounds = new Bounds();
            Changed();
        }

        public void SetVertices(Vector3[] inVertices)
        {
            m_Vertices = CopyOf(inVertices);
            Changed();
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            m_Vertices = inVertices.ToArray();
            Changed();
        }

        public void GetVertices(List<Vector3> result)
        {
            result.Clear();
            result.AddRange(m_Vertices);
        }

        public void SetNormals(List<Vector3> inNormals)
        {
            m_Normals = inNormals.ToArray();
        }

        public void SetTangents(List<Vector4> inTangents)
        {
            m_Tangents = inTangents.ToArray();
        }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only channels 0 to 3 exist here, so a higher channel throws; Unity accepts channels
            // up to 7.
            m_Uvs[channel] = uvs.ToArray();
        }

        public void SetTriangles(int[] indices, int submesh)
        {
            SetTriangles(indices, submesh, true);
        }

        public void SetTriangles(List<int> indices, int submesh)
        {
            SetTriangles(indices.ToArray(), submesh, true);
        }

        public void SetTriangles(int[] indices, int submesh, bool calculateBounds)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(submesh), "Submesh index out of range (subMeshCount is " + m_SubMeshes.Count + ").");
            }
            // Only the index range is checked; an index count that is not a multiple of three is
            // kept here, while Unity refuses it with an error.
            foreach (int index in indices)
            {
                if (index < 0 || index >= m_Vertices.Length)
                {
                    throw new ArgumentException("Mesh " + name + ": triangle index " + index + " is out of the " + m_Vertices.Length + " vertices.");
                }
            }
            m_SubMeshes[submesh] = CopyOf(indices);
            Changed();
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh)
        {
            return (int[])m_SubMeshes[submesh].Clone();
        }

        /// <summary>The submesh's indices without copying (for the physics stand-in).</summary>
        internal int[] RawTriangles(int submesh)
        {
            return m_SubMeshes[submesh];
        }

        internal Vector3[] RawVertices
        {
            get { return m_Vertices; }
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds();
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Per-vertex normals: the area-weighted sum of the adjacent faces' normals.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[m_Vertices.Length];
            foreach (int[] sub in m_SubMeshes)
            {
                for (int i = 0; i + 2 < sub.Length; i += 3)
                {
                    Vector3 a = m_Vertices[sub[i]];
                    Vector3 face = Vector3.Cross(m_Vertices[sub[i + 1]] - a, m_Vertices[sub[i + 2]] - a);
                    sums[sub[i]] += face;
                    sums[sub[i + 1]] += face;
                    sums[sub[i + 2]] += face;
                }
            }
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            m_Normals = sums;
        }

        /// <summary>Only a hint for the GPU upload; nothing to do here.</summary>
        public void MarkDynamic()
        {
        }

        /// <summary>Marking the mesh no longer readable is kept: isReadable turns false.</summary>
        public void UploadMeshData(bool markNoLongerReadable)
        {
            if (markNoLongerReadable)
            {
                // Only the flag changes: the arrays can still be read and written from script,
                // where Unity refuses access to a non-readable mesh's data.
                m_Readable = false;
            }
        }

        /// <summary>
        /// Joins the given meshes' submeshes into this one, moved by each instance's matrix when
        /// useMatrices is set, into one submesh when mergeSubMeshes is set.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            // Only positions, normals, the first uv channel and indices are joined; tangents,
            // colours, the second uv channel and bone weights end up empty, while Unity combines
            // those channels too.
            var positions = new List<Vector3>();
            var normalsOut = new List<Vector3>();
            var uvOut = new List<Vector2>();
            var subs = new List<int[]>();
            var merged = new List<int>();
            bool allNormals = true;
            bool allUvs = true;
            foreach (CombineInstance instance in combine)
            {
                Mesh source = instance.mesh;
                if (source == null)
                {
                    continue;
                }
                int offset = positions.Count;
                Matrix4x4 m = useMatrices ? instance.transform : Matrix4x4.identity;
                foreach (Vector3 v in source.m_Vertices)
                {
                    positions.Add(m.MultiplyPoint3x4(v));
                }
                allNormals &= source.m_Normals.Length == source.m_Vertices.Length;
                allUvs &= source.m_Uvs[0].Length == source.m_Vertices.Length;
                if (allNormals)
                {
                    foreach (Vector3 n in source.m_Normals)
                    {
                        normalsOut.Add(m.MultiplyVector(n).normalized);
                    }
                }
                if (allUvs)
                {
                    uvOut.AddRange(source.m_Uvs[0]);
                }
                int[] indices = source.m_SubMeshes[instance.subMeshIndex];
                var moved = new int[indices.Length];
                for (int i = 0; i < indices.Length; i++)
                {
                    moved[i] = indices[i] + offset;
                }
                if (mergeSubMeshes)
                {
                    merged.AddRange(moved);
                }
                else
                {
                    subs.Add(moved);
                }
            }
            Clear();
            m_Vertices = positions.ToArray();
            if (allNormals)
            {
                m_Normals = normalsOut.ToArray();
            }
            if (allUvs)
            {
                m_Uvs[0] = uvOut.ToArray();
            }
            m_SubMeshes = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : subs;
            if (m_SubMeshes.Count == 0)
            {
                m_SubMeshes.Add(new int[0]);
            }
            Changed();
            RecalculateBounds();
        }

        private void Changed()
        {
            m_Version++;
        }

        private static T[] CopyOf<T>(T[] source)
        {
            return source == null ? new T[0] : (T[])source.Clone();
        }
    }
}
