/*
 * Builds procedural ground around a rectangular board: a walkway ring, a grass surface that runs
 * out into a sloping terrain, and a stone retaining wall, each with a generated or assigned
 * material. Rebuild stores the board, ground level, cell size and stands, then BuildGround takes a
 * convex hull of the board and stand meshes in the XZ plane and casts one ray per sampled angle to
 * place concentric rings of vertices. UpdateMesh joins consecutive rings into quads, so every
 * vertex array is ring-major with one vertex per angle. ConnectPanorama only adds geometry after a
 * build: it reuses the stored grass rings and angles, appends five rings out to the panorama, and
 * sets horizon values on the grass renderer. A later build replaces that extended mesh, so
 * ConnectPanorama must be called again to restore the horizon rings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace TacticsFootball.Game
{
    [DisallowMultipleComponent]
    public sealed class StadiumGroundEnvironment : MonoBehaviour
    {
        /// <summary>
        /// Count of evenly spaced angles; hull vertices and board corners add more, so the real
        /// ring size is usually larger.
        /// </summary>
        private const int BaseSegments = 96;
        /// <summary>
        /// The loop writes rows 1 to 8 at ring indices 4 to 11, so the grass mesh has GrassRows + 3
        /// = 12 rings.
        /// </summary>
        private const int GrassRows = 9;
        private const string GroundRootName = "StadiumGround";
        private const string GrassTexturePath = "Textures/Materials/StadiumGrassPainterly";

        [Header("Ground proportions (in pitch-cell units)")]
        [Tooltip("Typical path width, gently varied around the stadium. Use Rebuild Ground after editing.")]
        [SerializeField, Min(0.1f)] private float _walkwayWidth = 0.55f;
        [Tooltip("Typical width of the near grass. Beyond it, the same surface continues into a gentle slope.")]
        [SerializeField, Min(0.5f)] private float _grassWidth = 5f;
        [Tooltip("Amplitude of broad terrain undulations; distant ground slopes down independently.")]
        [SerializeField, Range(0f, 0.3f)] private float _terrainAmplitude = 0.16f;

        [Header("Materials (empty uses painted paths and matte grass)")]
        [SerializeField] private Material _walkwayMaterial;
        [Tooltip("Use TacticsFootball/StadiumGround for automatic colour blending into the panorama. Other shaders are kept unchanged.")]
        [SerializeField] private Material _grassMaterial;

        [Header("Stone retaining edge (use Rebuild Ground after editing)")]
        [SerializeField, Range(0.2f, 1.2f)] private float _wallHeight = 0.6f;
        [Tooltip("Texture repeat multiplier. Lower values give larger stone blocks.")]
        [SerializeField, Range(0.25f, 3f)] private float _wallTiling = 1f;
        /// <summary>
        /// Generated meshes and materials are owned here and released in OnDestroy; materials
        /// assigned in the inspector are not.
        /// </summary>
        private Mesh _wallMesh;
        private Material _wallMaterial;
        private Material _wallCapMaterial;
        private Material _defaultWalkwayMaterial;
        private Material _defaultGrassMaterial;
        private Mesh _walkwayMesh;
        private Mesh _grassMesh;
        private Bounds _board;
        private float _groundLevel;
        private float _cellSize;
        private Transform _farStand;
        private Transform _nearStand;
        /// <summary>
        /// Grass rings from the last build, whose last ring is the outermost slope row;
        /// ConnectPanorama starts from that ring.
        /// </summary>
        private Vector3[] _nearGrassVertices;
        /// <summary>
        /// Sorted angles from the last build; their count is the ring size that both BuildGround
        /// and ConnectPanorama rely on.
        /// </summary>
        private List<float> _angles;
        private StadiumPanoramaController _panorama;
        /// <summary>
        /// Reused property block so horizon values are written without creating a material
        /// instance.
        /// </summary>
        private MaterialPropertyBlock _horizonProperties;

        /// <summary>
        /// Largest XZ distance from the board centre to the outermost grass ring of the last build;
        /// ConnectPanorama does not change it.
        /// </summary>
        public float OuterRadius { get; private set; }
        /// <summary>
        /// Sits 0.75 cells under the ground level, for example -1.5 when the ground is at 0 and a
        /// cell is 2 units.
        /// </summary>
        public float HorizonLevelY => _groundLevel - 0.75f * _cellSize;
        public float CellSize => _cellSize;

        /// <summary>
        /// Extends the grass with five rings from each rim vertex to outerRadius, sinking them
        /// toward HorizonLevelY, then passes the board centre, a distance range and the horizon
        /// colour to the grass renderer.
        /// </summary>
        public void ConnectPanorama(StadiumPanoramaController panorama, float nearestRadius, float outerRadius, Color horizonColor)
        {
            _panorama = panorama;
            if (_nearGrassVertices == null)
            {
                // The panorama is still kept so later builds can regenerate it, but the mesh is
                // left alone until a build has produced rings.
                return;
            }

            int angleCount = _angles.Count;
            // Room for five more rings; with 120 angles that is 12 × 120 existing vertices plus
            // 600 new ones.
            var vertices = new Vector3[_nearGrassVertices.Length + angleCount * 5];
            Array.Copy(_nearGrassVertices, vertices, _nearGrassVertices.Length);
            var center = new Vector2(_board.center.x, _board.center.z);
            for (int angle = 0; angle < angleCount; angle++)
            {
                // The last block of angleCount vertices is the outermost ring, so this is the rim
                // vertex at the same angle.
                Vector3 rim = _nearGrassVertices[_nearGrassVertices.Length - angleCount + angle];
                Vector2 offset = new Vector2(rim.x, rim.z) - center;
                float sourceRadius = offset.magnitude;
                Vector2 direction = offset / sourceRadius;
                for (int row = 0; row < 5; row++)
                {
                    // Progress runs 0.2, 0.4 up to 1.0, so the fifth ring lands exactly on
                    // outerRadius.
                    float horizonProgress = (row + 1f) / 5f;
                    float radius = Mathf.Lerp(sourceRadius, outerRadius, horizonProgress);
                    // Height blends from the rim toward the horizon level over the span up to
                    // max(rim + one cell, 0.85 × nearestRadius); with rim 40, cell 1 and
                    // nearestRadius 60 the blend is complete by radius 51.
                    float transition = Mathf.SmoothStep(0f, 1f,
                        Mathf.InverseLerp(sourceRadius, Mathf.Max(sourceRadius + _cellSize, nearestRadius * 0.85f), radius));
                    float height = Mathf.Lerp(rim.y, HorizonLevelY, transition);
                    // The sine term is zero at both ends of the span, so the noise bump, at most
                    // 0.12 cells, never moves the rim join or the outer edge.
                    height += _cellSize * 0.12f * Mathf.Sin(horizonProgress * Mathf.PI)
                        * TerrainField(direction * (radius / _cellSize));
                    // Ring-major placement after the existing rings keeps the layout that
                    // UpdateMesh triangulates.
                    vertices[_nearGrassVertices.Length + row * angleCount + angle] =
                        new Vector3(center.x + direction.x * radius, height, center.y + direction.y * radius);
                }
            }
            // Band 1 lies between the footprint ring and the walkway edge, which the walkway mesh
            // covers, so the grass leaves it open.
            UpdateMesh(ref _grassMesh, "StadiumGround_Grass", vertices, angleCount, 1);

            // Relies on the Grass child that SetSurface creates during a build.
            var grass = transform.Find("StadiumGround/Grass").GetComponent<MeshRenderer>();
            _horizonProperties ??= new MaterialPropertyBlock();
            // Reading the block first keeps any other per-renderer properties already set on it.
            grass.GetPropertyBlock(_horizonProperties);
            _horizonProperties.SetVector("_HorizonCenter", new Vector4(center.x, 0f, center.y, 0f));
            // Range starts at 0.6 × OuterRadius and ends at the same distance used for the height
            // blend above, so colour and height reach the horizon together.
            _horizonProperties.SetVector("_HorizonRange", new Vector4(OuterRadius * 0.6f, Mathf.Max(OuterRadius + _cellSize, nearestRadius * 0.85f), 0f, 0f));
            _horizonProperties.SetColor("_HorizonColor", horizonColor);
            grass.SetPropertyBlock(_horizonProperties);
        }

        /// <summary>
        /// Degenerate input (zero cell size or a flat board) returns before any stored state
        /// changes, so the previous ground stays.
        /// </summary>
        public void Rebuild(Bounds board, float groundLevel, float cellSize, Transform farStand, Transform nearStand, bool refreshPanorama = true)
        {
            if (cellSize <= Mathf.Epsilon || board.size.x <= 0f || board.size.z <= 0f)
            {
                return;
            }
            // Stored so the context-menu rebuild can repeat the build with the same inputs.
            _board = board; _groundLevel = groundLevel; _cellSize = cellSize; _farStand = farStand; _nearStand = nearStand;
            BuildGround(refreshPanorama);
        }

        [ContextMenu("Rebuild Ground")]
        private void RebuildGround() => BuildGround(true);

        /// <summary>
        /// Builds the walkway, grass and wall meshes from the stored inputs, assigns materials,
        /// then refreshes the panorama and the infrastructure that depend on the new ground.
        /// </summary>
        private void BuildGround(bool refreshPanorama)
        {
            if (_cellSize <= Mathf.Epsilon)
            {
                return;
            }
            // Brings serialized values back into the inspector ranges in case they were set
            // outside them.
            ClampSettings();
            Vector2 center = new Vector2(_board.center.x, _board.center.z);
            // Hull points are relative to the board centre, so ray casts below start at the
            // origin.
            List<Vector2> footprint = CollectFootprint(center, _board, _farStand, _nearStand);
            float walkwayWidth = _walkwayWidth * _cellSize;
            // The offset hull sits about half a walkway width outside the footprint; a wavy term
            // widens it further per angle.
            List<Vector2> walkwayBoundary = OffsetHull(footprint, walkwayWidth * 0.52f);
            float grassWidth = _grassWidth * _cellSize;
            float amplitude = _terrainAmplitude * _cellSize;
            // Lifts the ground slightly, 0.012 cells, above the given level.
            float groundY = _groundLevel + 0.012f * _cellSize;
            float wallHeight = _wallHeight * _cellSize;
            // With a cell of 1 and grass width 5 this is min(0.28, 1.25) = 0.28, so narrow grass
            // limits how far the wall foot steps out.
            float wallOffset = Mathf.Min(0.28f * _cellSize, grassWidth * 0.25f);
            float walkwayTopY = groundY + 0.025f * _cellSize;
            var boardHalf = new Vector2(_board.extents.x, _board.extents.z);
            Vector2 sourceOuterRadius = Vector2.zero;
            // Per-axis largest absolute coordinate, the half-size of the hull's bounding box
            // around the centre.
            foreach (Vector2 corner in footprint)
            {
                sourceOuterRadius = Vector2.Max(sourceOuterRadius, new Vector2(Mathf.Abs(corner.x), Mathf.Abs(corner.y)));
            }
            // Ellipse semi-axes for the grass edge, with more grass along Z; hull half-size (10,
            // 8) and grass width 5 give (15.75, 15.75).
            Vector2 grassOuterRadius = sourceOuterRadius + new Vector2(grassWidth * 1.15f, grassWidth * 1.55f);
            // Slope reach of at least 32 cells; with a cell of 1 and a largest half-size of 20 it
            // is max(32, 48) = 48.
            float robustOuterRadius = Mathf.Max(32f * _cellSize, Mathf.Max(sourceOuterRadius.x, sourceOuterRadius.y) * 2.4f);

            List<float> angles = SampleAngles(walkwayBoundary, footprint, boardHalf);
            _angles = angles;
            int segments = angles.Count;
            // Two walkway rings: the footprint boundary and the walkway edge.
            var walkwayVertices = new Vector3[segments * 2];
            var grassVertices = new Vector3[segments * (GrassRows + 3)];
            // Rows 1 to 4 take these fractions between walkway edge and grass outer edge; rows 5
            // to 8 take grassLevels beyond the outer edge.
            var walkwayRowLevels = new[] { 0f, 0.18f, 0.42f, 0.7f, 1f };
            var grassLevels = new[] { 0.18f, 0.42f, 0.7f, 1f };
            for (int angle = 0; angle < segments; angle++)
            {
                float theta = angles[angle];
                var direction = new Vector2(Mathf.Cos(theta), Mathf.Sin(theta));
                Vector3 Point(float distance, float height) =>
                    new Vector3(center.x + direction.x * distance, height, center.y + direction.y * distance);

                // Shrunk by 1% of a cell so the innermost ring stays just inside the board edge.
                float inner = RectangleRadius(boardHalf - Vector2.one * (_cellSize * 0.01f), direction);
                float edge = HullRadius(walkwayBoundary, direction);
                // Organic widening without an artificial elevation jump against the architecture.
                edge += walkwayWidth * (0.38f + 0.15f * Mathf.Sin(theta + 0.7f) + 0.1f * Mathf.Sin(3f * theta + 1.4f));
                // Polar radius of the ellipse in this direction; direction (1, 0) gives exactly
                // the X semi-axis.
                float ellipseRadius = 1f / Mathf.Sqrt(
                    direction.x * direction.x / (grassOuterRadius.x * grassOuterRadius.x) +
                    direction.y * direction.y / (grassOuterRadius.y * grassOuterRadius.y));
                // Three sines shift the grass edge by up to 0.78 grass widths.
                float variation = grassWidth * (0.42f * Mathf.Sin(theta + 0.55f) +
                                                0.25f * Mathf.Sin(3f * theta + 1.7f) +
                                                0.11f * Mathf.Cos(5f * theta - 0.4f));
                // Soft maximum of the two candidate edges; equal values of 20 with softness 1 give
                // 20.5, while far-apart values give about the larger one.
                float outer = SmoothMaximum(edge + grassWidth * 0.65f, ellipseRadius + variation, grassWidth * 0.25f);
                // Slope reach varies between about 0.74 and 1.22 times the base radius around the
                // stadium.
                float slopeRange = robustOuterRadius * (0.98f + 0.16f * Mathf.Sin(theta + 2.4f)
                    + 0.08f * Mathf.Sin(3f * theta + 0.1f));
                // Only 8% of the terrain amplitude at the walkway edge keeps it nearly level
                // against the architecture.
                float edgeTerrain = amplitude * 0.08f * TerrainField(direction * (edge / _cellSize));
                // Footprint boundary on this ray; HullRadius gives 0 if no edge is hit.
                float groundBoundary = HullRadius(footprint, direction);
                walkwayVertices[angle] = Point(groundBoundary, groundY);
                walkwayVertices[segments + angle] = Point(edge, groundY + edgeTerrain);
                grassVertices[angle] = Point(inner, groundY);
                grassVertices[segments + angle] = walkwayVertices[angle];
                grassVertices[2 * segments + angle] = walkwayVertices[segments + angle];
                // Wall foot ring: outside the walkway edge by wallOffset and one wall height below
                // the walkway top.
                grassVertices[3 * segments + angle] = Point(edge + wallOffset, walkwayTopY - wallHeight + 0.015f * _cellSize);
                for (int row = 1; row < GrassRows; row++)
                {
                    float progress;
                    float width;
                    if (row < walkwayRowLevels.Length)
                    {
                        progress = walkwayRowLevels[row];
                        // The jitter term is zero at progress 0 and 1, so it bends rows without
                        // moving the ends.
                        progress += 0.055f * Mathf.Sin(progress * Mathf.PI) * Mathf.Sin(2f * theta + row * 1.9f);
                        width = Mathf.Lerp(edge, outer, progress);
                    }
                    else
                    {
                        progress = grassLevels[row - walkwayRowLevels.Length];
                        progress += 0.04f * Mathf.Sin(progress * Mathf.PI) * Mathf.Sin(3f * theta + row * 1.3f);
                        // Row 8 reaches outer + slopeRange, the farthest grass ring.
                        width = outer + slopeRange * progress;
                    }
                    float distance = width - edge;
                    Vector2 unit = direction * (width / _cellSize);
                    float terrain = amplitude * TerrainField(unit);
                    // Zero at the walkway edge and one from 1.5 cells out, fading from the nearly
                    // flat edge height to full terrain.
                    float flatten = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(distance / (1.5f * _cellSize)));
                    float swellCrest = grassWidth * (0.6f + 0.22f * Mathf.Sin(theta + 1.2f) + 0.12f * Mathf.Sin(4f * theta + 0.9f));
                    // No drop until the row passes the swell crest, about 0.6 grass widths out.
                    float swell = Mathf.Max(0f, distance - swellCrest);
                    // Grows roughly with the square near the crest and about linearly (0.06 ×
                    // excess) far out; grass width 5 and excess 7.5 give 0.06 × 56.25 / 15 =
                    // 0.225.
                    swell = 0.06f * swell * swell / (swell + grassWidth * 1.5f);
                    // One at the walkway edge and zero from max(grassWidth, 4 × wallHeight) out;
                    // it moves near rows outward by wallOffset and down by wallHeight so they
                    // continue from the wall foot.
                    float retainingBlend = 1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(distance /
                        Mathf.Max(grassWidth, wallHeight * 4f)));
                    grassVertices[(row + 3) * segments + angle] =
                        Point(width + wallOffset * retainingBlend, groundY + Mathf.Lerp(edgeTerrain, terrain, flatten) - swell - wallHeight * retainingBlend);
                }
            }

            Transform ground = transform.Find(GroundRootName);
            if (ground == null)
            {
                ground = new GameObject(GroundRootName).transform;
                ground.SetParent(transform, false);
            }
            // Vertices are computed in world coordinates, so the root is reset to the world origin
            // and orientation.
            ground.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            ground.localScale = Vector3.one;
            // Two rings give a single band, so nothing is skipped.
            UpdateMesh(ref _walkwayMesh, "StadiumGround_Walkway", walkwayVertices, segments, -1);
            var walkwayUv2 = new Vector2[walkwayVertices.Length];
            // Inner-ring uv2 stays zero and the outer ring holds the walkway width at that angle,
            // so interpolated uv2.x grows across the path.
            for (int angle = 0; angle < segments; angle++)
            {
                walkwayUv2[segments + angle] = new Vector2(Vector3.Distance(walkwayVertices[angle], walkwayVertices[segments + angle]), 0f);
            }
            _walkwayMesh.uv2 = walkwayUv2;
            UpdateMesh(ref _grassMesh, "StadiumGround_Grass", grassVertices, segments, 1);
            // Stored so ConnectPanorama can reuse these rings; the mesh it extended has just been
            // replaced.
            _nearGrassVertices = grassVertices;
            OuterRadius = 0f;
            // Only the last ring is checked, as it is the outermost.
            for (int angle = grassVertices.Length - segments; angle < grassVertices.Length; angle++)
            {
                OuterRadius = Mathf.Max(OuterRadius, (new Vector2(grassVertices[angle].x, grassVertices[angle].z) - center).magnitude);
            }

            // The default walkway material is created once and rescaled on each build, since the
            // cell size may change.
            if (_walkwayMaterial == null && _defaultWalkwayMaterial == null)
            {
                _defaultWalkwayMaterial = StadiumPathSurface.Create(_cellSize, false);
            }
            StadiumPathSurface.SetScale(_defaultWalkwayMaterial, _cellSize);
            if (_grassMaterial == null && _defaultGrassMaterial == null)
            {
                // Uses the painterly ground shader when it loads, otherwise a matte lit material
                // of the same base colour.
                var painterly = Resources.Load<Shader>("Shaders/StadiumGround");
                _defaultGrassMaterial = painterly != null ? new Material(painterly) : Matte("StadiumGround_SoftGrass", new Color(0.34f, 0.51f, 0.25f));
                _defaultGrassMaterial.name = "StadiumGround_SoftGrass";
                _defaultGrassMaterial.SetColor("_BaseColor", new Color(0.34f, 0.51f, 0.25f));
            }
            Material grass = _grassMaterial != null ? _grassMaterial : _defaultGrassMaterial;
            // Only the default grass material gets the texture; assigned materials are left as
            // they are.
            ConfigureGrassTexture(grass);

            SetSurface(ground, "Walkway", _walkwayMesh, _walkwayMaterial != null ? _walkwayMaterial : _defaultWalkwayMaterial);
            SetSurface(ground, "Grass", _grassMesh, grass);
            // The gravel shoulder and the lawn belong to one material family. Keeping
            // separate colours differ at the seam and make the walk-way look detached.
            StadiumPathSurface.MatchGrass(_defaultWalkwayMaterial, grass);

            // The wall follows the walkway rings, starting at the walkway top and sinking one wall
            // height.
            StadiumRetainingWall.Build(ref _wallMesh, walkwayVertices, center, walkwayTopY, wallHeight,
                wallOffset, _cellSize, _wallTiling, null, false);
            // Stone materials are made once and reused on later builds.
            if (_wallMaterial == null)
            {
                _wallMaterial = StoneMaterial("StadiumStoneBlocks");
            }
            if (_wallCapMaterial == null)
            {
                _wallCapMaterial = StoneMaterial("StadiumStoneCap");
            }
            SetSurface(ground, "RetainingWall", _wallMesh, _wallMaterial);
            var wallRenderer = ground.Find("RetainingWall").GetComponent<MeshRenderer>();
            // Block material first, cap material second.
            wallRenderer.sharedMaterials = new[] { _wallMaterial, _wallCapMaterial };
            wallRenderer.shadowCastingMode = ShadowCastingMode.On;
            if (refreshPanorama && _panorama != null) _panorama.GeneratePanorama();
            var infrastructure = GetComponent<StadiumInfrastructure>();
            // An infrastructure component is added only when both stands exist; one already
            // present is rebuilt either way.
            if (infrastructure == null && _farStand != null && _nearStand != null)
            {
                infrastructure = gameObject.AddComponent<StadiumInfrastructure>();
            }
            if (infrastructure != null) infrastructure.Rebuild(ground, _board, _groundLevel, _cellSize, _farStand, _nearStand);
        }

        /// <summary>
        /// Sets the grass texture and its tiling only on the default material with a _BaseMap;
        /// tiling 0.12 / cellSize gives 0.06 for a cell of 2.
        /// </summary>
        private void ConfigureGrassTexture(Material material)
        {
            if (material != _defaultGrassMaterial || !material.HasProperty("_BaseMap"))
            {
                return;
            }
            Texture2D texture = Resources.Load<Texture2D>(GrassTexturePath);
            if (texture == null)
            {
                return;
            }
            material.SetTexture("_BaseMap", texture);
            material.SetFloat("_GrassTiling", 0.12f / _cellSize);
            material.SetFloat("_GrassTextureStrength", 0.94f);
        }

        /// <summary>
        /// Gathers board corners and stand geometry, relative to the centre, and returns their
        /// convex hull in counter-clockwise order by a monotone chain.
        /// </summary>
        private static List<Vector2> CollectFootprint(Vector2 center, Bounds board, Transform farStand, Transform nearStand)
        {
            var points = new List<Vector2>();
            void AddBounds(Bounds bounds)
            {
                points.Add(new Vector2(bounds.min.x, bounds.min.z) - center);
                points.Add(new Vector2(bounds.max.x, bounds.min.z) - center);
                points.Add(new Vector2(bounds.max.x, bounds.max.z) - center);
                points.Add(new Vector2(bounds.min.x, bounds.max.z) - center);
            }
            void AddStand(Transform stand)
            {
                if (stand == null)
                {
                    return;
                }
                foreach (MeshFilter filter in stand.GetComponentsInChildren<MeshFilter>(true))
                {
                    Mesh mesh = filter.sharedMesh;
                    if (mesh == null)
                    {
                        continue;
                    }
                    // Vertex data of unreadable meshes cannot be read, so their world-space
                    // renderer bounds stand in.
                    if (!mesh.isReadable)
                    {
                        // Their object bounds are a cheap, tightly fitting footprint proxy.
                        var renderer = filter.GetComponent<Renderer>();
                        if (renderer != null)
                        {
                            AddBounds(renderer.bounds);
                        }
                        continue;
                    }
                    foreach (Vector3 vertex in mesh.vertices)
                    {
                        Vector3 world = filter.transform.TransformPoint(vertex);
                        points.Add(new Vector2(world.x, world.z) - center);
                    }
                }
            }

            AddBounds(board);
            AddStand(farStand);
            AddStand(nearStand);
            // The monotone chain requires points sorted by x, then y.
            points.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            var hull = new List<Vector2>();
            foreach (Vector2 point in points)
            {
                // Pops while the turn is clockwise or straight, which also drops collinear points.
                while (hull.Count >= 2 && Cross(hull[hull.Count - 1] - hull[hull.Count - 2], point - hull[hull.Count - 1]) <= 0f)
                {
                    hull.RemoveAt(hull.Count - 1);
                }
                hull.Add(point);
            }
            // The upper chain may only pop points it added itself, never the lower chain.
            int lower = hull.Count;
            for (int index = points.Count - 2; index >= 0; index--)
            {
                Vector2 point = points[index];
                while (hull.Count > lower && Cross(hull[hull.Count - 1] - hull[hull.Count - 2], point - hull[hull.Count - 1]) <= 0f)
                {
                    hull.RemoveAt(hull.Count - 1);
                }
                hull.Add(point);
            }
            // The last point added repeats the first point of the hull.
            hull.RemoveAt(hull.Count - 1);
            return hull;
        }

        /// <summary>
        /// Moves each hull vertex outward along the bisector of its two edge normals; dividing by
        /// the cosine keeps both adjacent edges exactly width away, so a right-angle corner moves
        /// 1.414 × width, with the divisor held at 0.01 or more.
        /// </summary>
        private static List<Vector2> OffsetHull(List<Vector2> hull, float width)
        {
            var walkway = new List<Vector2>(hull.Count);
            for (int index = 0; index < hull.Count; index++)
            {
                Vector2 previous = (hull[index] - hull[(index + hull.Count - 1) % hull.Count]).normalized;
                Vector2 next = (hull[(index + 1) % hull.Count] - hull[index]).normalized;
                var previousNormal = new Vector2(previous.y, -previous.x);
                var nextNormal = new Vector2(next.y, -next.x);
                Vector2 normal = (previousNormal + nextNormal).normalized;
                walkway.Add(hull[index] + normal * (width / Mathf.Max(0.01f, Vector2.Dot(normal, nextNormal))));
            }
            return walkway;
        }

        /// <summary>
        /// Distance along the ray from the origin in this direction to the first hull edge it
        /// crosses, from the two cross-product ratios; 0 when no edge is hit.
        /// </summary>
        private static float HullRadius(List<Vector2> hull, Vector2 direction)
        {
            for (int index = 0; index < hull.Count; index++)
            {
                Vector2 start = hull[index];
                Vector2 edge = hull[(index + 1) % hull.Count] - start;
                float denominator = Cross(direction, edge);
                if (Mathf.Abs(denominator) < 0.000001f)
                {
                    continue;
                }
                float distance = Cross(start, edge) / denominator;
                float along = Cross(start, direction) / denominator;
                // A small tolerance on the edge parameter keeps rays that pass exactly through a
                // vertex from missing both edges.
                if (distance > 0f && along >= -0.00001f && along <= 1.00001f)
                {
                    return distance;
                }
            }
            return 0f;
        }

        /// <summary>
        /// Distance from the centre along direction to the edge of an axis-aligned rectangle; half
        /// (10, 5) and direction (0.8, 0.6) give min(12.5, 8.33) = 8.33.
        /// </summary>
        private static float RectangleRadius(Vector2 half, Vector2 direction)
        {
            return Mathf.Min(half.x / Mathf.Max(0.000001f, Mathf.Abs(direction.x)),
                half.y / Mathf.Max(0.000001f, Mathf.Abs(direction.y)));
        }

        private static float TerrainField(Vector2 point)
        {
            // Two low-frequency layers remain visibly non-cyclical, which avoids a repeated pattern.
            float broad = Mathf.PerlinNoise(point.x * 0.075f + 19.3f, point.y * 0.075f + 47.1f);
            float local = Mathf.PerlinNoise(point.x * 0.18f + 61.7f, point.y * 0.18f + 13.4f);
            // Weighted noise is mapped to the range -1 to 1 and clamped, since Perlin noise can
            // slightly leave 0 to 1.
            return Mathf.Clamp((broad * 0.6f + local * 0.4f) * 2f - 1f, -1f, 1f);
        }

        private static float SmoothMaximum(float a, float b, float softness)
        {
            float difference = a - b;
            return (a + b + Mathf.Sqrt(difference * difference + softness * softness)) * 0.5f;
        }

        private static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        /// <summary>
        /// Returns sorted angles in 0 to 2π: the even base set plus one per walkway and footprint
        /// vertex and per board corner, so rings pass through those corners; near-duplicates within
        /// 0.00001 are removed.
        /// </summary>
        private static List<float> SampleAngles(List<Vector2> walkway, List<Vector2> footprint, Vector2 boardHalf)
        {
            var angles = new List<float>(BaseSegments + walkway.Count + footprint.Count + 4);
            for (int index = 0; index < BaseSegments; index++)
            {
                angles.Add(index * Mathf.PI * 2f / BaseSegments);
            }
            foreach (Vector2 point in walkway)
            {
                AddAngle(point);
            }
            foreach (Vector2 point in footprint)
            {
                AddAngle(point);
            }
            for (int xSign = -1; xSign <= 1; xSign += 2)
            {
                for (int ySign = -1; ySign <= 1; ySign += 2)
                {
                    AddAngle(new Vector2(xSign * boardHalf.x, ySign * boardHalf.y));
                }
            }
            angles.Sort();
            for (int index = angles.Count - 1; index > 0; index--)
            {
                if (angles[index] - angles[index - 1] < 0.00001f)
                {
                    angles.RemoveAt(index);
                }
            }
            return angles;
            void AddAngle(Vector2 point) => angles.Add(Mathf.Repeat(Mathf.Atan2(point.y, point.x), Mathf.PI * 2f));
        }

        /// <summary>
        /// Joins consecutive rings of segments vertices into quads, wrapping at the last angle,
        /// alternating the diagonal in a checkerboard; skipBand leaves one band open and shrinks
        /// the triangle array to match, and UVs are planar world XZ.
        /// </summary>
        private static void UpdateMesh(ref Mesh mesh, string name, Vector3[] vertices, int segments, int skipBand = -1)
        {
            if (mesh == null)
            {
                mesh = new Mesh { name = name };
            }
            else
            {
                mesh.Clear();
            }
            // vertices.Length must be a whole number of rings; 12 rings give 11 bands.
            int bands = vertices.Length / segments - 1;
            var triangles = new int[(bands - (skipBand >= 0 ? 1 : 0)) * segments * 6];
            var uv = new Vector2[vertices.Length];
            int index;
            for (int vertex = 0; vertex < vertices.Length; vertex++)
            {
                uv[vertex] = new Vector2(vertices[vertex].x, vertices[vertex].z);
            }
            index = 0;
            for (int band = 0; band < bands; band++)
            {
                for (int angle = 0; angle < segments; angle++)
                {
                    if (band == skipBand)
                    {
                        continue;
                    }
                    int p = band * segments + angle;
                    int r = band * segments + (angle + 1) % segments;
                    int pn = p + segments;
                    int rn = r + segments;
                    if ((band + angle) % 2 == 0)
                    {
                        triangles[index++] = p; triangles[index++] = r; triangles[index++] = pn;
                        triangles[index++] = r; triangles[index++] = rn; triangles[index++] = pn;
                    }
                    else
                    {
                        triangles[index++] = p; triangles[index++] = r; triangles[index++] = rn;
                        triangles[index++] = p; triangles[index++] = rn; triangles[index++] = pn;
                    }
                }
            }

            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
        }

        /// <summary>
        /// Releases only the objects this component created.
        /// </summary>
        private void OnDestroy()
        {
            Release(_wallMesh);
            Release(_wallMaterial);
            Release(_wallCapMaterial);
            Release(_walkwayMesh);
            Release(_grassMesh);
            Release(_defaultWalkwayMaterial);
            Release(_defaultGrassMaterial);
        }

        /// <summary>
        /// Destroy is deferred in play mode; in edit mode DestroyImmediate is used instead.
        /// </summary>
        private static void Release(UnityEngine.Object value)
        {
            if (value == null)
            {
                return;
            }
            if (Application.isPlaying)
            {
                Destroy(value);
            }
            else
            {
                DestroyImmediate(value);
            }
        }

        /// <summary>
        /// Finds or creates a child with a mesh filter and renderer and sets mesh and material;
        /// shadow casting is off here, and the wall turns it back on afterwards.
        /// </summary>
        private static void SetSurface(Transform root, string name, Mesh mesh, Material material)
        {
            Transform surface = root.Find(name);
            if (surface == null)
            {
                surface = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer)).transform;
                surface.SetParent(root, false);
            }
            surface.localPosition = Vector3.zero;
            surface.localRotation = Quaternion.identity;
            surface.localScale = Vector3.one;
            surface.GetComponent<MeshFilter>().sharedMesh = mesh;
            var renderer = surface.GetComponent<MeshRenderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = true;
        }

        private static Material Matte(string name, Color color)
        {
            var material = MaterialFactory.Lit(color);
            material.name = name;
            // The smoothness is set only when the shader exposes it.
            if (material.HasProperty("_Smoothness")) material.SetFloat("_Smoothness", 0.03f);
            return material;
        }

        private static Material StoneMaterial(string textureName)
        {
            Texture2D texture = Resources.Load<Texture2D>("Textures/Materials/" + textureName);
            Material material = MaterialFactory.TexturedLit(StadiumRetainingWall.StoneTint, texture, Vector2.one);
            material.name = textureName;
            material.SetFloat("_Smoothness", 0.06f);
            material.SetFloat("_Metallic", 0f);
            return material;
        }

        /// <summary>
        /// Same ranges as the field attributes.
        /// </summary>
        private void ClampSettings()
        {
            _walkwayWidth = Mathf.Max(0.1f, _walkwayWidth);
            _grassWidth = Mathf.Max(0.5f, _grassWidth);
            _terrainAmplitude = Mathf.Clamp(_terrainAmplitude, 0f, 0.3f);
            _wallHeight = Mathf.Clamp(_wallHeight, 0.2f, 1.2f);
            _wallTiling = Mathf.Clamp(_wallTiling, 0.25f, 3f);
        }

        /// <summary>
        /// Only clamps values; geometry changes need Rebuild Ground or a new Rebuild call.
        /// </summary>
        private void OnValidate() => ClampSettings();
    }
}
