/*
 * Builds the walkable and decorative geometry around a board from the ground, board bounds and two
 * stand hierarchies passed to Rebuild. RebuildInfrastructure first clears the previous root. It
 * then makes a ground height sampler and a path network that excludes the board, and builds both
 * end accesses, the two rear stairs, optional trees, the shared path mesh and optional ground
 * details, in that order. Rails, gates, stairs and the service square are assembled in a Builder
 * and turned into meshes by Publish under one root object. Every created mesh is tracked so Clear
 * and OnDestroy can release it, while _surface and _paths live only for the length of one rebuild.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Non-playable infrastructure around the board: an access route with railings
    /// and a gate at each end, rear stairs up each stand, a service square with an
    /// ambulance, small tree groups and ground details. Paths follow the existing
    /// stand and lawn surfaces.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class StadiumInfrastructure : MonoBehaviour
    {
        /// <summary>
        /// Clear looks for a child with this name when _root is unset, so a root left from an
        /// earlier build can still be found and removed.
        /// </summary>
        private const string RootName = "StadiumInfrastructure";
        /// <summary>
        /// Slots 0 and 1 index both _materials and the Builder's two index lists; the path slot
        /// exists only in _materials, because paths are meshed by the path network rather than by a
        /// Builder.
        /// </summary>
        private const int matInfra = 0;
        private const int matMetal = 1;
        private const int matPath = 2;

        [Header("Access (pitch-cell units; use Rebuild Infrastructure)")]
        [SerializeField, Range(0.8f, 1.6f)] private float _pathWidth = 1.1f;
        [SerializeField, Range(0.45f, 0.9f)] private float _railingHeight = 0.65f;
        [Header("Service vehicle (relative to the original fitted size)")]
        [SerializeField] private bool _showAmbulance = true;
        /// <summary>
        /// Multiplies the base vehicle size in BuildServiceBay, and the service square is sized
        /// from the scaled vehicle.
        /// </summary>
        [SerializeField, Range(1f, 3f)] private float _ambulanceScale = 2f;
        [Header("Small tree groups in the gaps between stands")]
        [SerializeField] private bool _showTrees = true;
        /// <summary>
        /// Trees in the outer band use 0.82 of this height and trees in the inner band use 0.96.
        /// </summary>
        [SerializeField, Range(1.8f, 3.5f)] private float _treeHeight = 2.8f;
        [Header("Small meadow details beside paths and outer edges")]
        [SerializeField] private bool _showGroundDetails = true;

        /// <summary>
        /// Holds every mesh made by Publish, PublishPaths and PublishGroundDetails, so Clear can
        /// destroy them along with the root objects that display them.
        /// </summary>
        private readonly List<Mesh> _meshes = new List<Mesh>();
        /// <summary>
        /// Created once and reused by later rebuilds; only the path material is rescaled to the
        /// current cell size.
        /// </summary>
        private Material[] _materials;
        private Material[] _detailMaterials;
        private Transform _ground;
        private Transform _far;
        private Transform _near;
        private Bounds _board;
        /// <summary>
        /// Fallback height, used by every ground sample that hits no ground triangle.
        /// </summary>
        private float _datum;
        private float _cell;
        /// <summary>
        /// Ground triangle sampler; it exists only during RebuildInfrastructure and is set to null
        /// at the end.
        /// </summary>
        private Surface _surface;
        private StadiumPathNetwork _paths;
        private Transform _root;

        /// <summary>
        /// Stores the whole build context, so a later context-menu rebuild reuses these values.
        /// </summary>
        public void Rebuild(Transform ground, Bounds board, float datum, float cell, Transform far, Transform near)
        {
            _ground = ground; _board = board; _datum = datum; _cell = cell; _far = far; _near = near;
            RebuildInfrastructure();
        }

        [ContextMenu("Rebuild Infrastructure")]
        public void RebuildInfrastructure()
        {
            // Clearing comes before the checks, so a rebuild with missing context still removes
            // the old geometry and leaves nothing behind.
            Clear();
            // A zero or negative cell would collapse every size, so nothing is built; a
            // context-menu rebuild made before any Rebuild call therefore only clears.
            if (_ground == null || _far == null || _near == null || _cell <= 0f) return;

            // The Range attributes only limit the inspector sliders; these clamps hold the same
            // ranges for whatever value is stored.
            _pathWidth = Mathf.Clamp(_pathWidth, 0.8f, 1.6f);
            _railingHeight = Mathf.Clamp(_railingHeight, 0.45f, 0.9f);
            _treeHeight = Mathf.Clamp(_treeHeight, 1.8f, 3.5f);
            _ambulanceScale = Mathf.Clamp(_ambulanceScale, 1f, 3f);
            _surface = new Surface(_ground);
            _paths = new StadiumPathNetwork(_cell);
            // Registers the board, grown by 0.02 cells, with the path network as an area to
            // exclude.
            _paths.Exclude(_board, 0.02f * _cell);
            EnsureMaterials();
            // When the ground has no Grass child or renderer, the null-conditional chain passes
            // null as the grass material.
            StadiumPathSurface.MatchGrass(_materials[matPath], _ground.Find("Grass")?.GetComponent<Renderer>()?.sharedMaterial);
            // All vertices are computed in world space, so the root is placed at the world origin
            // with identity rotation and unit local scale.
            _root = new GameObject(RootName).transform;
            _root.SetParent(transform, false);
            _root.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            _root.localScale = Vector3.one;

            // Order matters: the accesses and stairs are published under the root before
            // BuildTrees samples the root for occupied space, and the trees add their path
            // exclusions before PublishPaths builds the path mesh.
            BuildEnd(-1);
            BuildEnd(1);
            // The last argument is a fraction of the top terrace's half-width: -0.38 puts the far
            // stairs 0.38 half-widths toward -x from the terrace centre.
            BuildRear(_far, 1, -0.38f);
            BuildRear(_near, -1, 0.27f);
            if (_showTrees) BuildTrees();
            // The published path transform is handed to the ground details, so the paths have to
            // exist first.
            var pathWorld = PublishPaths();
            if (_showGroundDetails) PublishGroundDetails(pathWorld);
            _paths = null;
            _surface = null;
        }

        /// <summary>
        /// Side -1 builds the west (min x) end and +1 the east end: a path runs from just outside
        /// the board edge out to a gate beyond the stands, branches lead to both stands' apron
        /// tips, and a short approach continues past the gate.
        /// </summary>
        private void BuildEnd(int side)
        {
            Vector3 farTip, nearTip;
            // Both stands need an apron tip on this side; otherwise the end gets no access at all.
            if (!TryApronTip(_far, side, out farTip) || !TryApronTip(_near, side, out nearTip)) return;

            // The free depth is the smaller z distance from the board centre to either tip, less
            // 0.35 cells. For example, with cell 1 and tips at z +4 and -3 around a centre at 0,
            // this gives min(4, 3) - 0.35 = 2.65, which passes the 1.1-wide path check.
            float innerSpace = Mathf.Min(farTip.z - _board.center.z, _board.center.z - nearTip.z) - 0.35f * _cell;
            if (innerSpace < _pathWidth * _cell) return;

            var bounds = PhysicalBounds(_far); bounds.Encapsulate(PhysicalBounds(_near));
            float outer = side > 0 ? bounds.max.x : bounds.min.x;
            // The corner sits 0.3 cells outside the board edge and the gate 0.45 cells beyond the
            // outermost stand renderer on this side.
            float cornerX = (side > 0 ? _board.max.x : _board.min.x) + side * 0.3f * _cell;
            float portalX = outer + side * 0.45f * _cell;
            // 70% of the free depth, capped at 2.8 cells; in the example above it is 1.855. It
            // sets the length given to the main path and how far the gate's side rails reach along
            // z.
            float halfRun = Mathf.Min(innerSpace * 0.7f, 2.8f * _cell);
            float cornerY = _datum + 0.07f * _cell;
            var roads = new Builder();
            Vector3 corner = new Vector3(cornerX, cornerY, _board.center.z);
            Vector3 portal = new Vector3(portalX, cornerY, _board.center.z);
            _paths.Add(corner, portal, _pathWidth * _cell, halfRun * 2f, true, true);
            // The branches start 38% of the way from the corner to the gate, each offset half a
            // path width toward its own tip's side of the board.
            Vector3 branchPoint = Vector3.Lerp(corner, portal, 0.38f);
            foreach (var tip in new[] { farTip, nearTip })
            {
                float zSign = Mathf.Sign(tip.z - _board.center.z);
                Vector3 node = branchPoint + Vector3.forward * (zSign * _pathWidth * _cell * 0.5f);
                _paths.Add(node, tip + Vector3.up * (0.015f * _cell), _pathWidth * _cell, _pathWidth * _cell, false, true);
                Vector3 junction = tip + Vector3.up * (0.015f * _cell);
                Vector3 across = junction - node;
                // Crossing the branch direction with up gives a horizontal perpendicular, so the
                // rail runs half a path width to one side of the branch's centreline.
                across = Vector3.Cross(across.normalized, Vector3.up);
                Vector3 off = across.normalized * (_pathWidth * _cell * 0.5f);
                Rail(roads, node + off, junction + off);
            }
            // Rotating the gate 90 degrees about y turns its opening to span z, across the
            // east–west path; the opening is 1.5 path widths wide.
            Portal(roads, portal, Quaternion.Euler(0f, 90f, 0f), _pathWidth * _cell * 1.5f);
            // The approach runs 1.3 cells further outward, with its height taken from the ground.
            Vector3 approach = portal + Vector3.right * (side * 1.3f * _cell);
            approach.y = GroundY(approach);
            _paths.Add(portal, approach, _pathWidth * _cell * 1.5f, _pathWidth * _cell * 1.5f, false, side < 0);
            // One rail on each side of the gate runs along z, from 0.9 path widths out to halfRun,
            // fencing the line of the gate.
            foreach (var sign in new[] { -1f, 1f })
            {
                Vector3 start = portal + Vector3.forward * (sign * (_pathWidth * 0.9f) * _cell);
                Vector3 end = portal + Vector3.forward * (sign * halfRun);
                Rail(roads, start, end);
            }
            Publish(side < 0 ? "WestAccess" : "EastAccess", roads);
            // Only the east end gets the service square, which is fed from this end's approach
            // point.
            if (side > 0) BuildServiceBay(approach, outer);
        }

        /// <summary>
        /// Side +1 works on the far stand at its max z and -1 on the near stand at its min z.
        /// Stairs climb from the ground beyond the mound to a small platform at the top terrace's
        /// rear edge.
        /// </summary>
        private void BuildRear(Transform stand, int side, float along)
        {
            Bounds mound, top;
            // Both the mound and the Main_Terrace_06 parts must exist, or this stand gets no
            // stairs.
            if (!PartBounds(stand, "Main_Earth_Mound", out mound) || !PartBounds(stand, "Main_Terrace_06", out top)) return;

            float x = top.center.x + top.extents.x * along;
            float outer = side > 0 ? mound.max.z : mound.min.z;
            float inner = side > 0 ? top.max.z : top.min.z;
            float width = _pathWidth * _cell;
            var crown = new Vector3(x, top.max.y + 0.025f * _cell, inner + side * 0.03f * _cell);
            var bottom = new Vector3(x, 0f, outer + side * 0.42f * _cell);
            bottom.y = GroundY(bottom);
            // Skipped when the crown is not above the ground at the foot, or when the run along z
            // is shorter than one path width.
            if (crown.y <= bottom.y || Mathf.Abs(crown.z - bottom.z) < width) return;

            var builder = new Builder();
            // The platform reaches half a cell outward from the crown, and the steps run from the
            // foot to the platform's far end.
            Vector3 platformEnd = crown + Vector3.forward * (side * 0.5f * _cell);
            builder.Strip(crown, platformEnd, width, width, 0.14f * _cell, matInfra);
            var surface = new Surface(stand, "Main_Earth_Mound");
            // One step per 0.16 cells of rise, rounded up and clamped to 2 to 32 steps; for
            // example, a rise of 2 cells gives ceil(12.5) = 13 steps.
            int steps = Mathf.Clamp(Mathf.CeilToInt((crown.y - bottom.y) / (0.16f * _cell)), 2, 32);
            float depth = Mathf.Abs(bottom.z - platformEnd.z) / steps;
            var edges = new List<Vector3>(steps + 1);
            edges.Add(bottom);
            float previousTop = bottom.y;
            for (int i = 0; i < steps; i++)
            {
                Vector3 from = Vector3.Lerp(bottom, platformEnd, i / (float)steps);
                Vector3 to = Vector3.Lerp(bottom, platformEnd, (i + 1f) / steps);
                // Takes the higher mound sample at either end of the step, falling back to the
                // straight-line height. The tread must rise at least 0.002 cells above the
                // previous one and sit 0.025 cells above the mound and on or above the straight
                // line, but never above the platform.
                float surfaceY = Mathf.Max(surface.Height(from, from.y), surface.Height(to, to.y));
                float tread = Mathf.Min(platformEnd.y, Mathf.Max(previousTop + 0.002f * _cell,
                    Mathf.Max(to.y, surfaceY + 0.025f * _cell)));
                // Anchor the stair body just below the mound surface so the steps
                // never leave a visible face beside it.
                float bottomY = Mathf.Max(tread - 0.12f * _cell, Mathf.Min(tread - 0.04f * _cell, surfaceY - 0.01f * _cell));
                // Each step is a box spanning from bottomY up to its tread, centred midway along
                // its own slice of the run.
                builder.Block(new Vector3(x, (bottomY + tread) * 0.5f, (from.z + to.z) * 0.5f), new Vector3(width, tread - bottomY, depth), Quaternion.identity, matInfra, 0f);
                // edges gains one entry per step on top of the foot, so it holds steps + 1 points
                // that give the railing heights at each step's outer edge.
                edges.Add(new Vector3(x, tread, to.z));
                previousTop = tread;
            }
            foreach (float sign in new[] { -1f, 1f })
            {
                Vector3 lateral = Vector3.right * (sign * width * 0.5f);
                // These indexes split each rail into up to three straight runs that follow the
                // steps. With 13 steps they are 4 and 8, giving runs 0–4, 4–8 and 8–13; with 2
                // steps they are 1 and 2, so the third run is skipped.
                int third = Mathf.Clamp(steps / 3, 1, steps - 1);
                int two = Mathf.Clamp(steps * 2 / 3, third + 1, steps);
                Rail(builder, edges[0] + lateral, edges[third] + lateral);
                Rail(builder, edges[third] + lateral, edges[two] + lateral);
                if (two < steps) Rail(builder, edges[two] + lateral, edges[steps] + lateral);
                // The top landing has no tread below it; close the railing to the
                // mound instead of drawing mid-air top rails beside the platform.
                Rail(builder, platformEnd + lateral, crown + lateral);
            }
            // A short path of 0.65 cells leads away from the foot of the stairs, its end height
            // taken from the ground.
            Vector3 approach = bottom + Vector3.forward * (side * 0.65f * _cell);
            approach.y = GroundY(approach);
            _paths.Add(bottom, approach, width, width * 1.5f, true, true);
            Publish(side > 0 ? "FarRearStairs" : "NearRearStairs", builder);
        }

        /// <summary>
        /// Places a raised square beyond outerX on the +z side of the board centre, links it to the
        /// east approach, rails two of its edges and optionally puts an ambulance on it.
        /// </summary>
        private void BuildServiceBay(Vector3 approach, float outerX)
        {
            var builder = new Builder();
            // The ambulance is scaled before its bounds decide the square, so the
            // lateral space grows with the vehicle rather than a fixed pitch.
            Vector3 vehicle = new Vector3(1.15f, 1.3f, 2.1f) * (_ambulanceScale * _cell);
            // The square is at least 3 by 3.1 cells, or the vehicle plus margins if that is
            // larger. With scale 2 and cell 1 the vehicle is (2.3, 2.6, 4.2), so the size becomes
            // (3.2, 0.2, 5.2).
            Vector3 size = new Vector3(Mathf.Max(3f * _cell, vehicle.x + 0.9f * _cell), 0.2f * _cell, Mathf.Max(3.1f * _cell, vehicle.z + 1f * _cell));
            // The square's near x edge sits 0.95 cells beyond outerX, and its near z edge 2.05
            // cells beyond the board centre.
            Vector3 center = new Vector3(outerX + 0.95f * _cell + size.x * 0.5f, 0f, _board.center.z + 2.05f * _cell + size.z * 0.5f);
            center.y = GroundY(center);
            // Stepped mesh can be above the single-sample datum; the square must sit
            // above its highest corner sample.
            foreach (float sx in new[] { -1f, 1f }) foreach (float sz in new[] { -1f, 1f })
                center.y = Mathf.Max(center.y, GroundY(center + new Vector3(sx * size.x * 0.5f, 0f, sz * size.z * 0.5f)));
            // The path from the approach ends at the midpoint of the square's -z edge.
            var bay = center - Vector3.forward * (size.z * 0.5f);
            _paths.Add(approach, bay, _pathWidth * _cell * 1.5f, _pathWidth * _cell, false, true, Vector3.right, Vector3.forward);
            // The box is shifted down by half its height so that its top lies exactly at center.y.
            builder.Block(center - Vector3.up * (size.y * 0.5f), size, Quaternion.identity, matInfra, 0.16f * _cell);
            var west = center + new Vector3(-size.x * 0.5f, 0f, size.z * 0.5f);
            var east = center + new Vector3(size.x * 0.5f, 0f, size.z * 0.5f);
            // One rail runs along the +z edge, and another goes down the +x edge for 80% of the
            // depth, which leaves the rest of that side open.
            Rail(builder, west, east);
            Rail(builder, east, east - Vector3.forward * (size.z * 0.8f));
            var road = Publish("ServiceBay", builder);
            if (_showAmbulance)
                StadiumPropModels.Place("Ambulance", road, center, Quaternion.Euler(0f, 180f, 0f), vehicle);
        }

        /// <summary>
        /// Builds two posts set just outside the opening along the gate's local x axis, topped by a
        /// metal lintel 0.5 cells wider than the opening.
        /// </summary>
        private void Portal(Builder mesh, Vector3 center, Quaternion rotation, float opening)
        {
            float post = 0.16f * _cell, high = 1.55f * _cell;
            foreach (float side in new[] { -1f, 1f })
                mesh.Block(center + rotation * new Vector3(side * (opening + post) * 0.5f, high * 0.5f, 0f), new Vector3(post, high, 0.85f * _cell), rotation, matInfra, post * 0.15f);
            mesh.Block(center + Vector3.up * (high + 0.07f * _cell), new Vector3(opening + 0.5f * _cell, 0.14f * _cell, 1.1f * _cell), rotation, matMetal, 0.08f * _cell);
        }

        /// <summary>
        /// Places posts at most 1.1 cells apart, including both ends, with a top rail and a mid
        /// rail at 52% of the height. For example, a 3.3-cell span gives 3 gaps and 4 posts. Both
        /// rails use the endpoint heights, so on a slope they follow the line from a to b.
        /// </summary>
        private void Rail(Builder mesh, Vector3 a, Vector3 b)
        {
            float height = _railingHeight * _cell;
            int posts = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(a, b) / (1.1f * _cell)));
            for (int i = 0; i <= posts; i++)
            {
                Vector3 p = Vector3.Lerp(a, b, i / (float)posts);
                mesh.Pipe(p, p + Vector3.up * height, 0.032f * _cell, matMetal);
            }
            mesh.Pipe(a + Vector3.up * height, b + Vector3.up * height, 0.035f * _cell, matMetal);
            mesh.Pipe(a + Vector3.up * (height * 0.52f), b + Vector3.up * (height * 0.52f), 0.024f * _cell, matMetal);
        }

        /// <summary>
        /// For each corner of the board whose stand has an apron tip, it tries one tree 4 cells and
        /// one 1.3 cells inward from the outer stand edge. The existing stands and everything
        /// already built under the root count as occupied space.
        /// </summary>
        private void BuildTrees()
        {
            var stands = PhysicalBounds(_far); stands.Encapsulate(PhysicalBounds(_near));
            var occupied = new Surface(_far, _near, _root);
            var group = new GameObject("Trees").transform; group.SetParent(_root, false); int groups = 0;
            // Two trees flank each apron tip; trees overlapping the board or the
            // existing geometry are dropped, the rest are kept clear of paths.
            foreach (float sx in new[] { -1f, 1f }) foreach (float sz in new[] { -1f, 1f })
            {
                var stand = sz > 0f ? _far : _near;
                Vector3 tip;
                if (!TryApronTip(stand, (int)sx, out tip)) continue;
                float outer = sx > 0f ? stands.max.x : stands.min.x;
                for (int band = 0; band < 2; band++)
                {
                    float distance = band == 0 ? 4f : 1.3f;
                    // The sx * sz term mirrors a small offset, so opposite corners shift their
                    // trees in opposite directions.
                    float along = (band == 0 ? -0.3f : 0.7f) + sx * sz * 0.12f;
                    Vector3 p = new Vector3(outer - sx * distance * _cell, 0f, tip.z + sz * along * _cell);
                    float h = _treeHeight * (band == 0 ? 0.82f : 0.96f) * _cell;
                    // The tree is sunk 3.5% of its height into the ground.
                    p.y = _surface.Height(p, _datum) - h * 0.035f;
                    // The model and the rotation vary with the group count and band, so
                    // neighbouring trees alternate between the two models and get different
                    // headings.
                    var tree = StadiumPropModels.Place((groups + band) % 2 == 0 ? "TreeA" : "TreeB", group, p,
                        Quaternion.Euler(0f, 19f + groups * 83f + band * 137f, 0f), new Vector3(h * 1.4f, h, h * 1.4f));
                    // Place can return no object; that tree is simply skipped.
                    if (tree == null) continue;
                    Bounds bounds; StadiumPropModels.TryBounds(tree.transform, out bounds);
                    if (StadiumPropModels.OverlapsXZ(bounds, _board, 0.4f * _cell) ||
                        occupied.OverlapsXZ(bounds, 0.4f * _cell)) { StadiumPropModels.Release(tree); continue; }
                    // Trees that are kept become path exclusions with a 0.41-cell margin. They
                    // still shape the path mesh because PublishPaths runs after this.
                    _paths.Exclude(bounds, 0.41f * _cell);
                }
                groups++;
            }
        }

        /// <summary>
        /// Gives the ground height, or the datum where no triangle is hit, raised by 0.045 cells.
        /// </summary>
        private float GroundY(Vector3 p) { return _surface.Height(p, _datum) + 0.045f * _cell; }

        /// <summary>
        /// Among readable meshes named Arm_Front_Apron whose renderer centre lies on the requested
        /// side of the board, finds the world vertex nearest the board centre in z. The tip takes
        /// that vertex's x and z but the renderer's top y. It returns false when no matching mesh
        /// is found.
        /// </summary>
        private bool TryApronTip(Transform stand, int side, out Vector3 tip)
        {
            tip = default(Vector3);
            float best = float.PositiveInfinity;
            foreach (var filter in stand.GetComponentsInChildren<MeshFilter>(true))
            {
                if (!filter.name.Contains("Arm_Front_Apron") || filter.sharedMesh == null || !filter.sharedMesh.isReadable) continue;
                var bounds = filter.GetComponent<Renderer>().bounds;
                if ((bounds.center.x - _board.center.x) * side <= 0f) continue;
                foreach (var local in filter.sharedMesh.vertices)
                {
                    var p = filter.transform.TransformPoint(local);
                    float nearness = Mathf.Abs(p.z - _board.center.z);
                    if (nearness < best) { best = nearness; tip = new Vector3(p.x, bounds.max.y, p.z); }
                }
            }
            return !float.IsPositiveInfinity(best);
        }

        private static Bounds PhysicalBounds(Transform stand)
        {
            // If the stand has no mesh renderers, the result is a zero-size box at the stand's
            // position. Inactive children are included.
            Bounds bounds = new Bounds(stand.position, Vector3.zero); bool first = true;
            foreach (var renderer in stand.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (first) { bounds = renderer.bounds; first = false; } else bounds.Encapsulate(renderer.bounds);
            }
            return bounds;
        }

        private static bool PartBounds(Transform stand, string prefix, out Bounds bounds)
        {
            // The first matching renderer replaces the default bounds instead of growing from the
            // origin.
            bounds = default(Bounds); bool found = false;
            foreach (var renderer in stand.GetComponentsInChildren<MeshRenderer>(true))
            {
                if (!renderer.name.StartsWith(prefix)) continue;
                if (!found) bounds = renderer.bounds; else bounds.Encapsulate(renderer.bounds); found = true;
            }
            return found;
        }

        private void EnsureMaterials()
        {
            // On later rebuilds the cached materials are reused, and only the path material is
            // rescaled to the current cell.
            if (_materials != null) { StadiumPathSurface.SetScale(_materials[matPath], _cell); return; }
            var colors = new[] { new Color(0.73f, 0.72f, 0.65f), new Color(0.24f, 0.34f, 0.35f) };
            // Two lit colours fill slots 0 and 1, and the extra slot, index 2 = colors.Length,
            // holds the path material.
            _materials = new Material[colors.Length + 1];
            for (int i = 0; i < colors.Length; i++)
            {
                _materials[i] = MaterialFactory.Lit(colors[i]);
                _materials[i].name = "Stadium Infrastructure " + i;
                _materials[i].SetFloat("_Smoothness", 0.06f);
            }
            _materials[matPath] = StadiumPathSurface.Create(_cell, true);
        }

        private Transform PublishPaths()
        {
            // The path network meshes itself using this ground sampler for heights. The resulting
            // renderer casts no shadows but receives them.
            var mesh = _paths.Build(point => _surface.Height(point, _datum));
            _meshes.Add(mesh); var go = new GameObject("Paths", typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(_root, false); go.GetComponent<MeshFilter>().sharedMesh = mesh;
            Renderer renderer = go.GetComponent<MeshRenderer>(); renderer.sharedMaterial = _materials[matPath];
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; renderer.receiveShadows = true;
            return go.transform;
        }

        private void PublishGroundDetails(Transform paths)
        {
            // Without a Walkway mesh or the atlas texture, no ground details are built.
            var walkway = _ground.Find("Walkway")?.GetComponent<MeshFilter>()?.sharedMesh;
            if (walkway == null) return;
            EnsureDetailMaterials();
            if (_detailMaterials == null) return;
            // When trees are disabled, this finds no child and the details builder gets null for
            // it.
            var trees = _root.Find("Trees");
            var builder = new StadiumGroundDetails(_cell, _board, point => _surface.Height(point, _datum), _paths);
            Mesh mesh = builder.Build(walkway, paths, trees, _far, _near, _root);
            _meshes.Add(mesh);
            var go = new GameObject("GroundDetails", typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(_root, false);
            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            Renderer renderer = go.GetComponent<MeshRenderer>();
            renderer.sharedMaterials = _detailMaterials;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
        }

        private void EnsureDetailMaterials()
        {
            if (_detailMaterials != null) return;
            var atlas = Resources.Load<Texture2D>("Textures/Materials/StadiumGroundDetailsAtlas");
            // If the atlas is missing, _detailMaterials stays null, so the next rebuild tries to
            // load it again.
            if (atlas == null) return;
            var material = MaterialFactory.TexturedMarkerTransparent(atlas, new Color(1f, 1f, 1f, 0.88f));
            material.name = "Stadium Ground Detail Atlas";
            _detailMaterials = new[] { material };
        }

        private Transform Publish(string name, Builder builder)
        {
            Material[] used;
            // The returned materials match the finished mesh's submeshes one for one, in order.
            Mesh mesh = builder.Finish(name, _materials, out used); _meshes.Add(mesh);
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(_root, false); go.GetComponent<MeshFilter>().sharedMesh = mesh;
            Renderer renderer = go.GetComponent<MeshRenderer>(); renderer.sharedMaterials = used;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On; renderer.receiveShadows = true;
            return go.transform;
        }

        private void Clear()
        {
            // Falls back to a lookup by name when the field is unset.
            if (_root == null) _root = transform.Find(RootName);
            if (_root != null)
            {
                // Destroy in play mode waits until the end of the frame, so the old root is hidden
                // and renamed first; it stops rendering at once, and a lookup of RootName cannot
                // find it.
                _root.gameObject.SetActive(false);
                _root.name = "RetiredInfrastructure";
                Release(_root.gameObject);
                _root = null;
            }
            foreach (var mesh in _meshes) Release(mesh);
            _meshes.Clear();
        }

        private void OnDestroy()
        {
            Clear();
            // Unlike Clear, this also releases the cached materials.
            if (_materials != null) foreach (var material in _materials) Release(material);
            if (_detailMaterials != null) foreach (var material in _detailMaterials) Release(material);
        }

        private static void Release(Object value)
        {
            if (value == null) return;
            // DestroyImmediate is used outside play mode, where Destroy cannot be used.
            if (Application.isPlaying) Destroy(value); else DestroyImmediate(value);
        }

        /// <summary>
        /// Stores world-space triangles as a flat list, three entries per triangle, taken from
        /// active mesh filters with readable meshes. The optional prefix limits them to children
        /// whose names start with it.
        /// </summary>
        private sealed class Surface
        {
            private readonly List<Vector3> _triangles = new List<Vector3>();
            public Surface(params Transform[] roots) { foreach (var root in roots) Add(root, null); }
            public Surface(Transform root, string prefix) { Add(root, prefix); }
            private void Add(Transform root, string prefix)
            {
                foreach (var filter in root.GetComponentsInChildren<MeshFilter>())
                {
                    if (prefix != null && !filter.name.StartsWith(prefix)) continue;
                    var mesh = filter.sharedMesh; if (mesh == null || !mesh.isReadable) continue;
                    var vertices = mesh.vertices;
                    foreach (var i in mesh.triangles) _triangles.Add(filter.transform.TransformPoint(vertices[i]));
                }
            }
            /// <summary>
            /// Tests whether the bounds, grown by clearance in x and z, overlap any triangle in the
            /// XZ plane, ignoring y. Each triangle first gets a cheap box reject, then an edge-axis
            /// test.
            /// </summary>
            public bool OverlapsXZ(Bounds bounds, float clearance)
            {
                Vector3 extents = bounds.extents + new Vector3(clearance, 0f, clearance);
                for (int i = 0; i < _triangles.Count; i += 3)
                {
                    Vector3 a = _triangles[i] - bounds.center;
                    Vector3 b = _triangles[i + 1] - bounds.center;
                    Vector3 c = _triangles[i + 2] - bounds.center;
                    if (Mathf.Min(a.x, b.x, c.x) > extents.x || Mathf.Max(a.x, b.x, c.x) < -extents.x ||
                        Mathf.Min(a.z, b.z, c.z) > extents.z || Mathf.Max(a.z, b.z, c.z) < -extents.z) continue;
                    // Separating-axis test for each triangle edge in the XZ plane.
                    if (Separated(a, b, c, b - a, extents) || Separated(a, b, c, c - b, extents) ||
                        Separated(a, b, c, a - c, extents)) continue;
                    return true;
                }
                return false;
            }

            private static bool Separated(Vector3 a, Vector3 b, Vector3 c, Vector3 edge,
                Vector3 extents)
            {
                // The axis is the edge turned 90 degrees in XZ. The box's half-width projected on
                // it is compared with the triangle's projected interval.
                Vector3 axis = new Vector3(-edge.z, 0f, edge.x);
                float radius = Mathf.Abs(axis.x) * extents.x + Mathf.Abs(axis.z) * extents.z;
                float pa = Vector3.Dot(a, axis), pb = Vector3.Dot(b, axis), pc = Vector3.Dot(c, axis);
                return Mathf.Min(pa, pb, pc) > radius || Mathf.Max(pa, pb, pc) < -radius;
            }

            /// <summary>
            /// Uses XZ barycentric weights to find every triangle above or below the point and
            /// returns the highest interpolated y. Points exactly on an edge count, within a small
            /// tolerance. For example, a triangle's centroid gets weights of one third each, which
            /// gives the average of its three y values.
            /// </summary>
            public float Height(Vector3 point, float fallback)
            {
                float found = float.NegativeInfinity;
                for (int i = 0; i < _triangles.Count; i += 3)
                {
                    Vector3 a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                    float denominator = (b.z - c.z) * (a.x - c.x) + (c.x - b.x) * (a.z - c.z);
                    // Triangles that are vertical or degenerate in XZ have no usable weights and
                    // are skipped.
                    if (Mathf.Abs(denominator) < 0.000001f) continue;
                    float wa = ((b.z - c.z) * (point.x - c.x) + (c.x - b.x) * (point.z - c.z)) / denominator;
                    float wb = ((c.z - a.z) * (point.x - c.x) + (a.x - c.x) * (point.z - c.z)) / denominator;
                    if (wa < -0.0001f || wb < -0.0001f || wa + wb > 1.0001f) continue;
                    found = Mathf.Max(found, wa * a.y + wb * b.y + (1f - wa - wb) * c.y);
                }
                return float.IsNegativeInfinity(found) ? fallback : found;
            }
        }

        /// <summary>
        /// Gathers vertices that are never shared, plus one index list per material slot 0 and 1.
        /// As a result, RecalculateNormals gives every face its own flat normal.
        /// </summary>
        private sealed class Builder
        {
            private readonly List<Vector3> _vertices = new List<Vector3>();
            private readonly List<int>[] _indices = new[] { new List<int>(), new List<int>() };
            private void Triangle(Vector3 a, Vector3 b, Vector3 c, int material)
            {
                int k = _vertices.Count; _vertices.AddRange(new[] { a, b, c }); _indices[material].AddRange(new[] { k, k + 1, k + 2 });
            }
            private void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, int material)
            {
                int k = _vertices.Count; _vertices.AddRange(new[] { a, b, c, d }); _indices[material].AddRange(new[] { k, k + 1, k + 2, k, k + 2, k + 3 });
            }
            /// <summary>
            /// Lays a flat quad from a to b, whose width can change along its length, and hangs
            /// four side walls from its edges, depth units deep.
            /// </summary>
            public void Strip(Vector3 a, Vector3 b, float widthA, float widthB, float depth, int material)
            {
                Vector3 normal = Vector3.Cross(Vector3.up, b - a).normalized;
                var top = new[] { a - normal * (widthA * 0.5f), b - normal * (widthB * 0.5f), b + normal * (widthB * 0.5f), a + normal * (widthA * 0.5f) };
                Quad(top[0], top[1], top[2], top[3], material);
                for (int i = 0; i < 4; i++)
                {
                    int n = (i + 1) % 4;
                    Quad(top[n], top[i], top[i] - Vector3.up * depth, top[n] - Vector3.up * depth, material);
                }
            }
            /// <summary>
            /// Builds a prism whose footprint is an octagon with corners cut by the bevel, or a
            /// plain rectangle when the bevel is zero. The top and bottom are fans from the centre.
            /// The bevel is capped at a quarter of the smaller side.
            /// </summary>
            public void Block(Vector3 center, Vector3 size, Quaternion rotation, int material, float bevel = 0f)
            {
                float hx = size.x * 0.5f, hz = size.z * 0.5f;
                float b = Mathf.Clamp(bevel, 0f, Mathf.Min(hx, hz) * 0.5f);
                var footprint = b > 0f ? new[] {
                    new Vector2(-hx + b, -hz), new Vector2(-hx, -hz + b), new Vector2(-hx, hz - b), new Vector2(-hx + b, hz),
                    new Vector2(hx - b, hz), new Vector2(hx, hz - b), new Vector2(hx, -hz + b), new Vector2(hx - b, -hz) } :
                    new[] { new Vector2(-hx, -hz), new Vector2(-hx, hz), new Vector2(hx, hz), new Vector2(hx, -hz) };
                Vector3 top = center + rotation * (Vector3.up * (size.y * 0.5f));
                Vector3 bottom = center - rotation * (Vector3.up * (size.y * 0.5f));
                for (int i = 0; i < footprint.Length; i++)
                {
                    Vector2 p = footprint[i], n = footprint[(i + 1) % footprint.Length];
                    Vector3 pa = rotation * new Vector3(p.x, 0f, p.y), na = rotation * new Vector3(n.x, 0f, n.y);
                    Triangle(top, top + pa, top + na, material);
                    Triangle(bottom, bottom + na, bottom + pa, material);
                    Quad(top + na, top + pa, bottom + pa, bottom + na, material);
                }
            }
            public void Pipe(Vector3 a, Vector3 b, float radius, int material)
            {
                // A zero-length segment has no direction to orient the pipe, so nothing is
                // emitted.
                if ((b - a).sqrMagnitude < 0.000001f) return;
                // Builds an eight-sided prism along a to b, with capped ends.
                int slices = 8; Quaternion rotation = Quaternion.FromToRotation(Vector3.up, (b - a).normalized);
                for (int i = 0; i < slices; i++)
                {
                    float u = i * Mathf.PI * 2f / slices, v = (i + 1) * Mathf.PI * 2f / slices;
                    Vector3 p = rotation * new Vector3(Mathf.Cos(u), 0f, Mathf.Sin(u)) * radius;
                    Vector3 n = rotation * new Vector3(Mathf.Cos(v), 0f, Mathf.Sin(v)) * radius;
                    Quad(a + p, b + p, b + n, a + n, material); Triangle(b, b + n, b + p, material); Triangle(a, a + p, a + n, material);
                }
            }
            /// <summary>
            /// Only slots that received triangles become submeshes, renumbered from zero. For
            /// example, a builder that holds only rails yields one submesh, and used then contains
            /// only the metal material.
            /// </summary>
            public Mesh Finish(string name, Material[] materials, out Material[] used)
            {
                var mesh = new Mesh { name = name }; mesh.SetVertices(_vertices);
                var subset = new List<Material>();
                for (int i = 0; i < _indices.Length; i++) if (_indices[i].Count > 0) subset.Add(materials[i]);
                mesh.subMeshCount = subset.Count; int k = 0;
                foreach (var indices in _indices) if (indices.Count > 0) mesh.SetTriangles(indices, k++);
                mesh.RecalculateNormals(); mesh.RecalculateBounds(); used = subset.ToArray(); return mesh;
            }
        }
    }
}
