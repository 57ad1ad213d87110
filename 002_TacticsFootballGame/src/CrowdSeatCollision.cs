/*
 * Builds a hidden world-space copy of the stand geometry for testing where a seated crowd member's
 * feet and body fit. The constructor merges every enabled, readable mesh under the sources into
 * one mesh on a MeshCollider, and adds a capsule probe as its child, both on the Ignore Raycast
 * layer. TryCandidate uses TrySupport's downward rays to check floor height and flatness at a
 * point and its neighbours, then sizes the capsule and tests it against the stand. Dispose removes
 * the object and the mesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>Detached tessellation used only as a spatial query target for crowd seat placement.</summary>
    internal sealed partial class CrowdSeatCollision : IDisposable
    {
        public CrowdSeatCollision(params Transform[] sources)
        {
            var instances = new List<CombineInstance>();
            foreach (var source in sources)
                foreach (var filter in source.GetComponentsInChildren<MeshFilter>())
                {
                    var renderer = filter.GetComponent<Renderer>();
                    var shared = filter.sharedMesh;
                    // Skips disabled renderers and meshes without CPU-readable data; each submesh
                    // becomes one entry with the world matrix baked in, so the merged mesh is in
                    // world space.
                    if (renderer == null || !renderer.enabled || shared == null || !shared.isReadable) continue;
                    for (var sub = 0; sub < shared.subMeshCount; sub++)
                        instances.Add(new CombineInstance { mesh = shared, subMeshIndex = sub,
                                                            transform = filter.transform.localToWorldMatrix });
                }

            // 32-bit indices let the merged mesh exceed 65535 vertices.
            _mesh = new Mesh { name = "CrowdSeatQueryMesh", indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
            _mesh.CombineMeshes(instances.ToArray(), mergeSubMeshes: true, useMatrices: true);
            // World-space bounds that TrySupport uses to start rays above everything.
            _bounds = _mesh.bounds;
            var root = new GameObject("CrowdSeatQueries") { hideFlags = HideFlags.HideAndDontSave };
            root.layer = 2; // Ignore Raycast layer
            _root = root;
            _stand = _root.AddComponent<MeshCollider>();
            _stand.sharedMesh = _mesh;

            var body = new GameObject("BodyProbe") { hideFlags = HideFlags.HideAndDontSave };
            body.layer = 2;
            body.transform.SetParent(_root.transform, false);
            _body = body.AddComponent<CapsuleCollider>();
        }

        /// <summary>
        /// Accepts point when the floor beneath lies from 2.5% of cellSize below rowHeight to 18%
        /// above, e.g. -0.025..+0.18 for cellSize 1, with a normal within about 18 degrees of
        /// vertical. Eight samples around it, footRadius apart on each axis, must match that height
        /// within 2.5% of cellSize and be as flat. Last, a capsule of radius 0.28 and height 1.12
        /// times height must not overlap the stand.
        /// </summary>
        private bool TryCandidate(Vector3 point, float rowHeight, float cellSize, float height, out Vector3 feet)
        {
            feet = default;
            if (!TrySupport(point, out var hit) || hit.point.y < rowHeight - cellSize * 0.025f
                || hit.point.y > rowHeight + cellSize * 0.18f || hit.normal.y < 0.95f) return false;

            point.y = hit.point.y;
            var footRadius = height * 0.1f;
            for (var dx = -1; dx <= 1; dx++)
                for (var dz = -1; dz <= 1; dz++)
                {
                    if (dx == 0 && dz == 0) continue;
                    if (!TrySupport(point + new Vector3(dx * footRadius, 0f, dz * footRadius), out var footHit)
                        || Mathf.Abs(footHit.point.y - point.y) > cellSize * 0.025f || footHit.normal.y < 0.95f)
                        return false; // hanging foot or an edge that would create a visible tilt
                }

            var skin = cellSize * 0.008f;
            _body.radius = height * 0.28f;
            _body.height = height * 1.12f;
            // Centre sits half the capsule height plus skin above the floor, so its lowest point
            // clears the floor by skin and resting on the floor never counts as overlap.
            var center = point + Vector3.up * (_body.height * 0.5f + skin);
            // Compute an actual body/stand penetration against the MeshCollider's triangles.
            if (Physics.ComputePenetration(_body, center, Quaternion.identity, _stand, Vector3.zero, Quaternion.identity,
                                            out _, out _))
                return false;
            feet = point + Vector3.up * skin;
            return true;
        }

        /// <summary>
        /// Drops a ray straight down onto the query surface from above its bounds, so the hit is
        /// the highest floor under the point. Only the stand collider is tested, because it sits on
        /// the Ignore Raycast layer.
        /// </summary>
        private bool TrySupport(Vector3 point, out RaycastHit hit)
        {
            // Starts 1 above the top of the bounds and runs 2 longer than their height, so the ray
            // ends 1 below the bottom.
            var origin = new Vector3(point.x, _bounds.max.y + 1f, point.z);
            return _stand.Raycast(new Ray(origin, Vector3.down), out hit, _bounds.size.y + 2f);
        }

        public void Dispose()
        {
            // Deactivated first because Destroy takes effect only later in the frame; outside play
            // mode DestroyImmediate is used, since Destroy is not allowed there.
            _root.SetActive(false);
            if (Application.isPlaying) { UnityEngine.Object.Destroy(_root); UnityEngine.Object.Destroy(_mesh); }
            else { UnityEngine.Object.DestroyImmediate(_root); UnityEngine.Object.DestroyImmediate(_mesh); }
        }
        private readonly GameObject _root;
        private readonly Mesh _mesh;
        private readonly MeshCollider _stand;
        private readonly CapsuleCollider _body;
        private readonly Bounds _bounds;
    }
}
