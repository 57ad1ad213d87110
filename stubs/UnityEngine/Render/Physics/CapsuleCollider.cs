// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>
    /// A capsule: a segment along the direction axis (0 = X, 1 = Y, 2 = Z) with round ends,
    /// height end to end, in the object's space.
    /// </summary>
    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        public int direction { get; set; } = 1;

        internal override bool RayTest(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            Vector3 a;
            Vector3 b;
            float r;
            WorldShape(transform.localToWorldMatrix, transform.lossyScale, out a, out b, out r);
            return RayCapsule(a, b, r, ray, maxDistance, out distance, out normal);
        }

        /// <summary>The segment ends and radius once placed by the matrix with that scale.</summary>
        internal void WorldShape(Matrix4x4 toWorld, Vector3 scale, out Vector3 a, out Vector3 b, out float r)
        {
            var axis = new Vector3(direction == 0 ? 1f : 0f, direction == 1 ? 1f : 0f, direction == 2 ? 1f : 0f);
            float axisScale = Mathf.Abs(PenetrationMath.Axis(scale, direction));
            float sideScale = Mathf.Max(Mathf.Abs(PenetrationMath.Axis(scale, (direction + 1) % 3)), Mathf.Abs(PenetrationMath.Axis(scale, (direction + 2) % 3)));
            r = radius * sideScale;
            float half = Mathf.Max(0f, height * 0.5f * axisScale - r);
            Vector3 middle = toWorld.MultiplyPoint3x4(center);
            Vector3 worldAxis = toWorld.MultiplyVector(axis).normalized;
            a = middle - worldAxis * half;
            b = middle + worldAxis * half;
        }

        /// <summary>Ray against the capsule: its side (a cylinder between the ends) and two end spheres.</summary>
        private static bool RayCapsule(Vector3 a, Vector3 b, float r, Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (PenetrationMath.SegmentPointDistance(a, b, ray.origin) < r)
            {
                return false;
            }
            float best = float.PositiveInfinity;
            Vector3 bestNormal = Vector3.zero;
            Vector3 axis = b - a;
            float length = axis.magnitude;
            if (length > 1e-6f)
            {
                Vector3 u = axis / length;
                Vector3 m = ray.origin - a;
                Vector3 dPerp = ray.direction - u * Vector3.Dot(ray.direction, u);
                Vector3 mPerp = m - u * Vector3.Dot(m, u);
                float qa = Vector3.Dot(dPerp, dPerp);
                float qb = 2f * Vector3.Dot(dPerp, mPerp);
                float qc = Vector3.Dot(mPerp, mPerp) - r * r;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float t = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
                    float along = Vector3.Dot(m + ray.direction * t, u);
                    if (t >= 0f && along >= 0f && along <= length)
                    {
                        best = t;
                        Vector3 p = ray.GetPoint(t);
                        bestNormal = (p - (a + u * along)).normalized;
                    }
                }
            }
            float sphereT;
            Vector3 sphereNormal;
            if (Collider.RaySphere(a, r, ray, maxDistance, out sphereT, out sphereNormal) && sphereT < best)
            {
                best = sphereT;
                bestNormal = sphereNormal;
            }
            if (Collider.RaySphere(b, r, ray, maxDistance, out sphereT, out sphereNormal) && sphereT < best)
            {
                best = sphereT;
                bestNormal = sphereNormal;
            }
            if (best > maxDistance)
            {
                return false;
            }
            distance = best;
            normal = bestNormal;
            return true;
        }
    }
}
