// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// GameObject.CreatePrimitive: a named object with a MeshFilter holding the shape's shared mesh, a
    /// MeshRenderer with a default material and the shape's collider. Shapes match the engine's sizes:
    /// 1-unit cube, 0.5-radius sphere, 2-high cylinder and capsule, 10x10 plane (facing up), 1x1 quad
    /// (facing -Z).
    /// </summary>
    internal static class PrimitiveFactory
    {
        private const int Segments = 24;
        private static readonly Dictionary<PrimitiveType, Mesh> s_Meshes = new Dictionary<PrimitiveType, Mesh>();
        private static Material s_DefaultMaterial;

        internal static GameObject Create(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = MeshFor(type);
            if (s_DefaultMaterial == null)
            {
                s_DefaultMaterial = new Material(Shader.Find("Standard"));
                s_DefaultMaterial.name = "Default-Material";
            }
            go.AddComponent<MeshRenderer>().sharedMaterial = s_DefaultMaterial;
            switch (type)
            {
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    go.AddComponent<CapsuleCollider>();
                    break;
                default:
                    go.AddComponent<MeshCollider>();
                    break;
            }
            return go;
        }

        private static Mesh MeshFor(PrimitiveType type)
        {
            Mesh mesh;
            if (s_Meshes.TryGetValue(type, out mesh) && mesh != null)
            {
                return mesh;
            }
            Builder b = new Builder();
            switch (type)
            {
                case PrimitiveType.Cube:
                    b.Face(new Vector3(0f, 0f, -0.5f), new Vector3(0.5f, 0f, 0f), new Vector3(0f, 0.5f, 0f));
                    b.Face(new Vector3(0f, 0f, 0.5f), new Vector3(-0.5f, 0f, 0f), new Vector3(0f, 0.5f, 0f));
                    b.Face(new Vector3(0.5f, 0f, 0f), new Vector3(0f, 0f, 0.5f), new Vector3(0f, 0.5f, 0f));
                    b.Face(new Vector3(-0.5f, 0f, 0f), new Vector3(0f, 0f, -0.5f), new Vector3(0f, 0.5f, 0f));
                    b.Face(new Vector3(0f, 0.5f, 0f), new Vector3(0.5f, 0f, 0f), new Vector3(0f, 0f, 0.5f));
                    b.Face(new Vector3(0f, -0.5f, 0f), new Vector3(0.5f, 0f, 0f), new Vector3(0f, 0f, -0.5f));
                    break;
                case PrimitiveType.Quad:
                    b.Face(new Vector3(0f, 0f, 0f), new Vector3(0.5f, 0f, 0f), new Vector3(0f, 0.5f, 0f));
                    break;
                case PrimitiveType.Plane:
                    for (int x = 0; x < 10; x++)
                    {
                        for (int z = 0; z < 10; z++)
                        {
                            // Each of the 100 cells gets its own four vertices, 400 in all for 200
                            // triangles, whereas Unity's plane shares its vertices on an 11x11
                            // grid of 121.
                            b.Face(new Vector3(x - 4.5f, 0f, z - 4.5f), new Vector3(0.5f, 0f, 0f), new Vector3(0f, 0f, 0.5f));
                        }
                    }
                    break;
                case PrimitiveType.Sphere:
                    b.Revolve(Arc(0f, 0.5f, -90f, 90f, 16));
                    break;
                case PrimitiveType.Capsule:
                    List<Vector4> capsule = Arc(-0.5f, 0.5f, -90f, 0f, 8);
                    capsule.AddRange(Arc(0.5f, 0.5f, 0f, 90f, 8));
                    b.Revolve(capsule);
                    break;
                default:
                    b.Revolve(new List<Vector4> { new Vector4(0f, -1f, 0f, -1f), new Vector4(0.5f, -1f, 0f, -1f) });
                    b.Revolve(new List<Vector4> { new Vector4(0.5f, -1f, 1f, 0f), new Vector4(0.5f, 1f, 1f, 0f) });
                    b.Revolve(new List<Vector4> { new Vector4(0.5f, 1f, 0f, 1f), new Vector4(0f, 1f, 0f, 1f) });
                    break;
            }
            mesh = b.ToMesh(type.ToString());
            s_Meshes[type] = mesh;
            return mesh;
        }

        /// <summary>Profile points (radius, height, radial normal, vertical normal) along a circular arc.</summary>
        private static List<Vector4> Arc(float centerY, float radius, float fromDegrees, float toDegrees, int steps)
        {
            List<Vector4> points = new List<Vector4>();
            for (int i = 0; i <= steps; i++)
            {
                double a = (fromDegrees + (toDegrees - fromDegrees) * i / steps) * Math.PI / 180.0;
                float c = (float)Math.Cos(a);
                float s = (float)Math.Sin(a);
                points.Add(new Vector4(radius * c, centerY + radius * s, c, s));
            }
            return points;
        }

        /// <summary>Collects vertices and triangles; every triangle is wound to face along its vertex normals.</summary>
        private sealed class Builder
        {
            private readonly List<Vector3> m_Vertices = new List<Vector3>();
            private readonly List<Vector3> m_Normals = new List<Vector3>();
            private readonly List<Vector2> m_Uvs = new List<Vector2>();
            private readonly List<int> m_Triangles = new List<int>();

            public void Face(Vector3 center, Vector3 right, Vector3 up)
            {
                Vector3 normal = Vector3.Cross(up, right).normalized;
                int start = m_Vertices.Count;
                Add(center - right - up, normal, new Vector2(0f, 0f));
                Add(center - right + up, normal, new Vector2(0f, 1f));
                Add(center + right + up, normal, new Vector2(1f, 1f));
                Add(center + right - up, normal, new Vector2(1f, 0f));
                Triangle(start, start + 1, start + 2);
                Triangle(start, start + 2, start + 3);
            }

            public void Revolve(List<Vector4> profile)
            {
                int start = m_Vertices.Count;
                for (int i = 0; i < profile.Count; i++)
                {
                    Vector4 p = profile[i];
                    for (int j = 0; j <= Segments; j++)
                    {
                        double a = 2.0 * Math.PI * j / Segments;
                        float c = (float)Math.Cos(a);
                        float s = (float)Math.Sin(a);
                        Add(new Vector3(p.x * c, p.y, p.x * s), new Vector3(p.z * c, p.w, p.z * s),
                            new Vector2((float)j / Segments, (float)i / (profile.Count - 1)));
                    }
                }
                for (int i = 0; i < profile.Count - 1; i++)
                {
                    for (int j = 0; j < Segments; j++)
                    {
                        int a = start + i * (Segments + 1) + j;
                        int b = a + Segments + 1;
                        Triangle(a, b, b + 1);
                        Triangle(a, b + 1, a + 1);
                    }
                }
            }

            private void Add(Vector3 position, Vector3 normal, Vector2 uv)
            {
                m_Vertices.Add(position);
                m_Normals.Add(normal);
                m_Uvs.Add(uv);
            }

            private void Triangle(int a, int b, int c)
            {
                Vector3 pa = m_Vertices[a];
                Vector3 face = Vector3.Cross(m_Vertices[b] - pa, m_Vertices[c] - pa);
                if (face.sqrMagnitude < 1e-12f)
                {
                    return;
                }
                Vector3 normal = m_Normals[a] + m_Normals[b] + m_Normals[c];
                m_Triangles.Add(a);
                if (Vector3.Dot(face, normal) >= 0f)
                {
                    m_Triangles.Add(b);
                    m_Triangles.Add(c);
                }
                else
                {
                    m_Triangles.Add(c);
                    m_Triangles.Add(b);
                }
            }

            public Mesh ToMesh(string name)
            {
                Mesh mesh = new Mesh();
                mesh.name = name;
                mesh.vertices = m_Vertices.ToArray();
                mesh.normals = m_Normals.ToArray();
                mesh.uv = m_Uvs.ToArray();
                mesh.triangles = m_Triangles.ToArray();
                mesh.RecalculateBounds();
                return mesh;
            }
        }
    }
}
