// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Scene queries over the colliders, with real geometry. There is no simulation: bodies do
    /// not move by themselves and no collision messages are sent.
    /// </summary>
    public static class Physics
    {
        /// <summary>Every layer but 2 (Ignore Raycast).</summary>
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        /// <summary>The nearest hit among the live colliders on the masked layers.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            float nearest = maxDistance;
            foreach (Collider collider in Collider.All().ToArray())
            {
                if (!collider.IsLive || (layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                float distance;
                Vector3 normal;
                if (collider.RayTest(ray, nearest, out distance, out normal))
                {
                    nearest = distance;
                    hitInfo = new RaycastHit(ray.GetPoint(distance), normal, distance, collider);
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Whether collider A placed at (positionA, rotationA) overlaps collider B placed at
        /// (positionB, rotationB), each with its own object's scale; if so, the direction to move
        /// A and how far, to leave B's deepest-touching part. A is a capsule or sphere, B a mesh.
        /// </summary>
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            Vector3 p;
            Vector3 q;
            float radius;
            Matrix4x4 placeA = Matrix4x4.TRS(positionA, rotationA, Vector3.one);
            CapsuleCollider capsule = colliderA as CapsuleCollider;
            SphereCollider sphere = colliderA as SphereCollider;
            if (capsule != null)
            {
                capsule.WorldShape(placeA, capsule.transform.lossyScale, out p, out q, out radius);
            }
            else if (sphere != null)
            {
                p = placeA.MultiplyPoint3x4(sphere.center);
                q = p;
                Vector3 s = sphere.transform.lossyScale;
                radius = sphere.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
            else
            {
                throw new NotSupportedException("ComputePenetration: collider A must be a capsule or a sphere here.");
            }
            MeshCollider mesh = colliderB as MeshCollider;
            if (mesh == null)
            {
                throw new NotSupportedException("ComputePenetration: collider B must be a mesh collider here.");
            }
            TriangleTree tree = mesh.Tree;
            if (tree == null)
            {
                return false;
            }
            // Work in B's mesh space: move the segment there; the radius is scaled back by the
            // mesh's scale only when it is uniform, as the query's shapes are here.
            Matrix4x4 placeB = Matrix4x4.TRS(positionB, rotationB, mesh.transform.lossyScale);
            Matrix4x4 toMesh = placeB.inverse;
            Vector3 lp = toMesh.MultiplyPoint3x4(p);
            Vector3 lq = toMesh.MultiplyPoint3x4(q);
            float scale = Mathf.Abs(mesh.transform.lossyScale.x);
            float localRadius = scale > 1e-6f ? radius / scale : radius;
            Vector3 reach = new Vector3(localRadius, localRadius, localRadius);
            float deepest = 0f;
            Vector3 push = Vector3.zero;
            tree.Overlapping(Vector3.Min(lp, lq) - reach, Vector3.Max(lp, lq) + reach, triangle =>
            {
                Vector3 a = tree.A(triangle);
                Vector3 b = tree.B(triangle);
                Vector3 c = tree.C(triangle);
                Vector3 onSegment;
                Vector3 onTriangle;
                float gap = PenetrationMath.SegmentTriangle(lp, lq, a, b, c, out onSegment, out onTriangle);
                float depth = localRadius - gap;
                if (depth <= deepest)
                {
                    return;
                }
                deepest = depth;
                Vector3 away = onSegment - onTriangle;
                push = gap > 1e-6f ? away / gap : Vector3.Cross(b - a, c - a).normalized;
            });
            if (deepest <= 0f)
            {
                return false;
            }
            direction = placeB.MultiplyVector(push).normalized;
            distance = deepest * scale;
            return true;
        }
    }
}
