/*
 * Gives every bench under a stand its own texture shift, tiling, optional mirroring and faded blue
 * tint through a MaterialPropertyBlock, leaving the shared material untouched. Apply collects the
 * matching renderers and, when splitting is on, cuts each readable single-material mesh into
 * planks: coincident vertices are welded, triangles are joined with union-find, and each joined
 * group gets its own child object and mesh. Each piece is painted from a seed hashed from the
 * stand and bench names plus the piece's mesh-space centre, so the same scene gets the same look
 * every time. The meshes created here are kept in a list and destroyed in OnDestroy. A later Apply
 * reuses the existing Plank children instead of cutting again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TacticsFootball.Game
{
    [DisallowMultipleComponent]
    public sealed class BenchPaintVariation : MonoBehaviour
    {
        [Header("Which renderers count as benches")]
        [Tooltip("Renderers whose name contains this take part in the variation.")]
        [SerializeField] private string _benchNameFilter = "Benches";
        [Tooltip("Separate each mesh into single planks, so they vary one by one.")]
        [SerializeField] private bool _splitIntoPlanks = true;

        [Header("Texture patch")]
        [Tooltip("Range the base map is shifted by along U.")]
        [SerializeField] private Vector2 _offsetRangeU = new Vector2(0.0f, 1.0f);
        [Tooltip("Range the base map is shifted by along V.")]
        [SerializeField] private Vector2 _offsetRangeV = new Vector2(0.0f, 1.0f);
        [Tooltip("How much the material's own tiling is stretched or squeezed along U, so the grain does not run at one scale on every plank.")]
        [SerializeField] private Vector2 _tilingScaleU = new Vector2(0.8f, 6.0f);
        [Tooltip("The same across the plank, along V.")]
        [SerializeField] private Vector2 _tilingScaleV = new Vector2(0.85f, 1.25f);
        [Tooltip("Let planks mirror the base map, which hides the repeat without needing a second texture.")]
        [SerializeField] private bool _allowMirroring = true;

        [Header("Faded blue paint")]
        [Tooltip("Hue range the tint swings through. The base map is already painted in the crest blue (0.6), so this only leans each plank slightly towards teal or towards navy.")]
        [SerializeField] private Vector2 _hueRange = new Vector2(0.55f, 0.65f);
        [Tooltip("Saturation range. Keep it low: the tint multiplies the whole texture, and a strong one would also colour the bare wood.")]
        [SerializeField] private Vector2 _saturationRange = new Vector2(0.04f, 0.16f);
        [Tooltip("Brightness range: how much sun each plank has taken.")]
        [SerializeField] private Vector2 _brightnessRange = new Vector2(0.72f, 1.0f);

        /// <summary>
        /// Holds only the meshes built in SplitIntoPlanks. Plank meshes that are found already in
        /// place are not added, so this component destroys only what it created.
        /// </summary>
        private readonly List<Mesh> _generatedMeshes = new List<Mesh>();

        private const string PlankName = "Plank";
        /// <summary>
        /// Positions are snapped to a grid of this step. Two vertices fall into one cell only if
        /// they round the same way, so two points closer than the step can still sit in different
        /// cells.
        /// </summary>
        private const float WeldTolerance = 0.001f;

        /// <summary>
        /// Both the _BaseMap/_BaseColor and the _MainTex/_Color names are written, so the patch and
        /// tint reach shaders using either naming.
        /// </summary>
        private static readonly int BaseMapId = Shader.PropertyToID("_BaseMap");
        private static readonly int BaseMapSt = Shader.PropertyToID("_BaseMap_ST");
        private static readonly int MainTexSt = Shader.PropertyToID("_MainTex_ST");
        private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        /// <summary>
        /// A null stand does nothing. For each bench, either the bench renderer itself is painted,
        /// or it is switched off and each of its planks is painted instead.
        /// </summary>
        public void Apply(Transform stand)
        {
            if (stand == null)
            {
                return;
            }

            List<MeshRenderer> benches = CollectBenchRenderers(stand);
            foreach (MeshRenderer bench in benches)
            {
                // Every plank of one bench shares this name, so only its centre sets its planks
                // apart in the seed.
                string groupName = stand.name + "/" + bench.name;

                Transform[] pieces = _splitIntoPlanks
                    ? SplitIntoPlanks(bench)
                    : System.Array.Empty<Transform>();
                if (pieces.Length == 0)
                {
                    // LocalCenter is in mesh space, so an unsplit bench is seeded from its mesh
                    // bounds and not from its world position.
                    PaintPiece(bench, groupName, LocalCenter(bench));
                    continue;
                }

                // Only the renderer is switched off; the GameObject and its Plank children stay
                // active, and the bench still matches the filter on the next Apply.
                bench.enabled = false;
                foreach (Transform piece in pieces)
                {
                    var pieceRenderer = piece.GetComponent<MeshRenderer>();
                    PaintPiece(pieceRenderer, groupName, LocalCenter(pieceRenderer));
                }
            }
        }

        /// <summary>
        /// Inactive children are included. Benches that were split and switched off by an earlier
        /// Apply are collected again, and SplitIntoPlanks then returns their existing planks.
        /// </summary>
        private List<MeshRenderer> CollectBenchRenderers(Transform stand)
        {
            var result = new List<MeshRenderer>();
            foreach (MeshRenderer candidate in stand.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (candidate.name.StartsWith(PlankName))
                {
                    // Left over from an earlier split
                    continue;
                }

                if (string.IsNullOrEmpty(_benchNameFilter) || candidate.name.Contains(_benchNameFilter))
                {
                    result.Add(candidate);
                }
            }

            return result;
        }

        /// <summary>
        /// Draws in a fixed order: offset U, offset V, tiling U, tiling V, two mirror flips when
        /// mirroring is on, then hue, saturation and brightness. Switching mirroring on or off
        /// therefore shifts the draws, and the tint of every piece changes too.
        /// </summary>
        private void PaintPiece(MeshRenderer renderer, string groupName, Vector3 center)
        {
            if (renderer == null)
            {
                return;
            }

            uint state = Seed(groupName, center);
            float offsetU = Mathf.Lerp(_offsetRangeU.x, _offsetRangeU.y, NextFloat(ref state));
            float offsetV = Mathf.Lerp(_offsetRangeV.x, _offsetRangeV.y, NextFloat(ref state));
            float tileU = Mathf.Lerp(_tilingScaleU.x, _tilingScaleU.y, NextFloat(ref state));
            float tileV = Mathf.Lerp(_tilingScaleV.x, _tilingScaleV.y, NextFloat(ref state));
            if (_allowMirroring)
            {
                // A negative scale in the _ST vector flips the texture along that axis.
                if (NextFloat(ref state) < 0.5f)
                {
                    tileU = -tileU;
                }
                if (NextFloat(ref state) < 0.5f)
                {
                    tileV = -tileV;
                }
            }
            float hue = Mathf.Lerp(_hueRange.x, _hueRange.y, NextFloat(ref state));
            float saturation = Mathf.Lerp(_saturationRange.x, _saturationRange.y, NextFloat(ref state));
            float value = Mathf.Lerp(_brightnessRange.x, _brightnessRange.y, NextFloat(ref state));

            // The material's own tiling is the base the random scale is applied to.
            Vector2 baseScale = Vector2.one;
            // Reading sharedMaterial does not create a copy of the material for this renderer.
            Material mat = renderer.sharedMaterial;
            if (mat != null && mat.HasProperty(BaseMapId))
            {
                // Only the _BaseMap scale is read; a material without _BaseMap is treated as scale
                // (1, 1).
                baseScale = mat.GetTextureScale("_BaseMap");
            }

            Color tint = Color.HSVToRGB(Mathf.Repeat(hue, 1f), Mathf.Clamp01(saturation), Mathf.Clamp01(value));
            // An _ST vector holds the scale in xy and the offset in zw. With a base scale of (2,
            // 1), tileU -3, tileV 1.1 and offsets 0.4 and 0.7, the result is (-6, 1.1, 0.4, 0.7).
            Vector4 patch = new Vector4(baseScale.x * tileU, baseScale.y * tileV, offsetU, offsetV);

            var block = new MaterialPropertyBlock();
            // The current block is read first, so any other values already set on this renderer
            // are kept.
            renderer.GetPropertyBlock(block);
            block.SetVector(BaseMapSt, patch);
            block.SetVector(MainTexSt, patch);
            block.SetColor(BaseColorId, tint);
            block.SetColor(ColorId, tint);
            renderer.SetPropertyBlock(block);
        }

        /// <summary>
        /// Direct children whose names start with Plank are returned as they are. Otherwise an
        /// empty array means the bench is left whole. This happens when the bench has no mesh, does
        /// not have exactly one material, or its mesh cannot be read.
        /// </summary>
        private Transform[] SplitIntoPlanks(MeshRenderer source)
        {
            var result = new List<Transform>();
            foreach (Transform existing in source.transform)
            {
                if (existing.name.StartsWith(PlankName))
                {
                    result.Add(existing);
                }
            }

            if (result.Count > 0)
            {
                return result.ToArray();
            }

            var filter = source.GetComponent<MeshFilter>();
            Mesh sourceMesh = filter != null ? filter.sharedMesh : null;
            // Exactly one material is needed because BuildPlankMesh writes all triangles into a
            // single submesh.
            if (sourceMesh == null || source.sharedMaterials.Length != 1)
            {
                return result.ToArray();
            }

            if (!sourceMesh.isReadable)
            {
                // The mesh was exported without its read/write copy kept in memory, so
                // it cannot be taken apart at runtime.
                Debug.LogWarning(
                    "[BenchPaintVariation] " + sourceMesh.name + " is not readable, so its planks cannot be separated; the whole bench varies as one piece.",
                    this);
                return result.ToArray();
            }

            List<List<int>> groups = GroupTrianglesIntoPlanks(sourceMesh);
            foreach (List<int> group in groups)
            {
                Mesh piece = BuildPlankMesh(sourceMesh, group, result.Count);
                _generatedMeshes.Add(piece);

                // With D2 the fourth plank becomes Plank_03, and the prefix keeps
                // CollectBenchRenderers from treating it as a bench.
                var part = new GameObject(string.Format("{0}_{1:D2}", PlankName, result.Count));
                // Keeping an identity local transform places the plank vertices, which are in the
                // source mesh's space, exactly where they were on the bench.
                part.transform.SetParent(source.transform, false);

                var pieceFilter = part.AddComponent<MeshFilter>();
                pieceFilter.sharedMesh = piece;

                var pieceRenderer = part.AddComponent<MeshRenderer>();
                pieceRenderer.sharedMaterial = source.sharedMaterial;
                pieceRenderer.shadowCastingMode = source.shadowCastingMode;
                pieceRenderer.receiveShadows = source.receiveShadows;

                result.Add(part.transform);
            }

            return result.ToArray();
        }

        // A bench is drawn as one mesh, so its planks have to be recovered from
        // geometry: vertices at the same position are welded, and whatever is
        // joined together through triangles is one plank.
        private static List<List<int>> GroupTrianglesIntoPlanks(Mesh mesh)
        {
            // Returns, for each plank, the start indices of its triangles in the triangles array.
            Vector3[] vertices = mesh.vertices;
            int[] triangles = mesh.triangles;

            // Each vertex starts as its own root in the union-find.
            var parent = new int[vertices.Length];
            for (int i = 0; i < parent.Length; i += 1)
            {
                parent[i] = i;
            }

            var welded = new Dictionary<Vector3Int, int>(vertices.Length);
            // With a step of 0.001 the scale is 1000, so x = 0.12345 becomes cell 123.
            float scale = 1.0f / WeldTolerance;
            for (int i = 0; i < vertices.Length; i += 1)
            {
                var key = new Vector3Int(
                    Mathf.RoundToInt(vertices[i].x * scale),
                    Mathf.RoundToInt(vertices[i].y * scale),
                    Mathf.RoundToInt(vertices[i].z * scale));
                // Vertices copied for a seam, such as for split normals or UVs, share a position
                // but no triangle. Welding them to the first vertex in the cell keeps such a plank
                // in one piece.
                if (welded.TryGetValue(key, out int first))
                {
                    Union(parent, i, first);
                    continue;
                }

                welded[key] = i;
            }

            // The three corners of every triangle belong to the same plank.
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                // Two unions are enough to link all three corners.
                Union(parent, triangles[i], triangles[i + 1]);
                Union(parent, triangles[i + 1], triangles[i + 2]);
            }

            var trianglesByPlank = new Dictionary<int, List<int>>();
            // After the unions all three corners share one root, so the first corner decides the
            // group.
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int plank = Find(parent, triangles[i]);
                if (!trianglesByPlank.TryGetValue(plank, out List<int> group))
                {
                    group = new List<int>();
                    trianglesByPlank[plank] = group;
                }

                group.Add(i);
            }

            // Union always keeps the smaller root, so each root is the smallest vertex index in
            // its group. Sorting the roots therefore orders the planks as they first appear in the
            // source vertex list.
            var ordered = new List<int>(trianglesByPlank.Keys);
            ordered.Sort();

            var result = new List<List<int>>(ordered.Count);
            foreach (int plank in ordered)
            {
                result.Add(trianglesByPlank[plank]);
            }

            return result;
        }

        /// <summary>
        /// Copies only the vertices the group uses and numbers them in order of first use.
        /// Triangles (7, 8, 9) and (9, 8, 10) become vertices 0 to 3 and indices 0, 1, 2, 2, 1, 3.
        /// Normals, UVs and tangents are copied only when the source has one per vertex.
        /// </summary>
        private static Mesh BuildPlankMesh(Mesh source, List<int> triangleStarts, int index)
        {
            Vector3[] vertices = source.vertices;
            Vector3[] normals = source.normals;
            Vector2[] uvs = source.uv;
            Vector4[] tangents = source.tangents;
            int[] sourceTriangles = source.triangles;

            var remap = new Dictionary<int, int>();
            var newVertices = new List<Vector3>();
            var newNormals = new List<Vector3>();
            var newUvs = new List<Vector2>();
            var newTangents = new List<Vector4>();
            var newTriangles = new List<int>(triangleStarts.Count * 3);

            foreach (int start in triangleStarts)
            {
                for (int corner = 0; corner < 3; corner += 1)
                {
                    int original = sourceTriangles[start + corner];
                    if (!remap.TryGetValue(original, out int vertex))
                    {
                        vertex = newVertices.Count;
                        remap[original] = vertex;
                        newVertices.Add(vertices[original]);
                        if (normals.Length == vertices.Length)
                        {
                            newNormals.Add(normals[original]);
                        }
                        if (uvs.Length == vertices.Length)
                        {
                            newUvs.Add(uvs[original]);
                        }
                        if (tangents.Length == vertices.Length)
                        {
                            newTangents.Add(tangents[original]);
                        }
                    }

                    newTriangles.Add(vertex);
                }
            }

            // The index keeps the names of planks from the same source apart.
            var mesh = new Mesh
            {
                name = string.Format("{0}_{1}_{2:D2}", source.name, PlankName, index)
            };
            // Vertices are set before triangles, because the triangle indices must refer to
            // vertices that already exist.
            mesh.SetVertices(newVertices);
            if (newNormals.Count == newVertices.Count)
            {
                mesh.SetNormals(newNormals);
            }
            if (newUvs.Count == newVertices.Count)
            {
                mesh.SetUVs(0, newUvs);
            }
            if (newTangents.Count == newVertices.Count)
            {
                mesh.SetTangents(newTangents);
            }

            mesh.SetTriangles(newTriangles, 0);
            mesh.RecalculateBounds();
            // Normals are recalculated only when the source had none to copy.
            if (newNormals.Count != newVertices.Count)
            {
                mesh.RecalculateNormals();
            }

            return mesh;
        }

        /// <summary>
        /// For a plank this is the centre of its own mesh bounds, so each plank of one bench gets a
        /// different seed. Without a mesh, the local position is used instead.
        /// </summary>
        private static Vector3 LocalCenter(Renderer renderer)
        {
            MeshFilter filter = renderer.GetComponent<MeshFilter>();
            if (filter == null || filter.sharedMesh == null)
            {
                return renderer.transform.localPosition;
            }

            return filter.sharedMesh.bounds.center;
        }

        /// <summary>
        /// The centre is rounded to thousandths before mixing, so differences smaller than about
        /// 0.0005 do not change the seed. Negative rounded values wrap when cast to uint.
        /// </summary>
        private static uint Seed(string groupName, Vector3 center)
        {
            // FNV-1a over the group name, mixed with where the piece sits on it.
            // Deterministic per bench and per plank, but different for every one.
            uint hash = 2166136261u;
            foreach (char character in groupName)
            {
                hash = (hash ^ (uint)character) * 16777619u;
            }

            hash = (hash ^ (uint)Mathf.RoundToInt(center.x * 1000f)) * 16777619u;
            hash = (hash ^ (uint)Mathf.RoundToInt(center.y * 1000f)) * 16777619u;
            hash = (hash ^ (uint)Mathf.RoundToInt(center.z * 1000f)) * 16777619u;

            // Xorshift keeps a zero state at zero forever, so zero is replaced with the FNV offset
            // basis.
            return hash == 0 ? 2166136261u : hash;
        }

        /// <summary>
        /// Takes the low 24 bits and divides by 2^24, giving a value in [0, 1) that a float holds
        /// exactly. The largest result is 16777215 / 16777216, just under 1.
        /// </summary>
        private static float NextFloat(ref uint state)
        {
            // Xorshift32: small, allocation free, and repeatable from the seed
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;

            return (state & 0xffffff) / 16777216f;
        }

        private static int Find(int[] parent, int index)
        {
            // Path halving: each step points a node at its grandparent, so later lookups take
            // fewer steps.
            while (parent[index] != index)
            {
                parent[index] = parent[parent[index]];
                index = parent[index];
            }

            return index;
        }

        private static void Union(int[] parent, int left, int right)
        {
            // Both roots are looked up first, so only whole sets are merged and each link goes
            // from root to root.
            int leftRoot = Find(parent, left);
            int rightRoot = Find(parent, right);
            if (leftRoot == rightRoot)
            {
                return;
            }

            // The smaller index wins, so the plank keeps the order of the mesh it came from
            if (leftRoot < rightRoot)
            {
                parent[rightRoot] = leftRoot;
                return;
            }

            parent[leftRoot] = rightRoot;
        }

        private void OnDestroy()
        {
            // Play mode uses Destroy; edit mode needs DestroyImmediate, because Destroy cannot be
            // used there.
            foreach (Mesh generated in _generatedMeshes)
            {
                // Unity's null check also skips meshes that were already destroyed somewhere else.
                if (generated == null)
                {
                    continue;
                }

                if (Application.isPlaying)
                {
                    Destroy(generated);
                    continue;
                }

                DestroyImmediate(generated);
            }

            // The list is cleared so the same meshes are never destroyed twice.
            _generatedMeshes.Clear();
        }
    }
}
