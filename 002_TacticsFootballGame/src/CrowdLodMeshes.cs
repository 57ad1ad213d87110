/*
 * Builds and caches reduced level-of-detail meshes for skinned crowd figures. SharedVariants
 * collects the shared mesh of each SkinnedMeshRenderer under a prefab and hands them to
 * BuildVariants. BuildVariants looks each mesh up in a per-mesh cache; on a miss it calls
 * SimplifyLevels, which welds vertices into points and greedily collapses the shortest edges,
 * capturing a mesh each time a triangle budget is reached. Two static dictionaries hold the
 * results, one keyed by source mesh and one by prefab. InstallBaked seeds the mesh cache with
 * prebuilt levels. CrowdLodBakeCatalog is an asset whose Install pushes stored levels into
 * InstallBaked and passes two albedo textures to StadiumCrowd.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Triangle-budgeted LOD meshes for the crowd figures, cached per source mesh
    /// and per prefab so every figure of one kind shares the same levels.
    /// </summary>
    public static class CrowdLodMeshes
    {
        // Fraction of the source triangle count kept at each simplified level.
        public static readonly float[] TriangleRatios = { 0.45f, 0.18f, 0.07f };

        /// <summary>
        /// Each value holds TriangleRatios.Length + 1 meshes; index 0 is the source, and higher
        /// indexes are progressively coarser.
        /// </summary>
        private static readonly Dictionary<Mesh, Mesh[]> SharedMeshVariants = new();
        /// <summary>
        /// One level array per skinned renderer, in GetComponentsInChildren order; these arrays are
        /// the same instances stored in the mesh cache.
        /// </summary>
        private static readonly Dictionary<GameObject, Mesh[][]> SharedPrefabVariants = new();

        /// <summary>Runtime domain reload is disabled, so the process-lifetime cache must be reset by hand.</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetSharedVariants()
        {
            SharedMeshVariants.Clear();
            SharedPrefabVariants.Clear();
        }

        /// <summary>
        /// Returns null for a null prefab, and also for a prefab with no skinned renderers; that
        /// null is cached like any other result.
        /// </summary>
        public static Mesh[][] SharedVariants(GameObject prefab)
        {
            if (prefab == null) return null;
            if (SharedPrefabVariants.TryGetValue(prefab, out var cached)) return cached;

            // Inactive children are included, so disabled figure parts still get levels and
            // indexes stay aligned with the renderer list.
            var renderers = prefab.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            var sources = new Mesh[renderers.Length];
            for (int r = 0; r < renderers.Length; r++) sources[r] = renderers[r].sharedMesh;

            // No list is passed, so meshes simplified here are recorded only in the shared cache.
            var variants = BuildVariants(sources, SharedMeshVariants, null);
            SharedPrefabVariants.Add(prefab, variants);
            return variants;
        }

        /// <summary>
        /// Registers baked levels for a source mesh where <see cref="SharedVariants"/>
        /// will find them, so that mesh is not simplified at runtime. Sources without
        /// baked levels are still simplified on demand.
        /// </summary>
        public static void InstallBaked(Mesh source, Mesh[] levels)
        {
            // With three ratios exactly four meshes are required; any other length is ignored
            // without notice.
            if (source == null || levels == null || levels.Length != TriangleRatios.Length + 1) return;
            // The indexer replaces any levels already simplified at runtime for this mesh.
            SharedMeshVariants[source] = levels;
            // Cached prefab arrays may still point at the replaced levels, so all of them are
            // dropped and rebuilt on the next SharedVariants call.
            SharedPrefabVariants.Clear();
        }

        /// <summary>
        /// The result is parallel to sources, and a null source yields a null entry. The caller
        /// supplies the cache; generated, when given, receives each newly simplified mesh.
        /// </summary>
        public static Mesh[][] BuildVariants(Mesh[] sources, Dictionary<Mesh, Mesh[]> cache,
                                             List<Mesh> generated)
        {
            if (sources == null || sources.Length == 0) return null;

            var variants = new Mesh[sources.Length][];
            for (int r = 0; r < sources.Length; r++)
            {
                var source = sources[r];
                if (source == null)
                {
                    variants[r] = null;
                    continue;
                }

                // A mesh that appears twice in sources is simplified once; the second lookup hits
                // the entry added below.
                if (!cache.TryGetValue(source, out var levels))
                {
                    // Level 0 is the source mesh itself.
                    levels = new Mesh[TriangleRatios.Length + 1];
                    levels[0] = source;
                    // SimplifyLevels returns null when the mesh has no vertices, triangles or
                    // usable edges, so every level then falls back to the source.
                    var simplified = SimplifyLevels(source, TriangleRatios, source.name);
                    for (int t = 1; t < levels.Length; t++)
                    {
                        var mesh = simplified != null ? simplified[t - 1] : null;
                        if (mesh == null)
                        {
                            // No simplified mesh for this level: reuse the previous one.
                            levels[t] = levels[t - 1];
                            continue;
                        }

                        levels[t] = mesh;
                        // Only freshly created meshes are reported, never the source or a repeated
                        // earlier level, so a caller that owns the list can destroy them.
                        generated?.Add(mesh);
                    }

                    cache.Add(source, levels);
                }

                variants[r] = levels;
            }

            return variants;
        }

        /// <summary>
        /// Builds one simplified mesh per ratio by collapsing edges between welded
        /// points, shortest first. Points on a UV seam are pinned, and border points
        /// only collapse along borders. <paramref name="ratios"/> index 0
        /// = most triangles.
        /// </summary>
        public static Mesh[] SimplifyLevels(Mesh source, float[] ratios, string namePrefix)
        {
            // Entries in the returned array can be null where a level kept no triangle.
            if (source == null || ratios == null || ratios.Length == 0) return null;
            var positions = source.vertices;
            if (positions.Length == 0) return null;

            var uv = source.uv;
            var normals = source.normals;
            // An attribute array whose length differs from the vertex count is treated as absent.
            bool hasUv = uv.Length == positions.Length;
            bool hasNormals = normals.Length == positions.Length;

            // Vertices sharing a position are welded into one point, and triangles
            // are tracked per point rather than per raw vertex index.
            var pointOf = new int[positions.Length];
            // Dictionary lookup uses Vector3.Equals, which compares components exactly, so only
            // identical positions weld.
            var byPosition = new Dictionary<Vector3, int>(positions.Length);
            var members = new List<List<int>>(positions.Length);
            for (int v = 0; v < positions.Length; v++)
            {
                // Points are numbered in order of first appearance.
                if (!byPosition.TryGetValue(positions[v], out int point))
                {
                    point = members.Count;
                    byPosition.Add(positions[v], point);
                    members.Add(new List<int>(1));
                }

                pointOf[v] = point;
                members[point].Add(v);
            }

            // A point whose copies disagree in UV lies on a seam and is pinned.
            var pinned = new bool[members.Count];
            if (hasUv)
            {
                const float uvEpsilonSquared = 4e-6f; // ~0.002 of a texture span
                for (int point = 0; point < members.Count; point++)
                {
                    var group = members[point];
                    // Each copy is compared only with the first copy, and the loop stops at the
                    // first mismatch.
                    for (int i = 1; i < group.Count && !pinned[point]; i++)
                    {
                        // For example, UVs (0.5, 0.5) and (0.5, 0.503) differ by 9e-6 squared,
                        // which is above the threshold, so the point is pinned.
                        pinned[point] = (uv[group[i]] - uv[group[0]]).sqrMagnitude > uvEpsilonSquared;
                    }
                }
            }

            var submeshTriangles = new int[source.subMeshCount][];
            int triangleCount = 0;
            for (int m = 0; m < source.subMeshCount; m++)
            {
                submeshTriangles[m] = source.GetTriangles(m);
                triangleCount += submeshTriangles[m].Length / 3;
            }

            if (triangleCount == 0) return null;

            // Edge use counts are taken over welded points.
            var edgeUses = new Dictionary<long, int>(triangleCount * 3);
            foreach (var triangles in submeshTriangles)
            {
                for (int i = 0; i + 2 < triangles.Length; i += 3)
                {
                    // Corners that weld to the same point produce no edge.
                    CountEdge(edgeUses, pointOf[triangles[i]], pointOf[triangles[i + 1]]);
                    CountEdge(edgeUses, pointOf[triangles[i + 1]], pointOf[triangles[i + 2]]);
                    CountEdge(edgeUses, pointOf[triangles[i + 2]], pointOf[triangles[i]]);
                }
            }

            // An edge used by a single triangle is an open border.
            var onBorder = new bool[members.Count];
            var edges = new List<Edge>(edgeUses.Count);
            foreach (var entry in edgeUses)
            {
                int a = (int)(entry.Key >> 32);
                int b = (int)(entry.Key & 0xFFFFFFFFL);
                if (a == b) continue;
                // Edges used by three or more triangles count as interior.
                if (entry.Value == 1)
                {
                    onBorder[a] = true; onBorder[b] = true;
                }

                // Copies of a point share one position, so the first copy stands for all of them.
                edges.Add(new Edge(a, b, (positions[members[a][0]] - positions[members[b][0]]).sqrMagnitude, entry.Value));
            }

            if (edges.Count == 0) return null;

            // Ties break on A and then B, so the collapse order does not depend on dictionary
            // enumeration.
            edges.Sort((left, right) =>
            {
                int byLength = left.LengthSquared.CompareTo(right.LengthSquared);
                if (byLength != 0) return byLength;
                int byA = left.A.CompareTo(right.A);
                return byA != 0 ? byA : left.B.CompareTo(right.B);
            });

            // A union-find parent array, where a point is still live while it maps to itself.
            var collapsedInto = new int[members.Count];
            for (int v = 0; v < members.Count; v++) collapsedInto[v] = v;

            var results = new Mesh[ratios.Length];
            int level = 0;
            // The budget is an estimate: each collapse subtracts the triangles that used the edge
            // when the mesh was loaded, not the triangles that remain now.
            int budget = triangleCount;
            foreach (var edge in edges)
            {
                // For example, 1000 triangles and the ratios 0.45, 0.18 and 0.07 give targets of
                // 450, 180 and 70. The floor of 4 can make several levels share one target, and
                // the loop then captures them together.
                while (level < ratios.Length &&
                       budget <= Mathf.Max(4, Mathf.RoundToInt(triangleCount * ratios[level])))
                {
                    results[level] = BuildReduced(source, positions, uv, normals, hasUv, hasNormals,
                        pointOf, members, collapsedInto, submeshTriangles,
                        $"{namePrefix}_LOD{level + 1}");
                    level++;
                }

                // Once every level has been captured, the remaining edges are left alone.
                if (level >= ratios.Length) break;

                int root = Root(collapsedInto, edge.A);
                int other = Root(collapsedInto, edge.B);
                if (root == other) continue; // already welded together by earlier collapses

                // Border status comes from the original use count, not from the current collapsed
                // state.
                bool alongBorder = edge.Uses == 1;
                int from, into;
                // Collapsing root into other is tried first, then the reverse, so a pinned or
                // border point can still take in a free neighbour and keep its own position.
                if (CanCollapse(pinned, onBorder, root, other, alongBorder))
                {
                    from = root; into = other;
                }
                else if (CanCollapse(pinned, onBorder, other, root, alongBorder))
                {
                    from = other; into = root;
                }
                else continue;

                // The absorbed point takes the survivor's vertices as they are; positions are
                // never averaged.
                collapsedInto[from] = into;
                budget -= edge.Uses;
            }

            // When the edges run out before a target is met, every remaining level captures the
            // same final state as a separate mesh.
            while (level < ratios.Length)
            {
                results[level] = BuildReduced(source, positions, uv, normals, hasUv, hasNormals,
                    pointOf, members, collapsedInto, submeshTriangles,
                    $"{namePrefix}_LOD{level + 1}");
                level++;
            }

            return results;
        }

        /// <summary>
        /// A is always below B because of how the key is packed, and Uses is the number of
        /// triangles that shared the edge.
        /// </summary>
        private readonly struct Edge
        {
            public readonly int A, B;
            public readonly float LengthSquared;
            public readonly int Uses;
            public Edge(int a, int b, float lengthSquared, int uses)
            {
                A = a; B = b; LengthSquared = lengthSquared; Uses = uses;
            }
        }

        /// <summary>
        /// The moving point must not be pinned. A border point may move only along a border edge
        /// into another border point, while an interior point may move anywhere, including onto the
        /// border.
        /// </summary>
        private static bool CanCollapse(bool[] pinned, bool[] border, int from, int into,
                                        bool alongBorder)
        {
            if (pinned[from]) return false;
            return !border[from] || (alongBorder && border[into]);
        }

        private static void CountEdge(Dictionary<long, int> uses, int a, int b)
        {
            if (a == b) return;
            // For example, a = 7 and b = 3 give (3 << 32) | 7. The uint cast keeps the low half
            // from sign-extending into the high bits.
            long key = a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
            uses[key] = uses.TryGetValue(key, out int count) ? count + 1 : 1;
        }

        /// <summary>
        /// The first pass finds the root, and the second pass points every visited entry straight
        /// at it.
        /// </summary>
        private static int Root(int[] collapsedInto, int point)
        {
            int root = point;
            while (collapsedInto[root] != root) root = collapsedInto[root];
            // Compress the path so chained welds resolve in near-constant time.
            while (collapsedInto[point] != root)
            {
                int next = collapsedInto[point];
                collapsedInto[point] = root;
                point = next;
            }

            return root;
        }

        /// <summary>
        /// Maps each original vertex to a copy of its surviving point, removes duplicate vertices,
        /// drops triangles that have collapsed, and returns null if none remain.
        /// </summary>
        private static Mesh BuildReduced(Mesh source, Vector3[] positions, Vector2[] uv, Vector3[] normals,
                                         bool hasUv, bool hasNormals, int[] pointOf,
                                         List<List<int>> members, int[] collapsedInto,
                                         int[][] submeshTriangles, string name)
        {
            // Each vertex maps to the closest-matching copy of its surviving point.
            var tangents = source.tangents;
            var boneWeights = source.boneWeights;
            bool hasTangents = tangents.Length == positions.Length;
            bool hasWeights = boneWeights.Length == positions.Length;

            // The key is the chosen copy's original vertex index, so output vertices appear in
            // order of first use.
            var remap = new Dictionary<int, int>(positions.Length / 2);
            var keep = new int[positions.Length];
            var outPositions = new List<Vector3>(positions.Length / 2);
            var outNormals = hasNormals ? new List<Vector3>(positions.Length / 2) : null;
            var outUvs = hasUv ? new List<Vector2>(positions.Length / 2) : null;
            var outTangents = hasTangents ? new List<Vector4>(positions.Length / 2) : null;
            var outWeights = hasWeights ? new List<BoneWeight>(positions.Length / 2) : null;

            for (int v = 0; v < positions.Length; v++)
            {
                // Root also compresses paths in collapsedInto here; roots stay the same, so later
                // levels see the same welds.
                int survivor = SurvivingCopy(uv, normals, hasUv, hasNormals,
                    members, Root(collapsedInto, pointOf[v]), v);
                if (!remap.TryGetValue(survivor, out int mapped))
                {
                    mapped = outPositions.Count;
                    remap.Add(survivor, mapped);
                    outPositions.Add(positions[survivor]);
                    outNormals?.Add(normals[survivor]);
                    outUvs?.Add(uv[survivor]);
                    outTangents?.Add(tangents[survivor]);
                    outWeights?.Add(boneWeights[survivor]);
                }

                keep[v] = mapped;
            }

            var outSubmeshes = new List<int[]>(submeshTriangles.Length);
            int triangleTotal = 0;
            var triangles = new List<int>();
            foreach (var submesh in submeshTriangles)
            {
                triangles.Clear();
                for (int i = 0; i + 2 < submesh.Length; i += 3)
                {
                    int a = keep[submesh[i]], b = keep[submesh[i + 1]], c = keep[submesh[i + 2]];
                    // Only corners that land on the same output vertex are dropped. Corners on
                    // different seam copies of one point keep the triangle.
                    if (a == b || b == c || a == c) continue;
                    triangles.Add(a);
                    triangles.Add(b);
                    triangles.Add(c);
                }

                triangleTotal += triangles.Count / 3;
                outSubmeshes.Add(triangles.ToArray());
            }

            // A null result here makes BuildVariants reuse the previous level.
            if (triangleTotal == 0) return null;

            var reduced = new Mesh
            {
                name = name
            };
            // 16-bit indices cannot address more than 65535 vertices.
            if (outPositions.Count > 65535) reduced.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;

            reduced.SetVertices(outPositions);
            if (outNormals != null) reduced.SetNormals(outNormals);
            if (outUvs != null) reduced.SetUVs(0, outUvs);
            if (outTangents != null) reduced.SetTangents(outTangents);
            if (outWeights != null)
            {
                reduced.boneWeights = outWeights.ToArray();
                // Bone weights keep their source bone indexes, so the source bind poses still
                // match them.
                reduced.bindposes = source.bindposes;
            }

            // The submesh count is kept even when a submesh ends up empty, so material slots stay
            // aligned.
            reduced.subMeshCount = outSubmeshes.Count;
            for (int m = 0; m < outSubmeshes.Count; m++)
            {
                // Bounds are copied from the source below.
                reduced.SetTriangles(outSubmeshes[m], m, false);
            }

            // Every output position is a source position, so the source bounds still contain the
            // reduced mesh.
            reduced.bounds = source.bounds;
            return reduced;
        }

        // The copy closest in UV wins; normal distance, lightly weighted,
        // settles near ties.
        private static int SurvivingCopy(Vector2[] uv, Vector3[] normals, bool hasUv, bool hasNormals,
                                         List<List<int>> members, int point, int vertex)
        {
            // Among the copies of the surviving point, picks the one whose attributes best match
            // the original vertex.
            var group = members[point];
            if (group.Count == 1) return group[0];

            int closest = group[0];
            float best = float.PositiveInfinity;
            foreach (int copy in group)
            {
                float cost = hasUv ? (uv[copy] - uv[vertex]).sqrMagnitude : 0f;
                // For example, two copies with equal UVs cost 0 plus 0.001 times the normal
                // difference, so normals only decide between copies whose UVs nearly match.
                if (hasNormals) cost += 0.001f * (normals[copy] - normals[vertex]).sqrMagnitude;
                // The comparison is strict, so on a tie the earlier copy in the group wins.
                if (cost >= best) continue;
                best = cost;
                closest = copy;
            }
            return closest;
        }
    }

    /// <summary>
    /// Baked crowd LOD meshes and crowd albedo textures for the figure prefabs,
    /// installed at runtime so the levels need not be simplified on device.
    /// </summary>
    public sealed class CrowdLodBakeCatalog : ScriptableObject
    {
        [SerializeField]
        private List<Entry> _entries = new List<Entry>();

        [SerializeField]
        private Texture2D _maleCrowdAlbedo;

        [SerializeField]
        private Texture2D _femaleCrowdAlbedo;

        /// <summary>
        /// A null list is replaced with an empty one so Install can iterate without a null check.
        /// </summary>
        public void SetEntries(List<Entry> entries) => _entries = entries ?? new List<Entry>();

        public void SetCrowdAlbedos(Texture2D male, Texture2D female)
        {
            _maleCrowdAlbedo = male;
            _femaleCrowdAlbedo = female;
        }

        /// <summary>
        /// Puts every baked level where
        /// <see cref="CrowdLodMeshes.SharedVariants"/> will find it and hands the
        /// crowd albedos to the stadium crowd.
        /// </summary>
        public void Install()
        {
            foreach (var entry in _entries)
            {
                // Empty or incomplete entries are skipped here; a wrong level count is rejected
                // later by InstallBaked.
                if (entry?.Source == null || entry.Levels == null || entry.Levels.Length == 0) continue;
                CrowdLodMeshes.InstallBaked(entry.Source, entry.Levels);
            }

            StadiumCrowd.InstallBakedAlbedos(_maleCrowdAlbedo, _femaleCrowdAlbedo);
        }

        [Serializable]
        public sealed class Entry
        {
            /// <summary>A figure prefab's skinned mesh; what the loader keys on.</summary>
            public Mesh Source;

            /// <summary>Level meshes, index 0 = the source itself.</summary>
            public Mesh[] Levels;
        }
    }
}
