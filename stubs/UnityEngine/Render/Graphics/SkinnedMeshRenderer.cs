// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>
    /// A mesh bent by bones. Its bounds come from localBounds (the mesh's bounds until set) around
    /// the root bone; BakeMesh really skins the vertices with the bones' current poses.
    /// </summary>
    public class SkinnedMeshRenderer : Renderer
    {
        private Mesh m_SharedMesh;
        private Bounds m_LocalBounds;
        private bool m_LocalBoundsSet;

        public Mesh sharedMesh
        {
            get { return m_SharedMesh; }
            set { m_SharedMesh = value; }
        }

        public Transform[] bones { get; set; } = new Transform[0];

        public Transform rootBone { get; set; }

        public SkinQuality quality { get; set; }

        public bool updateWhenOffscreen { get; set; }

        public Bounds localBounds
        {
            get
            {
                if (m_LocalBoundsSet || m_SharedMesh == null)
                {
                    return m_LocalBounds;
                }
                return m_SharedMesh.bounds;
            }
            set
            {
                m_LocalBounds = value;
                m_LocalBoundsSet = true;
            }
        }

        /// <summary>
        /// Writes the posed mesh into mesh, in this renderer's local space: each vertex is moved
        /// by its weighted bones (bone to world times the bind pose), without bones as it is.
        /// </summary>
        public void BakeMesh(Mesh mesh)
        {
            mesh.Clear();
            if (m_SharedMesh == null)
            {
                return;
            }
            Vector3[] source = m_SharedMesh.vertices;
            BoneWeight[] weights = m_SharedMesh.boneWeights;
            Matrix4x4[] bindposes = m_SharedMesh.bindposes;
            Transform[] boneList = bones ?? new Transform[0];
            var posed = new Vector3[source.Length];
            if (weights.Length == source.Length && boneList.Length > 0)
            {
                Matrix4x4 worldToLocal = transform.localToWorldMatrix.inverse;
                var skin = new Matrix4x4[boneList.Length];
                for (int b = 0; b < boneList.Length; b++)
                {
                    Matrix4x4 bind = b < bindposes.Length ? bindposes[b] : Matrix4x4.identity;
                    Matrix4x4 boneToWorld = boneList[b] != null ? boneList[b].localToWorldMatrix : transform.localToWorldMatrix;
                    skin[b] = worldToLocal * boneToWorld * bind;
                }
                for (int i = 0; i < source.Length; i++)
                {
                    BoneWeight w = weights[i];
                    posed[i] = Skinned(skin, w.boneIndex0, w.weight0, source[i])
                             + Skinned(skin, w.boneIndex1, w.weight1, source[i])
                             + Skinned(skin, w.boneIndex2, w.weight2, source[i])
                             + Skinned(skin, w.boneIndex3, w.weight3, source[i]);
                }
            }
            else
            {
                source.CopyTo(posed, 0);
            }
            mesh.SetVertices(posed);
            mesh.subMeshCount = m_SharedMesh.subMeshCount;
            for (int s = 0; s < m_SharedMesh.subMeshCount; s++)
            {
                mesh.SetTriangles(m_SharedMesh.GetTriangles(s), s, false);
            }
            mesh.uv = m_SharedMesh.uv;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }

        internal override Bounds WorldBounds()
        {
            Transform root = rootBone != null ? rootBone : transform;
            return BoundsMath.Transform(root.localToWorldMatrix, localBounds);
        }

        private static Vector3 Skinned(Matrix4x4[] skin, int bone, float weight, Vector3 vertex)
        {
            if (weight == 0f || bone < 0 || bone >= skin.Length)
            {
                return Vector3.zero;
            }
            return skin[bone].MultiplyPoint3x4(vertex) * weight;
        }
    }
}
