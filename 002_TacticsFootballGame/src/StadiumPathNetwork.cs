/*
 * Builds a walkable paving mesh from straight or curved routes. Add turns each pair of endpoints
 * into a sampled, meandering Route and grows one shared bounds around the samples, while Exclude
 * records boxes to keep clear. Distance merges every route's signed distance (positive on paving)
 * with a smooth maximum and then cuts the exclusions out. Build samples that field on a grid over
 * the grown bounds, clips each grid triangle to the positive region and lifts its vertices between
 * the ground height and the routes' heights. StadiumPathSurface creates the material that draws
 * the result, with its texture and edge scale tied to the same cell size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace TacticsFootball.Game
{
    /// <summary>A network of walkable paving routes. Each route is a meandering curve whose half-width
    /// varies along its length, and routes merge through a smooth polynomial blend.</summary>
    internal sealed class StadiumPathNetwork
    {
        /// <summary>
        /// Model cell size; every distance, step and blend in the network is a multiple of it.
        /// </summary>
        private readonly float _cell;
        /// <summary>
        /// Covers every route sample; Add seeds it at the first route's start point, so it is
        /// meaningful only once a route exists.
        /// </summary>
        private Bounds _bounds;
        private readonly List<Route> _routes = new List<Route>();
        /// <summary>
        /// Boxes already grown by their margin; Distance uses only their X and Z extent.
        /// </summary>
        private readonly List<Bounds> _exclusions = new List<Bounds>();

        /// <param name="cell">Model cells, the paving pattern scales with it.</param>
        public StadiumPathNetwork(float cell) { _cell = cell; }

        /// <summary>Areas expanded by the margin are cut out of the paving field.</summary>
        public void Exclude(Bounds bounds, float margin)
        {
            // Bounds.Expand grows the size, so adding twice the margin moves each X and Z face out
            // by one margin and leaves the height unchanged.
            bounds.Expand(new Vector3(margin * 2f, 0, margin * 2f));
            _exclusions.Add(bounds);
        }

        public void Add(Vector3 a, Vector3 b, float widthA, float widthB,
            bool clipStart = false, bool clipEnd = false,
            Vector3 startDirection = default, Vector3 endDirection = default)
        {
            // Routes whose ends lie under a thousandth of a cell apart in XZ are dropped before
            // any samples are made.
            if (Vector2.Distance(XZ(a), XZ(b)) < 0.001f * _cell) return;
            Route route = new Route(a, b, widthA, widthB, _cell, clipStart, clipEnd, startDirection, endDirection);
            if (_routes.Count == 0) _bounds = new Bounds(a, Vector3.zero);
            foreach (Vector3 point in route.Points) _bounds.Encapsulate(point);
            _routes.Add(route);
        }

        /// <summary>
        /// Routes are merged with a polynomial smooth maximum: with blend = 0.32 cell, two routes
        /// both at 0 give 0 + 1·1·0.32·0.25 = 0.08 cell, so junctions swell slightly instead of
        /// meeting in a crease; values further apart than the blend take the plain maximum.
        /// </summary>
        public float Distance(Vector2 point)
        {
            // A far negative start makes h zero on the first route, so its value passes through
            // unchanged.
            float nearest = -10000f * _cell;
            foreach (Route route in _routes)
            {
                float value = route.Sample(point, out _);
                float blend = 0.32f * _cell;
                float h = Mathf.Max(blend - Mathf.Abs(nearest - value), 0f) / blend;
                nearest = Mathf.Max(nearest, value) + h * h * blend * 0.25f;
            }
            // Points inside an exclusion box, or within 0.24 cell outside it, become negative and
            // so fall off the paving.
            foreach (Bounds bounds in _exclusions)
                nearest = Mathf.Min(nearest, BoxDistance(point, bounds) - 0.24f * _cell);
            return nearest;
        }

        /// <summary>Evaluates the blended distance field on a regular model-space grid and polygonises it
        /// cell by cell in triangles, lifting each vertex onto the heights of the nearby routes.</summary>
        public Mesh Build(Func<Vector3, float> groundHeight)
        {
            Mesh mesh = new Mesh { name = "JoinedStadiumPaths" };
            // With no routes an empty, named mesh is returned.
            if (_routes.Count == 0) return mesh;
            float maxRadius = 0f;
            foreach (Route route in _routes) maxRadius = Mathf.Max(maxRadius, route.MaxRadius);
            Bounds bounds = _bounds;
            // The grid covers the route samples plus the widest half-width and one cell on every
            // side, so the paving edge stays inside the grid.
            bounds.Expand(new Vector3(maxRadius + _cell, 0f, maxRadius + _cell) * 2f);
            float step = 0.22f * _cell;
            int cells = Mathf.CeilToInt(bounds.size.x / step);
            int rows = Mathf.CeilToInt(bounds.size.z / step);
            int stride = rows + 1;
            Vector2[] points = new Vector2[(cells + 1) * stride];
            float[] field = new float[points.Length];
            for (int x = 0; x <= cells; x++)
            {
                for (int z = 0; z <= rows; z++)
                {
                    // Column-major layout: +1 steps to the next row in Z and +stride to the next
                    // column in X.
                    int i = x * stride + z;
                    points[i] = new Vector2(bounds.min.x + x * step, bounds.min.z + z * step);
                    // The 0.22 cell offset widens the paving by that amount before the zero
                    // contour is extracted.
                    field[i] = Distance(points[i]) + 0.22f * _cell;
                }
            }
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<Vector2> edges = new List<Vector2>();
            List<int> triangles = new List<int>();
            // Keyed by a grid edge, or by a grid point paired with itself, so triangles that share
            // an edge or corner share its vertex.
            Dictionary<(int, int), int> cache = new Dictionary<(int, int), int>();
            List<int> polygon = new List<int>(4);
            for (int x = 0; x < cells; x++)
            {
                for (int z = 0; z < rows; z++)
                {
                    int bl = x * stride + z, br = bl + 1, tl = bl + stride, tr = tl + 1;
                    // Each grid square is split into two triangles along its br–tl diagonal.
                    Cut(bl, br, tl); Cut(tl, br, tr);
                }
            }
            // Meshes default to 16-bit indices, which cannot address more than 65535 vertices.
            if (vertices.Count > 65535) mesh.indexFormat = IndexFormat.UInt32;
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uv);
            // UV channel 1 holds Vertex's interior value in X.
            mesh.SetUVs(1, edges);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;

            void Cut(int first, int second, int third)
            {
                // Clips one grid triangle to the region where the field is at least 0, walking its
                // edges in order so the polygon of up to four corners stays in perimeter order.
                polygon.Clear();
                Edge(third, first); Edge(first, second); Edge(second, third);
                // Fan triangulation from the first polygon vertex; triangles with a non-positive Y
                // cross product, such as zero-area ones where a crossing meets a grid point, are
                // dropped.
                for (int i = 1; i + 1 < polygon.Count; i++)
                {
                    int o = polygon[0], c = polygon[i], b = polygon[i + 1];
                    if (Vector3.Cross(vertices[c] - vertices[o], vertices[b] - vertices[o]).y <= 0) continue;
                    triangles.Add(o); triangles.Add(c); triangles.Add(b);
                }
            }

            void Edge(int a, int b)
            {
                // For the directed edge a→b a crossing vertex is added on a sign change, then b if
                // it is inside; a was added by the preceding edge, which ends at it.
                bool inside = field[a] >= 0, next = field[b] >= 0;
                if (inside != next) polygon.Add(Vertex(a, b));
                if (next) polygon.Add(Vertex(b, b));
            }

            int Vertex(int a, int to)
            {
                // Key order is normalised so an edge walked in opposite directions by two
                // triangles hits the same cache entry.
                if (a > to) { int swap = to; to = a; a = swap; }
                if (cache.TryGetValue((a, to), out int existing)) return existing;
                // Linear zero crossing: field[a] = 0.3 and field[to] = -0.1 give t = 0.3 / 0.4 =
                // 0.75. A key with a == to is the grid point itself.
                float t = a == to ? 0 : field[a] / (field[a] - field[to]);
                Vector2 point = Vector2.Lerp(points[a], points[to], t);
                // Only grid points get a non-zero interior value, their positive field; crossing
                // vertices lie on the edge and get 0.
                float interior = a == to ? Mathf.Max(0, field[a]) : 0;
                Vector3 joined = new Vector3(point.x, 0, point.y);
                float surface = groundHeight(joined);
                float paving = surface;
                foreach (Route route in _routes)
                {
                    float value = route.Sample(point, out float height);
                    // Routes whose clipped value is below -0.22 cell are skipped; the call also
                    // returns the height of that route's nearest centreline segment.
                    if (value < -0.22f * _cell) continue;
                    // The unclipped value drives the lift, so clipping an end does not drop the
                    // height along the clip line.
                    value = route.Sample(point, out _, clip: false);
                    // Lift rises smoothly from 0 at value -0.18 cell to 1 at 0.22 cell; paving
                    // keeps the highest blend over all routes and never sinks below the ground.
                    float lift = Mathf.SmoothStep(0, 1,
                        Mathf.Clamp01((value + 0.18f * _cell) / (0.4f * _cell)));
                    paving = Mathf.Max(paving, Mathf.Lerp(surface, height, lift));
                }
                joined.y = paving + 0.008f * _cell;
                int index = vertices.Count;
                cache.Add((a, to), index);
                vertices.Add(joined);
                // UV0 is the model-space XZ position, so the material's texture scale sets the
                // pattern size.
                uv.Add(point);
                edges.Add(new Vector2(interior, 0));
                return index;
            }
        }

        private static Vector2 XZ(Vector3 point) { return new Vector2(point.x, point.z); }

        /// <summary>
        /// Signed distance to the box's XZ rectangle: positive outside (distance to the nearest
        /// face or corner), negative inside (distance to the nearest face).
        /// </summary>
        private static float BoxDistance(Vector2 point, Bounds bounds)
        {
            Vector2 d = new Vector2(Mathf.Abs(point.x - bounds.center.x) - bounds.extents.x,
                Mathf.Abs(point.y - bounds.center.z) - bounds.extents.z);
            return new Vector2(Mathf.Max(d.x, 0), Mathf.Max(d.y, 0)).magnitude
                + Mathf.Min(Mathf.Max(d.x, d.y), 0);
        }

        private sealed class Route
        {
            public readonly Vector3[] Points;
            private readonly float _widthA, _widthB;
            private readonly bool _clipStart, _clipEnd;
            /// <summary>
            /// Angle in [0, 2π) derived from the endpoint coordinates, so the same endpoints always
            /// give the same meander.
            /// </summary>
            private readonly float _phase;

            /// <summary>
            /// Sample's width wobble can exceed this by up to 10.5%; Build's extra one-cell margin
            /// covers that.
            /// </summary>
            public float MaxRadius { get { return Mathf.Max(_widthA, _widthB) * 0.5f; } }

            public Route(Vector3 a, Vector3 b, float widthA, float widthB, float cell,
                bool clipStart, bool clipEnd, Vector3 startDirection, Vector3 endDirection)
            {
                _widthA = widthA;
                _widthB = widthB;
                _clipStart = clipStart;
                _clipEnd = clipEnd;
                float d = Vector2.Distance(XZ(a), XZ(b));
                Vector3 direction = (b - a).normalized;
                bool curved = startDirection.sqrMagnitude > 0 || endDirection.sqrMagnitude > 0;
                _phase = Mathf.Repeat(a.x * .173f + a.z * .271f + b.x * .113f + b.z * .197f, 1) * Mathf.PI * 2;
                // Cubic Bézier control points a third of the XZ distance along the given end
                // directions, or along a→b when none is given, which leaves the curve straight.
                Vector3 p1 = a + (startDirection.sqrMagnitude > 0 ? startDirection.normalized : direction) * d / 3f;
                Vector3 p2 = b - (endDirection.sqrMagnitude > 0 ? endDirection.normalized : direction) * d / 3f;
                Vector3 right = Vector3.Cross(Vector3.up, direction).normalized;
                // About one sample per 0.42 cell, never fewer than 6 segments.
                int steps = Mathf.Max(6, Mathf.CeilToInt(d / (.42f * cell)));
                Points = new Vector3[steps + 1];
                for (int i = 0; i <= steps; i++)
                {
                    float u = i / (float)steps, w = 1 - u;
                    Points[i] = a * (w * w * w) + p1 * (3 * w * w * u) + p2 * (3 * w * u * u)
                        + b * (u * u * u) + right * Meander(u, curved, cell);
                    // Heights run linearly between the end heights, replacing the Bézier and
                    // meander Y.
                    Points[i].y = Mathf.Lerp(a.y, b.y, u);
                }
            }

            /// <summary>Low-frequency sideways route meander that fades out towards both endpoints and is
            /// weaker on routes with given end directions.</summary>
            private float Meander(float t, bool curved, float cell)
            {
                // Zero at t = 0 and t = 1, so the first and last samples sit exactly on a and b.
                float endTaper = Mathf.Sin(t * Mathf.PI);
                // Amplitudes in cells: 0.12 and 0.055 on straight routes, 0.035 and 0.018 on
                // curved ones.
                float primary = Mathf.Sin(t * Mathf.PI * 2f + _phase) * (curved ? .035f : .12f);
                float secondary = Mathf.Sin(t * Mathf.PI * 5f + _phase * .63f) * (curved ? .018f : .055f);
                return (primary + secondary) * endTaper * cell;
            }

            /// <summary>Signed distance to the sampled centreline using its local, slightly varying
            /// half-width; positive inside. Optionally clipped flat at the start and end.</summary>
            public float Sample(Vector2 p, out float height, bool clip = true)
            {
                // Keeps the largest value over all segments, i.e. the nearest width-adjusted
                // segment, and that segment's interpolated height.
                float best = float.NegativeInfinity;
                height = Points[0].y;
                for (int i = 0; i + 1 < Points.Length; i++)
                {
                    Vector2 a = XZ(Points[i]), b = XZ(Points[i + 1]);
                    Vector2 segment = b - a;
                    float u = Mathf.Clamp01(Vector2.Dot(p - a, segment) / segment.sqrMagnitude);
                    float progress = (i + u) / (Points.Length - 1f);
                    // Widths 2 and 2 give half-width 1, so a point 0.5 from the centreline at
                    // either end (taper 0) scores 1 − 0.5 = 0.5.
                    float halfWidth = Mathf.Lerp(_widthA, _widthB, Mathf.SmoothStep(0, 1, progress)) * .5f;
                    float taper = Mathf.Sin(progress * Mathf.PI);
                    float meander = .07f * Mathf.Sin(progress * Mathf.PI * 4f + _phase)
                        + .035f * Mathf.Sin(progress * Mathf.PI * 9f - _phase * .7f);
                    float value = halfWidth * (1f + taper * meander) - Vector2.Distance(p, Vector2.Lerp(a, b, u));
                    if (value <= best) continue;
                    best = value;
                    height = Mathf.Lerp(Points[i].y, Points[i + 1].y, u);
                }
                // The start clip caps the value with the signed distance along the first segment
                // from the first sample, negative behind it, so the paving ends on a straight
                // line.
                if (clip && _clipStart)
                    best = Mathf.Min(best, Vector2.Dot(p - XZ(Points[0]), (XZ(Points[1]) - XZ(Points[0])).normalized));
                if (clip && _clipEnd)
                    best = Mathf.Min(best, Vector2.Dot(XZ(Points[Points.Length - 1]) - p,
                        (XZ(Points[Points.Length - 1]) - XZ(Points[Points.Length - 2])).normalized));
                return best;
            }
        }
    }

    /// <summary>Creates and configures the material for painted stadium paths.</summary>
    internal static class StadiumPathSurface
    {
        public static Material Create(float cell, bool overlay = false)
        {
            // Shader and stone texture come from Resources; overlay mode also stops depth writes,
            // moves to the transparent queue and disables both depth-only passes.
            Material material = new Material(Resources.Load<Shader>("Shaders/StadiumPath")) { name = "Stadium Painted Path" };
            material.SetTexture("_BaseMap", Resources.Load<Texture2D>("Textures/Materials/StadiumPathStone"));
            material.SetFloat("_Overlay", overlay ? 1f : 0f);
            material.SetFloat("_ZWrite", overlay ? 0f : 1f);
            if (overlay)
            {
                material.renderQueue = (int)RenderQueue.Transparent;
                material.SetOverrideTag("RenderType", "Transparent");
                material.SetShaderPassEnabled("DepthOnly", false);
                material.SetShaderPassEnabled("DepthNormalsOnly", false);
            }
            SetScale(material, cell);
            return material;
        }

        public static void SetScale(Material material, float cell)
        {
            if (material == null) return;
            // UV0 is model-space XZ, so a scale of 1/(4 cell) repeats the stone texture every four
            // cells.
            material.SetTextureScale("_BaseMap", Vector2.one / (4f * cell));
            // Reads _Overlay back, so it must be set first, as Create does; overlay edges are 0.44
            // cell wide, opaque ones 0.12 cell.
            material.SetFloat("_EdgeWidth", (material.GetFloat("_Overlay") > .5f ? .44f : .12f) * cell);
        }

        /// <summary>Copies the grass material's base colour into the path's grass colour.</summary>
        public static void MatchGrass(Material path, Material grass)
        {
            if (path != null && grass != null && grass.HasProperty("_BaseColor"))
                path.SetColor("_GrassColor", grass.GetColor("_BaseColor"));
        }
    }
}
