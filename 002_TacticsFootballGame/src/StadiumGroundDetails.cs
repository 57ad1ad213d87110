using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Scatters small meadow details (tufts, flowers, pebbles from one atlas) on the grass just
    /// beyond the outer edge of the walkway and along the edges of the access paths. Each detail
    /// is two crossed upright quads; the placement is deterministic and keeps clear of the
    /// board, the paving, the stands, the trees and the other infrastructure.
    /// </summary>
    internal sealed class StadiumGroundDetails
    {
        /// <summary>The atlas holds 4 by 2 detail pictures, read left to right, bottom row first.</summary>
        private const int AtlasColumns = 4;
        private const int AtlasRows = 2;

        private readonly float _cell;
        private readonly Bounds _board;
        private readonly Func<Vector3, float> _height;
        private readonly StadiumPathNetwork _paths;
        private readonly List<Bounds> _blocked = new List<Bounds>();
        private readonly List<Vector3> _placed = new List<Vector3>();
        private readonly List<Vector3> _vertices = new List<Vector3>();
        private readonly List<Vector2> _uv = new List<Vector2>();
        private readonly List<int> _triangles = new List<int>();

        public StadiumGroundDetails(float cell, Bounds board, Func<Vector3, float> height, StadiumPathNetwork paths)
        {
            _cell = cell;
            _board = board;
            _height = height;
            _paths = paths;
        }

        public Mesh Build(Mesh walkway, Transform paths, Transform trees, Transform far, Transform near, Transform root)
        {
            Block(far);
            Block(near);
            Block(trees);
            // Railings, stairs and the service bay block too; the path mesh and earlier details
            // cover the whole area and are left out.
            foreach (Transform part in root)
            {
                if (part != paths && part != trees && part.name != "GroundDetails") Block(part);
            }

            // The walkway has an inner and an outer ring of equal length; the outer ring is its
            // second half. Details sit past the retaining wall, between 0.45 and 1.6 cells out.
            Vector3[] ring = walkway.vertices;
            int segments = ring.Length / 2;
            var centre = new Vector2(_board.center.x, _board.center.z);
            for (int i = 0; i < segments; i++)
            {
                uint seed = Seed(i, 1);
                if (NextFloat(ref seed) > 0.55f) continue;
                Vector3 edge = ring[segments + i];
                Vector2 outward = (new Vector2(edge.x, edge.z) - centre).normalized;
                float distance = Mathf.Lerp(0.45f, 1.6f, NextFloat(ref seed)) * _cell;
                TryPlace(new Vector2(edge.x, edge.z) + outward * distance, ref seed);
            }

            // Outline vertices of the path mesh carry 0 in their second UV channel. The paving
            // field is positive inside, so its gradient points inwards and details go the other
            // way.
            Mesh pathMesh = paths != null ? paths.GetComponent<MeshFilter>()?.sharedMesh : null;
            if (pathMesh != null)
            {
                Vector3[] points = pathMesh.vertices;
                Vector2[] edges = pathMesh.uv2;
                float step = 0.05f * _cell;
                for (int i = 0; i < points.Length && i < edges.Length; i++)
                {
                    if (edges[i].x > 0f) continue;
                    uint seed = Seed(i, 2);
                    if (NextFloat(ref seed) > 0.12f) continue;
                    var point = new Vector2(points[i].x, points[i].z);
                    var gradient = new Vector2(
                        _paths.Distance(point + Vector2.right * step) - _paths.Distance(point - Vector2.right * step),
                        _paths.Distance(point + Vector2.up * step) - _paths.Distance(point - Vector2.up * step));
                    if (gradient.sqrMagnitude < 1e-10f) continue;
                    TryPlace(point - gradient.normalized * (Mathf.Lerp(0.18f, 0.5f, NextFloat(ref seed)) * _cell), ref seed);
                }
            }

            var mesh = new Mesh { name = "StadiumGroundDetails" };
            if (_vertices.Count > 65535) mesh.indexFormat = IndexFormat.UInt32;
            mesh.SetVertices(_vertices);
            mesh.SetUVs(0, _uv);
            mesh.SetTriangles(_triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        private void Block(Transform part)
        {
            if (part == null) return;
            foreach (Renderer renderer in part.GetComponentsInChildren<Renderer>(true))
                _blocked.Add(renderer.bounds);
        }

        private void TryPlace(Vector2 point, ref uint seed)
        {
            var probe = new Bounds(new Vector3(point.x, 0f, point.y), Vector3.zero);
            if (StadiumPropModels.OverlapsXZ(probe, _board, 0.3f * _cell)) return;
            if (_paths.Distance(point) > -0.12f * _cell) return;
            foreach (Bounds blocked in _blocked)
                if (StadiumPropModels.OverlapsXZ(probe, blocked, 0.1f * _cell)) return;
            // At least 0.3 cells between details, so clusters never merge into a hedge.
            foreach (Vector3 other in _placed)
                if (new Vector2(other.x - point.x, other.z - point.y).sqrMagnitude < 0.09f * _cell * _cell) return;

            var foot = new Vector3(point.x, 0f, point.y);
            // Sunk by a hundredth of a cell, so the quads never float above a slope.
            foot.y = _height(foot) - 0.01f * _cell;
            _placed.Add(foot);
            float size = Mathf.Lerp(0.16f, 0.34f, NextFloat(ref seed)) * _cell;
            int sprite = Mathf.Min(AtlasColumns * AtlasRows - 1, Mathf.FloorToInt(NextFloat(ref seed) * AtlasColumns * AtlasRows));
            float yaw = NextFloat(ref seed) * Mathf.PI;
            var cellMin = new Vector2(sprite % AtlasColumns / (float)AtlasColumns, sprite / AtlasColumns / (float)AtlasRows);
            var cellMax = cellMin + new Vector2(1f / AtlasColumns, 1f / AtlasRows);
            Quad(foot, new Vector3(Mathf.Cos(yaw), 0f, Mathf.Sin(yaw)) * (size * 0.5f), size, cellMin, cellMax);
            Quad(foot, new Vector3(-Mathf.Sin(yaw), 0f, Mathf.Cos(yaw)) * (size * 0.5f), size, cellMin, cellMax);
        }

        /// <summary>An upright quad, wound both ways so it shows from either side.</summary>
        private void Quad(Vector3 foot, Vector3 half, float height, Vector2 uvMin, Vector2 uvMax)
        {
            int k = _vertices.Count;
            Vector3 up = Vector3.up * height;
            _vertices.AddRange(new[] { foot - half, foot - half + up, foot + half + up, foot + half });
            _uv.AddRange(new[] { uvMin, new Vector2(uvMin.x, uvMax.y), uvMax, new Vector2(uvMax.x, uvMin.y) });
            _triangles.AddRange(new[] { k, k + 1, k + 2, k, k + 2, k + 3, k, k + 2, k + 1, k, k + 3, k + 2 });
        }

        /// <summary>FNV-1a over the vertex index and the placement pass; zero maps to 1 for xorshift.</summary>
        private static uint Seed(int index, int pass)
        {
            unchecked
            {
                uint value = 2166136261u;
                value = (value ^ (uint)index) * 16777619u;
                value = (value ^ (uint)(pass * 7919)) * 16777619u;
                return value == 0u ? 1u : value;
            }
        }

        /// <summary>Xorshift32 step; the low 24 bits give a value in [0, 1).</summary>
        private static float NextFloat(ref uint state)
        {
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return (state & 0xFFFFFFu) / 16777216f;
        }
    }
}
