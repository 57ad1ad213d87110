using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>Seat search: the preferred point first, then nearby points, nearest first.</summary>
    internal sealed partial class CrowdSeatCollision
    {
        /// <summary>
        /// Offsets in steps along and across the row, from -4 to 4 each, ordered by distance from
        /// the preferred point; ties keep the along-row offset first.
        /// </summary>
        private static readonly Vector2Int[] SearchOffsets = BuildSearchOffsets();

        /// <summary>
        /// Finds standing room for a spectator of the given height at the preferred feet point or
        /// within 0.16 cells of it, keeping the row height. Returns false when every candidate
        /// hangs over an edge or would put the body into the stand.
        /// </summary>
        public bool TryResolve(Vector3 preferred, Vector3 rowDirection, float cellSize, float height, out Vector3 feet)
        {
            Vector3 along = new Vector3(rowDirection.x, 0f, rowDirection.z).normalized;
            Vector3 across = new Vector3(-along.z, 0f, along.x);
            float step = cellSize * 0.04f;
            foreach (Vector2Int offset in SearchOffsets)
            {
                Vector3 point = preferred + along * (offset.x * step) + across * (offset.y * step);
                // Points beside the query surface cannot have support.
                if (point.x < _bounds.min.x || point.x > _bounds.max.x || point.z < _bounds.min.z || point.z > _bounds.max.z)
                    continue;
                if (TryCandidate(point, preferred.y, cellSize, height, out feet))
                    return true;
            }
            feet = default;
            return false;
        }

        private static Vector2Int[] BuildSearchOffsets()
        {
            var offsets = new System.Collections.Generic.List<Vector2Int>(81);
            for (int x = -4; x <= 4; x++)
                for (int y = -4; y <= 4; y++)
                    offsets.Add(new Vector2Int(x, y));
            // A stable sort by squared length, then by how far across the row the point moves.
            offsets.Sort((a, b) =>
            {
                int order = (a.x * a.x + a.y * a.y).CompareTo(b.x * b.x + b.y * b.y);
                if (order != 0) return order;
                order = System.Math.Abs(a.y).CompareTo(System.Math.Abs(b.y));
                if (order != 0) return order;
                order = a.x.CompareTo(b.x);
                return order != 0 ? order : a.y.CompareTo(b.y);
            });
            return offsets.ToArray();
        }
    }
}
