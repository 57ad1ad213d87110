/*
 * Places imported stone props and builds the pitch's retaining-wall mesh. Place loads a prefab and
 * its material from Resources, scales the prefab uniformly to fit a size, sets its bottom centre
 * on a ground point, gives every sub-mesh the one material and attaches StadiumPropLod. Every 0.3
 * s that component hides the prop's renderers while its enlarged bounds are outside the active
 * camera's frustum, and otherwise swaps each mesh to the level chosen through CrowdLodController,
 * using reduced meshes cached per source mesh. StadiumRetainingWall sweeps a six-point bevelled
 * profile around a closed ring of points with the top face in its own sub-mesh, and BuildPitch
 * feeds it a rounded rectangle.
 */
using UnityEngine;
using TacticsFootball.Game;

namespace TacticsFootball.Game
{
    /// <summary>Imported stone props loaded by name, scaled to fit a maximum size, set on a ground point and
    /// given one shared material on every sub-mesh.</summary>
    internal static class StadiumPropModels
    {
        public static GameObject Place(string name, Transform parent, Vector3 groundPoint,
            Quaternion rotation, Vector3 maximumSize)
        {
            GameObject source = Resources.Load<GameObject>("Models/StadiumProps/" + name);
            // The material is paired by name: the prop name followed by "Mat".
            Material material = Resources.Load<Material>("Models/StadiumProps/" + name + "Mat");
            if (source == null || material == null)
            {
                Debug.LogError("[StadiumProps] Missing imported model or material: Models/StadiumProps/" + name);
                return null;
            }
            GameObject instance = Object.Instantiate(source, parent);
            instance.name = name;
            // Posed at the world origin with unit scale, so the measured bounds are the model's
            // own size under the given rotation.
            instance.transform.SetPositionAndRotation(Vector3.zero, rotation);
            instance.transform.localScale = Vector3.one;
            // A prop with no mesh renderers, or with no height, cannot be fitted and is destroyed.
            if (!TryBounds(instance.transform, out Bounds bounds) || bounds.size.y <= Mathf.Epsilon)
            {
                Release(instance);
                return null;
            }
            // Bounds 2×4×1 with maximumSize 3×3×3 give min(1.5, 0.75, 3) = 0.75. X and Z are
            // floored at 0.0001 so flat props avoid a division by zero; Y was checked above.
            float scale = Mathf.Min(maximumSize.x / Mathf.Max(bounds.size.x, 0.0001f),
                maximumSize.y / bounds.size.y, maximumSize.z / Mathf.Max(bounds.size.z, 0.0001f));
            instance.transform.localScale = Vector3.one * scale;
            // Bounds are measured again after scaling, then the prop moves so their bottom centre
            // sits on groundPoint.
            TryBounds(instance.transform, out bounds);
            instance.transform.position += groundPoint - new Vector3(bounds.center.x, bounds.min.y, bounds.center.z);
            foreach (MeshRenderer renderer in instance.GetComponentsInChildren<MeshRenderer>())
            {
                MeshFilter filter = renderer.GetComponent<MeshFilter>();
                // One slot per sub-mesh, every one holding the same material; a renderer without a
                // mesh gets a single slot.
                Material[] materials = new Material[filter != null && filter.sharedMesh != null ? filter.sharedMesh.subMeshCount : 1];
                for (int i = 0; i < materials.Length; i++) materials[i] = material;
                renderer.sharedMaterials = materials;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                renderer.receiveShadows = true;
                renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            }
            StadiumPropLod.Attach(instance);
            return instance;
        }

        /// <summary>
        /// Union of the world-space bounds of the MeshRenderers under root; returns false with
        /// default bounds when there are none.
        /// </summary>
        public static bool TryBounds(Transform root, out Bounds bounds)
        {
            bounds = default;
            bool found = false;
            foreach (MeshRenderer renderer in root.GetComponentsInChildren<MeshRenderer>())
            {
                if (found) bounds.Encapsulate(renderer.bounds);
                else { bounds = renderer.bounds; found = true; }
            }
            return found;
        }

        public static bool OverlapsXZ(Bounds a, Bounds b, float clearance)
        {
            // b is grown by clearance on each side; the comparisons are strict, so rectangles that
            // only touch do not overlap at zero clearance.
            return a.min.x < b.max.x + clearance && a.max.x > b.min.x - clearance
                && a.min.z < b.max.z + clearance && a.max.z > b.min.z - clearance;
        }

        public static void Release(GameObject instance)
        {
            // Deactivated first so it vanishes at once, since Destroy takes effect later in the
            // frame; edit mode needs DestroyImmediate.
            instance.SetActive(false);
            if (Application.isPlaying) Object.Destroy(instance);
            else Object.DestroyImmediate(instance);
        }
    }

    /// <summary>Switches an imported prop's meshes between distance levels and hides its renderers while it
    /// is outside the active camera's view.</summary>
    internal sealed class StadiumPropLod : MonoBehaviour
    {
        /// <summary>
        /// Shared by every prop and filled by CrowdLodMeshes.BuildVariants, so props built from the
        /// same source mesh reuse its levels.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<Mesh, Mesh[]> Reduced =
            new System.Collections.Generic.Dictionary<Mesh, Mesh[]>();
        /// <summary>
        /// Scratch array reused for each frustum calculation.
        /// </summary>
        private static readonly Plane[] FrustumPlanes = new Plane[6];

        public const float EvaluationInterval = 0.3f;

        private MeshFilter[] _filters;
        private Renderer[] _renderers;
        private Mesh[][] _levels;
        private Bounds _bounds;
        private int _level;
        private bool _nearEdge;
        private float _nextEvaluationAt;
        /// <summary>
        /// Renderers start enabled, so an evaluation only writes them once the prop leaves the
        /// view.
        /// </summary>
        private bool _drawn = true;

        /// <summary>
        /// Cleared at subsystem registration, so the cache does not carry over into a new play
        /// session when the domain is not reloaded.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetReducedMeshes() { Reduced.Clear(); }

        public static void Attach(GameObject prop)
        {
            // Only in play mode; props placed at edit time get no component.
            if (prop == null || !Application.isPlaying) return;
            MeshFilter[] filters = prop.GetComponentsInChildren<MeshFilter>(true);
            if (filters.Length == 0) return;
            if (!StadiumPropModels.TryBounds(prop.transform, out Bounds bounds)
                || bounds.size.y <= Mathf.Epsilon) return;
            Mesh[] sources = new Mesh[filters.Length];
            Renderer[] renderers = new Renderer[filters.Length];
            for (int i = 0; i < filters.Length; i++)
            {
                sources[i] = filters[i].sharedMesh;
                // Includes inactive children; each renderer comes from the same object as its
                // filter and may be null.
                renderers[i] = filters[i].GetComponent<Renderer>();
            }
            StadiumPropLod lod = prop.AddComponent<StadiumPropLod>();
            lod._filters = filters;
            lod._renderers = renderers;
            // World bounds captured once here; LateUpdate uses them both for culling and for
            // measuring on-screen size.
            lod._bounds = bounds;
            lod._levels = CrowdLodMeshes.BuildVariants(sources, Reduced, null);
            // Starts at the last level index and applies it immediately, before any evaluation.
            lod._level = CrowdLodController.LevelCount - 1;
            lod.ApplyLevel(lod._level);
        }

        /// <summary>Build a stadium prop's distance stage at load rather than on its first visible frame.</summary>
        public static void Warm(GameObject prefab)
        {
            // Filling the shared cache here means later props built from this prefab's meshes find
            // their variants already made.
            if (prefab == null) return;
            MeshFilter[] filters = prefab.GetComponentsInChildren<MeshFilter>(true);
            Mesh[] sources = new Mesh[filters.Length];
            for (int i = 0; i < filters.Length; i++) sources[i] = filters[i].sharedMesh;
            CrowdLodMeshes.BuildVariants(sources, Reduced, null);
        }

        public static bool IsWithinView(Bounds bounds, Plane[] frustumPlanes)
        {
            Bounds extent = bounds;
            // Expand grows the size by the bounds' diagonal, half on each side, so props stay
            // drawn until well outside the frustum.
            extent.Expand(bounds.size.magnitude);
            return GeometryUtility.TestPlanesAABB(frustumPlanes, extent);
        }

        private void LateUpdate()
        {
            // Throttled to once per EvaluationInterval of game time; _nextEvaluationAt starts at
            // 0, so the first LateUpdate evaluates.
            if (_renderers == null || Time.time < _nextEvaluationAt) return;
            _nextEvaluationAt = Time.time + EvaluationInterval;
            Camera camera = ActiveViewCamera.Current;
            if (camera == null) return;
            GeometryUtility.CalculateFrustumPlanes(camera, FrustumPlanes);
            bool drawn = IsWithinView(_bounds, FrustumPlanes);
            if (drawn != _drawn)
            {
                foreach (Renderer renderer in _renderers) if (renderer != null) renderer.enabled = drawn;
                _drawn = drawn;
            }
            if (!drawn || _levels == null) return;
            // On-screen height runs from the bottom centre to the top of the bounds; the near-edge
            // flag from the last evaluation is passed in and replaced by the new one.
            Vector3 footprint = new Vector3(_bounds.center.x, _bounds.min.y, _bounds.center.z);
            CrowdLodController.Measure(camera, camera.pixelRect, footprint, footprint + Vector3.up * _bounds.size.y,
                _nearEdge, out float heightPixels, out bool near);
            _nearEdge = near;
            int level = CrowdLodController.ResolveLevel(_level, heightPixels, near, false);
            if (level == _level) return;
            _level = level;
            ApplyLevel(level);
        }

        private void ApplyLevel(int level)
        {
            if (_filters == null || _levels == null) return;
            for (int i = 0; i < _filters.Length; i++)
            {
                Mesh[] levels = _levels[i];
                if (_filters[i] == null || levels == null) continue;
                // Each mesh clamps the level to its own variant count; a missing variant leaves
                // the current mesh.
                Mesh mesh = levels[Mathf.Clamp(level, 0, levels.Length - 1)];
                if (mesh != null && _filters[i].sharedMesh != mesh) _filters[i].sharedMesh = mesh;
            }
        }
    }

    /// <summary>The pitch's retaining wall.</summary>
    internal static class StadiumRetainingWall
    {
        internal static readonly Color StoneTint = new Color(1f, 0.95f, 0.84f, 1f);

        /// <summary>A single-course wall around the apron's rectangle with rounded corners.</summary>
        public static void BuildPitch(ref Mesh mesh, Bounds apron, float bottom, float top, float width,
            float cell, float tiling)
        {
            // Radius is 0.35 cell, or twice the wall width if smaller: cell 1 and width 0.1 give
            // 0.2.
            float corner = Mathf.Min(0.35f * cell, width * 2f);
            // Arc centres are inset by the radius from the apron's corners, in order of increasing
            // angle from +X towards +Z; corner i sweeps from i·90° to (i+1)·90°, so each arc ends
            // where the next straight side begins.
            Vector2[] centres =
            {
                new Vector2(apron.max.x - corner, apron.max.z - corner),
                new Vector2(apron.min.x + corner, apron.max.z - corner),
                new Vector2(apron.min.x + corner, apron.min.z + corner),
                new Vector2(apron.max.x - corner, apron.min.z + corner),
            };
            const int perCorner = 6;
            // Seven points per corner, both arc ends included, 28 in all.
            int count = 4 * (perCorner + 1);
            // Only the second half is filled because Build reads its ring from there; the first
            // half stays zero and unused.
            Vector3[] walkway = new Vector3[2 * count];
            Vector2[] outward = new Vector2[count];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j <= perCorner; j++)
                {
                    int index = i * (perCorner + 1) + j;
                    float angle = (i + j / (float)perCorner) * Mathf.PI * 0.5f;
                    Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                    Vector2 p = centres[i] + direction * corner;
                    walkway[count + index] = new Vector3(p.x, bottom, p.y);
                    // The arc's radial direction doubles as the outward direction; the two arc
                    // ends bounding a straight side share it, so the wall keeps its width along
                    // that side.
                    outward[index] = direction;
                }
            Build(ref mesh, walkway, new Vector2(apron.center.x, apron.center.z),
                top, top - bottom, width, cell, tiling, outward, singleCourse: true);
            mesh.name = "PitchStoneWall";
            // mesh.triangles returns every sub-mesh's triangles together, so the top face Build
            // put in sub-mesh 1 is merged into a single sub-mesh.
            int[] triangles = mesh.triangles;
            mesh.subMeshCount = 1;
            mesh.SetTriangles(triangles, 0);
        }

        /// <summary>A bevelled wall along the second half of `walkway`, pushed out from `center` or along
        /// `outward` when given. The top face is a separate sub-mesh with planar texture coordinates.</summary>
        public static void Build(ref Mesh mesh, Vector3[] walkway, Vector2 center,
            float top, float height, float width, float cell, float tiling,
            Vector2[] outward = null, bool singleCourse = false)
        {
            // The extra column repeats the first point at index ringSize, so the seam can carry
            // the full u range instead of wrapping to 0.
            int ringSize = walkway.Length / 2;
            int ringStride = ringSize + 1;
            float bottom = top - height;
            // 20% of the width or 15% of the height, whichever is smaller: width 1 and height 2
            // give 0.2.
            float bevel = Mathf.Min(width * 0.2f, height * 0.15f);
            // Cross-section from inside to outside: inner foot and inner top (both 0.025 cell
            // inward of the ring), inner bevel, top face, outer bevel, outer foot.
            float[] radial = { -0.025f * cell, -0.025f * cell, bevel, width - bevel, width, width };
            float[] heights = { bottom, top - bevel, top, top, top - bevel, bottom };
            float[] arc = new float[ringStride];
            for (int i = 1; i <= ringSize; i++)
            {
                Vector3 a = walkway[ringSize + i - 1], b = walkway[ringSize + i % ringSize];
                // Cumulative XZ length around the ring; the last step closes the loop back to the
                // first point.
                arc[i] = arc[i - 1] + Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));
            }
            // A whole number of texture repeats around the ring, at least one, so u matches across
            // the seam.
            float coursesAroundGround = Mathf.Max(1f, Mathf.Round(arc[ringSize] * tiling / (6f * cell)));
            Vector3[] vertices = new Vector3[6 * ringStride];
            Vector2[] uv = new Vector2[vertices.Length];
            for (int ring = 0; ring < 6; ring++)
                for (int i = 0; i <= ringSize; i++)
                {
                    Vector3 p = walkway[ringSize + i % ringSize];
                    Vector2 direction = outward != null
                        ? outward[i % ringSize] : (new Vector2(p.x, p.z) - center).normalized;
                    int index = ring * ringStride + i;
                    vertices[index] = new Vector3(p.x + direction.x * radial[ring],
                        heights[ring], p.z + direction.y * radial[ring]);
                    // Single-course walls map the whole height to an eighth of the texture in v;
                    // otherwise v uses the same world scale as u.
                    uv[index] = new Vector2(arc[i] / arc[ringSize] * coursesAroundGround,
                        singleCourse ? (heights[ring] - bottom) / height * 0.125f
                            : (heights[ring] - bottom) * tiling / (6f * cell));
                }
            // Two extra rings copy the top edge (profile points 2 and 3) for the top face, with
            // planar XZ coordinates measured from center.
            int capStart = vertices.Length;
            System.Array.Resize(ref vertices, vertices.Length + 2 * ringStride);
            System.Array.Resize(ref uv, vertices.Length);
            for (int ring = 0; ring < 2; ring++)
                for (int i = 0; i <= ringSize; i++)
                {
                    int index = capStart + ring * ringStride + i;
                    vertices[index] = vertices[(ring + 2) * ringStride + i];
                    uv[index] = new Vector2(vertices[index].x - center.x, vertices[index].z - center.y)
                        * (tiling / (6f * cell));
                }
            System.Collections.Generic.List<int> triangles = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<int> upperTriangles = new System.Collections.Generic.List<int>();
            for (int ring = 0; ring < 6; ring++)
                for (int i = 0; i < ringSize; i++)
                {
                    int a = ring * ringStride + i, b = a + 1;
                    // Ring 5 joins back to ring 0, closing the profile with the bottom face.
                    int c = (ring + 1) % 6 * ringStride + i, d = c + 1;
                    System.Collections.Generic.List<int> target = triangles;
                    // The strip between profile points 2 and 3 is the top face; it is rebuilt from
                    // the cap copies and sent to sub-mesh 1.
                    if (ring == 2)
                    {
                        a = capStart + i; b = a + 1;
                        c = a + ringStride; d = c + 1;
                        target = upperTriangles;
                    }
                    target.AddRange(new[] { a, b, c, b, d, c });
                }
            // An existing mesh is cleared and reused, so callers keep the same reference.
            if (mesh == null) mesh = new Mesh { name = "StadiumGround_RetainingWall" };
            else mesh.Clear();
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.subMeshCount = 2;
            mesh.SetTriangles(triangles, 0);
            mesh.SetTriangles(upperTriangles, 1);
            mesh.RecalculateNormals();
            Vector3[] normals = mesh.normals;
            // All eight rings, cap rings included, average their first and duplicate seam normals
            // so the seam does not show in lighting.
            for (int ring = 0; ring < 8; ring++)
            {
                int surface = ring * ringStride, duplicate = surface + ringSize;
                normals[surface] = normals[duplicate] = (normals[surface] + normals[duplicate]).normalized;
            }
            // Top-edge wall vertices and their cap copies share one averaged normal, so the bevels
            // and the top face meet without a lighting crease.
            for (int edge = 0; edge < 2; edge++)
                for (int i = 0; i <= ringSize; i++)
                {
                    int a = (edge + 2) * ringStride + i, b = capStart + edge * ringStride + i;
                    normals[a] = normals[b] = (normals[a] + normals[b]).normalized;
                }
            mesh.normals = normals;
            mesh.RecalculateBounds();
        }
    }
}
