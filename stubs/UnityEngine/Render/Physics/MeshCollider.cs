// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>
    /// A collider made of a mesh's triangles (the MeshFilter's mesh until one is assigned). Rays
    /// hit front faces only, found through a bounding-volume tree built per mesh version.
    /// </summary>
    public sealed class MeshCollider : Collider
    {
        private Mesh m_Mesh;
        private bool m_MeshAssigned;
        private TriangleTree m_Tree;

        public Mesh sharedMesh
        {
            get
            {
                if (m_MeshAssigned)
                {
                    return m_Mesh;
                }
                MeshFilter filter = gameObject != null ? GetComponent<MeshFilter>() : null;
                return filter != null ? filter.sharedMesh : null;
            }
            set
            {
                m_Mesh = value;
                m_MeshAssigned = true;
            }
        }

        /// <summary>The triangle tree of the current mesh in its own space, or null without a mesh.</summary>
        internal TriangleTree Tree
        {
            get
            {
                Mesh mesh = sharedMesh;
                if (mesh == null)
                {
                    return null;
                }
                if (m_Tree == null || !m_Tree.IsFor(mesh))
                {
                    m_Tree = new TriangleTree(mesh);
                }
                return m_Tree;
            }
        }

        internal override bool RayTest(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            TriangleTree tree = Tree;
            if (tree == null)
            {
                return false;
            }
            // The parameter along the ray is the same in mesh space, as the map is affine.
            Matrix4x4 toMesh = transform.localToWorldMatrix.inverse;
            Vector3 localNormal;
            if (!tree.Raycast(toMesh.MultiplyPoint3x4(ray.origin), toMesh.MultiplyVector(ray.direction), maxDistance, out distance, out localNormal))
            {
                return false;
            }
            // Normals go back to world space through the inverse transpose.
            Vector4 c0 = toMesh.GetRow(0);
            Vector4 c1 = toMesh.GetRow(1);
            Vector4 c2 = toMesh.GetRow(2);
            normal = (new Vector3(c0.x, c0.y, c0.z) * localNormal.x
                    + new Vector3(c1.x, c1.y, c1.z) * localNormal.y
                    + new Vector3(c2.x, c2.y, c2.z) * localNormal.z).normalized;
            return true;
        }
    }
}
