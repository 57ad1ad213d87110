/*
 * Simulates a cloth-like goal net built from spring-grid mesh panels that dent when hit and settle
 * back to rest. GoalNetDeformer collects panels, keeps the mean of their world centres for
 * distance checks, and forwards impacts and resets to each registered panel. Each GoalNetPanel
 * needs Build first, which creates its grid mesh and state arrays. ApplyImpact then adds velocity
 * to nearby free vertices and wakes the panel. Update integrates the grid in small substeps until
 * the motion dies out, then snaps the panel back to rest and puts it to sleep.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TacticsFootball.Game
{
    internal sealed class GoalNetDeformer : MonoBehaviour
    {
        private readonly List<GoalNetPanel> _panels = new();
        private Vector3 _centre;
        private int _centreSamples;

        public void Register(GoalNetPanel panel)
        {
            if (panel == null || _panels.Contains(panel)) return;
            _panels.Add(panel);
            // Incremental mean. With one earlier centre at (0,0,0) and a new one at (2,0,0), the
            // result is (0·1 + 2) / 2 = (1,0,0). A panel registered before Build has default
            // bounds, so it contributes its transform origin.
            _centre = (_centre * _centreSamples + panel.WorldCentre) / (_centreSamples + 1);
            _centreSamples++;
        }

        /// <summary>
        /// Squared distance to the averaged centre, so callers should compare it against a squared
        /// threshold.
        /// </summary>
        public float DistanceSquared(Vector3 worldPoint) => (worldPoint - _centre).sqrMagnitude;

        public void ApplyImpact(Vector3 worldPoint, Vector3 worldVelocity, float playbackSpeed = 1f)
        {
            for (var panelIndex = 0; panelIndex < _panels.Count; panelIndex++)
                _panels[panelIndex]?.ApplyImpact(worldPoint, worldVelocity, playbackSpeed);
        }

        public void ResetNow()
        {
            for (var panelIndex = 0; panelIndex < _panels.Count; panelIndex++)
                _panels[panelIndex]?.ResetNow();
        }
    }

    internal sealed class GoalNetPanel : MonoBehaviour
    {
        /// <summary>
        /// Per-unit gains for Simulate: a pull back to rest, a pull toward the neighbour average,
        /// and velocity damping. ImpactRadius and MaxDisplacement are in the panel's local units.
        /// </summary>
        internal const float SpringStrength = 34f;
        internal const float NeighbourTension = 52f;
        internal const float Damping = 8.5f;
        internal const float ImpactRadius = 0.72f;
        internal const float MaxDisplacement = 0.34f;
        /// <summary>
        /// Update puts the panel to sleep once every vertex is below both thresholds. The
        /// comparison is done on squared values.
        /// </summary>
        private const float SleepDisplacement = 0.00035f;
        private const float SleepVelocity = 0.0035f;
        /// <summary>
        /// Largest integration step. Each frame is split into substeps of at most about 11 ms,
        /// which keeps the stiff springs stable.
        /// </summary>
        private const float MaximumStep = 1f / 90f;

        private Mesh _mesh;
        private Vector3[] _rest;
        private Vector3[] _vertices;
        private Vector3[] _displacements;
        private Vector3[] _velocities;
        private Vector3[] _accelerations;
        /// <summary>
        /// True for every border vertex. These vertices never move, which pins the net to its
        /// frame.
        /// </summary>
        private bool[] _anchored;
        private int _columns;
        private int _rows;
        private bool _active;
        private float _playbackSpeed = 1f;
        private Bounds _restBounds;

        public Vector3 WorldCentre => transform.TransformPoint(_restBounds.center);

        /// <summary>
        /// Segment count is length times density, rounded up and clamped to 2..64. A 2.5 edge at
        /// density 4 gives ceil(10) = 10. A 0.1 edge gives ceil(0.4) = 1, which is raised to 2, so
        /// a free interior vertex always exists.
        /// </summary>
        internal static int SegmentCount(float length, float density) =>
            Mathf.Clamp(Mathf.CeilToInt(length * density), 2, 64);

        /// <summary>
        /// Smoothstep falloff from 1 at the hit point to 0 at the radius. For distance 0.36 and
        /// radius 0.72, normalized is 0.5, so the weight is 0.25 × 2 = 0.5. A radius of zero or
        /// less returns 0 instead of dividing.
        /// </summary>
        internal static float ImpactWeight(float distance, float radius)
        {
            if (radius <= 0f || distance >= radius) return 0f;
            var normalized = 1f - distance / radius;
            return normalized * normalized * (3f - 2f * normalized);
        }

        public void Build(
            Vector3 topLeft,
            Vector3 topRight,
            Vector3 bottomRight,
            Vector3 bottomLeft,
            float density,
            Material white,
            Material band,
            float bandMinZ,
            float bandMaxZ)
        {
            // Opposite edges are averaged because the four corners may form a non-rectangular
            // quad.
            var width = (Vector3.Distance(topLeft, topRight) + Vector3.Distance(bottomLeft, bottomRight)) * 0.5f;
            var height = (Vector3.Distance(topLeft, bottomLeft) + Vector3.Distance(topRight, bottomRight)) * 0.5f;
            _columns = SegmentCount(width, density);
            _rows = SegmentCount(height, density);
            var vertexCount = (_columns + 1) * (_rows + 1);
            _rest = new Vector3[vertexCount];
            _vertices = new Vector3[vertexCount];
            _displacements = new Vector3[vertexCount];
            _velocities = new Vector3[vertexCount];
            _accelerations = new Vector3[vertexCount];
            _anchored = new bool[vertexCount];
            var uvs = new Vector2[vertexCount];

            // Each vertex is a bilinear blend of the corners, first down the side edges by row,
            // then across by column. Indices are row-major: row * (_columns + 1) + column.
            for (var row = 0; row <= _rows; row++)
            {
                var vertical = (float)row / _rows;
                var left = Vector3.Lerp(topLeft, bottomLeft, vertical);
                var right = Vector3.Lerp(topRight, bottomRight, vertical);
                for (var column = 0; column <= _columns; column++)
                {
                    var horizontal = (float)column / _columns;
                    var index = row * (_columns + 1) + column;
                    var point = Vector3.Lerp(left, right, horizontal);
                    _rest[index] = point;
                    _vertices[index] = point;
                    // UVs scale with size times density, which is close to the segment count, so
                    // roughly one texture repeat spans one grid cell.
                    uvs[index] = new Vector2(horizontal * width * density, vertical * height * density);
                    _anchored[index] = row == 0 || row == _rows || column == 0 || column == _columns;
                }
            }

            var whiteTriangles = new List<int>((_columns * _rows) * 6);
            var bandTriangles = new List<int>(_columns * _rows * 3);
            for (var row = 0; row < _rows; row++)
            for (var column = 0; column < _columns; column++)
            {
                var topA = row * (_columns + 1) + column;
                var topB = topA + 1;
                var bottomA = (row + 1) * (_columns + 1) + column;
                var bottomB = bottomA + 1;
                // Each quad is sorted by the mean z of its four rest corners. Quads with a mean
                // inside bandMinZ..bandMaxZ (inclusive) go to the band submesh; the rest go to the
                // white submesh.
                var centreZ = (_rest[topA].z + _rest[topB].z + _rest[bottomB].z + _rest[bottomA].z) * 0.25f;
                var target = centreZ >= bandMinZ && centreZ <= bandMaxZ ? bandTriangles : whiteTriangles;
                target.Add(topA); target.Add(topB); target.Add(bottomB);
                target.Add(topA); target.Add(bottomB); target.Add(bottomA);
            }

            _mesh = new Mesh { name = "DeformableGoalNet" };
            _mesh.MarkDynamic();
            _mesh.vertices = _vertices;
            _mesh.uv = uvs;
            _mesh.subMeshCount = 2;
            _mesh.SetTriangles(whiteTriangles, 0);
            _mesh.SetTriangles(bandTriangles, 1);
            _mesh.RecalculateNormals();
            _mesh.RecalculateBounds();
            _restBounds = _mesh.bounds;
            // Expand grows the size by 0.68, which is 0.34 per side and equals MaxDisplacement.
            // These fixed bounds therefore cover any clamped vertex, so Update reassigns them
            // instead of recalculating.
            _restBounds.Expand(0.68f);
            _mesh.bounds = _restBounds;
            gameObject.AddComponent<MeshFilter>().sharedMesh = _mesh;
            var renderer = gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { white, band };
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
        }

        public void ApplyImpact(Vector3 worldPoint, Vector3 worldVelocity, float playbackSpeed)
        {
            // Does nothing before Build. It also skips near-zero velocity, which keeps the later
            // division by speed away from zero.
            if (_rest == null || worldVelocity.sqrMagnitude < 0.0001f) return;
            // Rest positions are stored in local space, so the hit point and velocity are
            // converted to local space too.
            var localPoint = transform.InverseTransformPoint(worldPoint);
            var localVelocity = transform.InverseTransformVector(worldVelocity);
            var speed = localVelocity.magnitude;
            var direction = localVelocity / speed;
            // Impulse grows with speed but stays within 0.45..1.8. Speed 10 gives 0.85, speed 2 is
            // raised to 0.45, and speed 30 is capped at 1.8.
            var strength = Mathf.Clamp(speed * 0.085f, 0.45f, 1.8f);
            var touched = false;
            for (var index = 0; index < _rest.Length; index++)
            {
                if (_anchored[index]) continue;
                var weight = ImpactWeight(Vector3.Distance(_rest[index], localPoint), ImpactRadius);
                if (weight <= 0f) continue;
                // Adds velocity rather than displacement, so repeated hits accumulate and the
                // springs form the dent over the following frames.
                _velocities[index] += direction * (strength * weight);
                touched = true;
            }

            // Only a hit that reaches a free vertex wakes the panel. Its playback speed is clamped
            // to 0.2..1, so it can slow the net but not speed it up.
            if (touched)
            {
                _playbackSpeed = Mathf.Clamp(playbackSpeed, 0.2f, 1f);
                _active = true;
            }
        }

        /// <summary>
        /// Snaps every vertex to rest, clears motion and puts the panel to sleep. Update calls this
        /// once the net has settled.
        /// </summary>
        public void ResetNow()
        {
            if (_rest == null) return;
            for (var index = 0; index < _rest.Length; index++)
            {
                _displacements[index] = Vector3.zero;
                _velocities[index] = Vector3.zero;
                _vertices[index] = _rest[index];
            }

            _mesh.vertices = _vertices;
            _mesh.RecalculateNormals();
            _mesh.bounds = _restBounds;
            _active = false;
            _playbackSpeed = 1f;
        }

        private void Update()
        {
            if (!_active || _mesh == null) return;
            // Frame time is scaled by playback speed and capped at 0.05 s. At speed 1, a 0.05 s
            // frame runs four 1/90 s steps plus one step of about 0.0056 s.
            var remaining = Mathf.Min(Time.deltaTime * _playbackSpeed, 0.05f);
            while (remaining > 0f)
            {
                var step = Mathf.Min(remaining, MaximumStep);
                Simulate(step);
                remaining -= step;
            }

            var largestDisplacement = 0f;
            var largestVelocity = 0f;
            for (var index = 0; index < _vertices.Length; index++)
            {
                _vertices[index] = _rest[index] + _displacements[index];
                largestDisplacement = Mathf.Max(largestDisplacement, _displacements[index].sqrMagnitude);
                largestVelocity = Mathf.Max(largestVelocity, _velocities[index].sqrMagnitude);
            }

            _mesh.vertices = _vertices;
            _mesh.RecalculateNormals();
            _mesh.bounds = _restBounds;
            // Once the largest squared displacement and velocity both fall below the squared
            // thresholds, the panel resets exactly to rest and stops updating until the next
            // impact.
            if (largestDisplacement < SleepDisplacement * SleepDisplacement &&
                largestVelocity < SleepVelocity * SleepVelocity) ResetNow();
        }

        private void Simulate(float deltaTime)
        {
            var width = _columns + 1;
            Array.Clear(_accelerations, 0, _accelerations.Length);
            // Interior vertices only, so index ± 1 and index ± width stay inside the grid. Border
            // accelerations keep the zero from the clear above.
            for (var row = 1; row < _rows; row++)
            for (var column = 1; column < _columns; column++)
            {
                var index = row * width + column;
                var neighbourAverage =
                    (_displacements[index - 1] + _displacements[index + 1] +
                     _displacements[index - width] + _displacements[index + width]) * 0.25f;
                // Combines three terms: a spring back to rest, tension toward the mean of the four
                // neighbours (which spreads the dent), and damping against velocity.
                _accelerations[index] =
                    -_displacements[index] * SpringStrength +
                    (neighbourAverage - _displacements[index]) * NeighbourTension -
                    _velocities[index] * Damping;
            }

            for (var index = 0; index < _displacements.Length; index++)
            {
                if (_anchored[index]) continue;
                // Velocity is updated before position (semi-implicit Euler), so the new velocity
                // moves the vertex in the same step.
                _velocities[index] += _accelerations[index] * deltaTime;
                _displacements[index] += _velocities[index] * deltaTime;
                // A vertex pushed past MaxDisplacement is clamped to that length and loses 55% of
                // its velocity. This keeps it inside the bounds set in Build.
                if (_displacements[index].sqrMagnitude > MaxDisplacement * MaxDisplacement)
                {
                    _displacements[index] = Vector3.ClampMagnitude(_displacements[index], MaxDisplacement);
                    _velocities[index] *= 0.45f;
                }
            }
        }

        private void OnDestroy()
        {
            // The mesh is created in Build. Destroy is used in play mode and DestroyImmediate in
            // edit mode, where Destroy is not allowed.
            if (_mesh == null) return;
            if (Application.isPlaying) Destroy(_mesh);
            else DestroyImmediate(_mesh);
        }
    }
}
