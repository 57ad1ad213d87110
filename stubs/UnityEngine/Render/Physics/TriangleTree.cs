// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A bounding-volume tree over a mesh's triangles (all submeshes), in mesh space, for ray
    /// and box queries. Leaves hold a few triangles; inner nodes split at the median of the
    /// longest axis.
    /// </summary>
    internal sealed class TriangleTree
    {
        private const int LeafSize = 6;

        private readonly Mesh m_Mesh;
        private readonly int m_Version;
        private readonly Vector3[] m_Vertices;
        private readonly int[] m_Triangles;
        private readonly int[] m_Order;
        private readonly List<Node> m_Nodes = new List<Node>();

        public TriangleTree(Mesh mesh)
        {
            m_Mesh = mesh;
            m_Version = mesh.version;
            m_Vertices = mesh.RawVertices;
            var all = new List<int>();
            for (int s = 0; s < mesh.subMeshCount; s++)
            {
                all.AddRange(mesh.RawTriangles(s));
            }
            m_Triangles = all.ToArray();
            int count = m_Triangles.Length / 3;
            m_Order = new int[count];
            var centroids = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                m_Order[i] = i;
                centroids[i] = (A(i) + B(i) + C(i)) / 3f;
            }
            if (count > 0)
            {
                Build(0, count, centroids);
            }
        }

        public bool IsFor(Mesh mesh)
        {
            return ReferenceEquals(mesh, m_Mesh) && mesh.version == m_Version;
        }

        public Vector3 A(int triangle)
        {
            return m_Vertices[m_Triangles[triangle * 3]];
        }

        public Vector3 B(int triangle)
        {
            return m_Vertices[m_Triangles[triangle * 3 + 1]];
        }

        public Vector3 C(int triangle)
        {
            return m_Vertices[m_Triangles[triangle * 3 + 2]];
        }

        /// <summary>Nearest front-facing triangle along o + t·d with 0 &lt;= t &lt;= maxT.</summary>
        public bool Raycast(Vector3 o, Vector3 d, float maxT, out float t, out Vector3 normal)
        {
            t = maxT;
            normal = Vector3.zero;
            bool found = false;
            if (m_Nodes.Count == 0)
            {
                return false;
            }
            var inverse = new Vector3(1f / d.x, 1f / d.y, 1f / d.z);
            var stack = new Stack<int>();
            stack.Push(0);
            while (stack.Count > 0)
            {
                Node node = m_Nodes[stack.Pop()];
                if (!SlabHit(node.Min, node.Max, o, inverse, t))
                {
                    continue;
                }
                if (node.Count > 0)
                {
                    for (int i = node.Start; i < node.Start + node.Count; i++)
                    {
                        int tri = m_Order[i];
                        float hitT;
                        Vector3 faceNormal;
                        if (RayTriangle(o, d, A(tri), B(tri), C(tri), out hitT, out faceNormal) && hitT <= t)
                        {
                            t = hitT;
                            normal = faceNormal;
                            found = true;
                        }
                    }
                }
                else
                {
                    stack.Push(node.Left);
                    stack.Push(node.Right);
                }
            }
            return found;
        }

        /// <summary>Calls visit for every triangle whose node box overlaps the given box.</summary>
        public void Overlapping(Vector3 min, Vector3 max, Action<int> visit)
        {
            if (m_Nodes.Count == 0)
            {
                return;
            }
            var stack = new Stack<int>();
            stack.Push(0);
            while (stack.Count > 0)
            {
                Node node = m_Nodes[stack.Pop()];
                if (node.Min.x > max.x || node.Max.x < min.x || node.Min.y > max.y || node.Max.y < min.y
                    || node.Min.z > max.z || node.Max.z < min.z)
                {
                    continue;
                }
                if (node.Count > 0)
                {
                    for (int i = node.Start; i < node.Start + node.Count; i++)
                    {
                        visit(m_Order[i]);
                    }
                }
                else
                {
                    stack.Push(node.Left);
                    stack.Push(node.Right);
                }
            }
        }

        private int Build(int start, int count, Vector3[] centroids)
        {
            int index = m_Nodes.Count;
            m_Nodes.Add(new Node());
            Vector3 min = A(m_Order[start]);
            Vector3 max = min;
            for (int i = start; i < start + count; i++)
            {
                int tri = m_Order[i];
                min = Vector3.Min(min, Vector3.Min(A(tri), Vector3.Min(B(tri), C(tri))));
                max = Vector3.Max(max, Vector3.Max(A(tri), Vector3.Max(B(tri), C(tri))));
            }
            var node = new Node { Min = min, Max = max, Start = start, Count = count };
            if (count > LeafSize)
            {
                Vector3 extent = max - min;
                int axis = extent.x >= extent.y && extent.x >= extent.z ? 0 : (extent.y >= extent.z ? 1 : 2);
                Array.Sort(m_Order, start, count, Comparer<int>.Create((p, q) => PenetrationMath.Axis(centroids[p], axis).CompareTo(PenetrationMath.Axis(centroids[q], axis))));
                int half = count / 2;
                node.Count = 0;
                node.Left = Build(start, half, centroids);
                node.Right = Build(start + half, count - half, centroids);
            }
            m_Nodes[index] = node;
            return index;
        }

        private static bool SlabHit(Vector3 min, Vector3 max, Vector3 o, Vector3 inverse, float maxT)
        {
            float t1 = (min.x - o.x) * inverse.x;
            float t2 = (max.x - o.x) * inverse.x;
            float enter = Mathf.Min(t1, t2);
            float exit = Mathf.Max(t1, t2);
            t1 = (min.y - o.y) * inverse.y;
            t2 = (max.y - o.y) * inverse.y;
            enter = Mathf.Max(enter, Mathf.Min(t1, t2));
            exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            t1 = (min.z - o.z) * inverse.z;
            t2 = (max.z - o.z) * inverse.z;
            enter = Mathf.Max(enter, Mathf.Min(t1, t2));
            exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            // NaN from 0 * infinity (ray in a face plane) counts as a hit, to stay safe.
            return !(enter > exit) && !(exit < 0f) && !(enter > maxT);
        }

        /// <summary>Möller–Trumbore, front faces only (the face normal is Cross(b - a, c - a)).</summary>
        private static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t, out Vector3 normal)
        {
            t = 0f;
            Vector3 e1 = b - a;
            Vector3 e2 = c - a;
            normal = Vector3.Cross(e1, e2);
            if (Vector3.Dot(normal, d) >= 0f)
            {
                return false;
            }
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-12f)
            {
                return false;
            }
            float inv = 1f / det;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f)
            {
                return false;
            }
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) * inv;
            if (v < 0f || u + v > 1f)
            {
                return false;
            }
            t = Vector3.Dot(e2, q) * inv;
            normal = normal.normalized;
            return t >= 0f;
        }

        /// <summary>A tree node: a box, and either a leaf range of m_Order or two children.</summary>
        private struct Node
        {
            public Vector3 Min;
            public Vector3 Max;
            public int Start;
            public int Count;
            public int Left;
            public int Right;
        }
    }
}
