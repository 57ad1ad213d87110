using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Caches the enabled camera with the highest depth, rescanning only when the cached one is
    /// gone or disabled, or after Invalidate.
    /// </summary>
    internal static class ActiveViewCamera
    {
        private static Camera _camera;
        private static Camera[] _buffer;

        public static Camera Current
        {
            get
            {
                if (_camera != null && _camera.isActiveAndEnabled) return _camera;
                int count = Camera.allCamerasCount;
                if (count == 0) return null;
                // The buffer only grows, so repeated lookups do not allocate once it is large
                // enough.
                if (_buffer == null || _buffer.Length < count) _buffer = new Camera[count];
                Camera.GetAllCameras(_buffer);
                Camera selected = null;
                for (int i = 0; i < count; i++)
                {
                    Camera candidate = _buffer[i];
                    if (candidate == null || !candidate.isActiveAndEnabled) continue;
                    if (selected == null || candidate.depth > selected.depth) selected = candidate;
                }
                _camera = selected;
                return selected;
            }
        }

        public static void Invalidate() { _camera = null; }
    }

    /// <summary>
    /// Switches the **shared** crowd-figure meshes between quality levels from
    /// the active camera's projected **head-to-foot** pixel height, with
    /// hysteresis and a near-edge bias.
    /// </summary>
    public sealed class CrowdLodController : MonoBehaviour
    {
        /// <summary>Hysteresis band as a fraction of each level's threshold.</summary>
        public const float HysteresisFraction = 0.15f;

        /// <summary>
        /// Head-to-foot size from which front-row fans always get full detail.
        /// </summary>
        public const float FrontRowLegiblePixels = 60f;

        /// <summary>Seconds over which every registered figure is evaluated once.</summary>
        public const float EvaluationInterval = 0.25f;

        /// <summary>Edge margin as a fraction of the smaller viewport side.</summary>
        public const float EdgeMarginFraction = 0.05f;

        /// <summary>Wider edge margin used while a figure is already near the edge.</summary>
        public const float EdgeReleaseFraction = 0.08f;

        /// <summary>Minimum head-to-foot pixel heights of levels 0, 1 and 2.</summary>
        public static readonly float[] LevelMinPixels = { 90f, 45f, 22f };

        /// <summary>Number of levels, including the coarsest one below every threshold.</summary>
        public static readonly int LevelCount = LevelMinPixels.Length + 1;

        private readonly List<Entry> _entries = new List<Entry>();
        private int _cursor;
        /// <summary>
        /// Fractional count of evaluations owed; carrying the remainder spreads Count /
        /// EvaluationInterval evaluations per second across frames.
        /// </summary>
        private float _budget;

        public int Count => _entries.Count;

        public int CountAtLevel(int level)
        {
            int count = 0;
            foreach (Entry entry in _entries) if (entry.Level == level) count++;
            return count;
        }

        /// <summary>
        /// Registers a figure's **shared** renderers and meshes, one
        /// `Mesh[level]` array per renderer.
        /// </summary>
        public void Register(Transform anchor, SkinnedMeshRenderer[] renderers, Mesh[][] meshes, float height, bool frontRow, int initialLevel = 0)
        {
            // Each renderer needs a matching mesh-level array, and a non-positive height would
            // make every figure measure as zero pixels.
            if (anchor == null || renderers == null || meshes == null || renderers.Length == 0 || meshes.Length != renderers.Length || height <= Mathf.Epsilon) return;
            Entry entry = new Entry
            {
                Anchor = anchor,
                Renderers = renderers,
                Meshes = meshes,
                Height = height,
                FrontRow = frontRow,
                Level = Mathf.Clamp(initialLevel, 0, LevelCount - 1),
                NearEdge = false,
            };
            // Level 0 is assumed to be what the renderers already show, so only a coarser starting
            // level is applied now.
            if (entry.Level > 0) Apply(entry);
            _entries.Add(entry);
        }

        /// <summary>Drops every figure; call before rebuilding on a view change.</summary>
        public void Clear()
        {
            _entries.Clear();
            _cursor = 0;
            _budget = 0f;
            ActiveViewCamera.Invalidate();
        }

        private void LateUpdate()
        {
            if (_entries.Count == 0) return;
            Camera camera = ActiveViewCamera.Current;
            if (camera == null) return;

            // With 400 figures and 60 fps this adds about 26.7 per frame, so every figure is
            // checked once per 0.25 s.
            _budget += _entries.Count * Time.unscaledDeltaTime / EvaluationInterval;
            // The cap keeps a long frame or pause from queuing more than one full pass.
            _budget = Mathf.Min(_budget, _entries.Count);
            int evaluations = Mathf.FloorToInt(_budget);
            _budget -= evaluations;

            Rect viewport = camera.pixelRect;
            for (int i = 0; i < evaluations; i++)
            {
                if (_cursor >= _entries.Count)
                {
                    _cursor = 0;
                    ActiveViewCamera.Invalidate();
                    // The active camera may have changed: measure the next
                    // pass with the current one.
                    camera = ActiveViewCamera.Current;
                    if (camera == null) return;
                    viewport = camera.pixelRect;
                }
                Evaluate(_cursor, camera, viewport);
                _cursor++;
            }
        }

        private void Evaluate(int index, Camera camera, Rect viewport)
        {
            Entry entry = _entries[index];
            if (entry.Anchor == null) return;

            Vector3 bottom = entry.Anchor.position;
            float heightPixels;
            bool nearEdge;
            Measure(camera, viewport, bottom, bottom + Vector3.up * entry.Height, entry.NearEdge, out heightPixels, out nearEdge);

            int target = ResolveLevel(entry.Level, heightPixels, nearEdge, entry.FrontRow);
            entry.NearEdge = nearEdge;
            if (target != entry.Level)
            {
                entry.Level = target;
                Apply(entry);
            }
            // Entry is a struct, so the updated copy has to be written back.
            _entries[index] = entry;
        }

        /// <summary>
        /// Projected head-to-foot height and the near-edge flag. A figure fully
        /// behind the camera gets zero height and counts as near the edge; one
        /// that is only partly behind it gets an infinite height, so it keeps
        /// full detail.
        /// </summary>
        public static void Measure(Camera camera, Rect viewport, Vector3 bottom, Vector3 top, bool wasNearEdge, out float heightPixels, out bool nearEdge)
        {
            Vector3 bottomPoint = camera.WorldToScreenPoint(bottom);
            Vector3 topPoint = camera.WorldToScreenPoint(top);
            // Both points behind the camera means the figure is out of view; zero height drops it
            // to the coarsest level.
            if (bottomPoint.z <= 0f && topPoint.z <= 0f)
            {
                heightPixels = 0f;
                nearEdge = true;
                return;
            }
            // A straddling figure is right at the camera, where the screen distance between the
            // two projections means nothing.
            if (bottomPoint.z <= 0f || topPoint.z <= 0f)
            {
                heightPixels = float.PositiveInfinity;
                nearEdge = false;
                return;
            }
            heightPixels = Vector2.Distance(bottomPoint, topPoint);
            nearEdge = IsNearEdge(((Vector2)bottomPoint + (Vector2)topPoint) * 0.5f, viewport, wasNearEdge);
        }

        /// <summary>
        /// Whether the center lies within the viewport's edge margin; a figure
        /// already near the edge is released only beyond the wider margin.
        /// </summary>
        public static bool IsNearEdge(Vector2 center, Rect viewport, bool wasNearEdge)
        {
            // The margin is based on the smaller viewport side; on a 1920×1080 view that is 54 px
            // to enter and 86.4 px to leave.
            float margin = Mathf.Min(viewport.width, viewport.height) * (wasNearEdge ? EdgeReleaseFraction : EdgeMarginFraction);
            return center.x < viewport.xMin + margin || center.x > viewport.xMax - margin || center.y < viewport.yMin + margin || center.y > viewport.yMax - margin;
        }

        /// <summary>
        /// Threshold selection with hysteresis: moving to a finer level requires
        /// exceeding its threshold by the hysteresis fraction; dropping to a
        /// coarser one requires falling below it by the same fraction. Near the
        /// edge the result is one level coarser.
        /// </summary>
        public static int ResolveLevel(int current, float heightPixels, bool nearEdge, bool frontRow)
        {
            // Front-row fans skip the hysteresis and edge bias entirely once they reach 60 px.
            if (frontRow && heightPixels >= FrontRowLegiblePixels) return 0;

            const float climb = 1f - HysteresisFraction;
            const float descend = 1f + HysteresisFraction;
            int target = LevelMinPixels.Length;
            for (int level = 0; level < LevelMinPixels.Length; level++)
            {
                // Levels at or coarser than the current one use the lower bar, so staying costs
                // less. For a figure at level 1, keeping it needs 38.25 px, while reaching level 0
                // needs 103.5 px.
                float threshold = LevelMinPixels[level] * (current <= level ? climb : descend);
                if (heightPixels >= threshold) { target = level; break; }
            }
            // The coarsest level has no coarser step to move to.
            if (nearEdge && target < LevelMinPixels.Length) target++;
            return target;
        }

        private static void Apply(Entry entry)
        {
            for (int r = 0; r < entry.Renderers.Length; r++)
            {
                SkinnedMeshRenderer renderer = entry.Renderers[r];
                Mesh[] levels = entry.Meshes[r];
                if (renderer == null || levels == null) continue;
                // A renderer with fewer meshes than levels reuses its last mesh for the remaining
                // levels.
                Mesh mesh = levels[Mathf.Clamp(entry.Level, 0, levels.Length - 1)];
                if (mesh != null && renderer.sharedMesh != mesh) renderer.sharedMesh = mesh;
                // Levels 2 and coarser skin with one bone per vertex.
                renderer.quality = entry.Level >= 2 ? SkinQuality.Bone1 : SkinQuality.Bone2;
            }
        }

        private struct Entry
        {
            public Transform Anchor;
            public SkinnedMeshRenderer[] Renderers;
            public Mesh[][] Meshes;
            public float Height;
            public bool FrontRow;
            public int Level;
            public bool NearEdge;
        }
    }
}
