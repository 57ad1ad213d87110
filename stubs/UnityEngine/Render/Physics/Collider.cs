// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of the colliders. Nothing is simulated; the shapes answer ray queries with real
    /// geometry. Every collider is listed so Physics.Raycast can test the enabled ones.
    /// </summary>
    public class Collider : Component
    {
        private static readonly List<Collider> s_Colliders = new List<Collider>();

        public Collider()
        {
            s_Colliders.Add(this);
        }

        public bool enabled { get; set; } = true;

        public PhysicsMaterial sharedMaterial { get; set; }

        /// <summary>Casts the ray against this collider only (layers do not matter).</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!IsLive)
            {
                return false;
            }
            float distance;
            Vector3 normal;
            if (!RayTest(ray, maxDistance, out distance, out normal))
            {
                return false;
            }
            hitInfo = new RaycastHit(ray.GetPoint(distance), normal, distance, this);
            return true;
        }

        /// <summary>Enabled, not destroyed, and on an active object.</summary>
        internal bool IsLive
        {
            get { return this != null && enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        /// <summary>The colliders not yet destroyed, in creation order.</summary>
        internal static List<Collider> All()
        {
            s_Colliders.RemoveAll(collider => collider == null);
            return s_Colliders;
        }

        /// <summary>
        /// The nearest entry of the ray (direction normalized) within maxDistance, with the
        /// surface normal there. A ray that starts inside the shape does not hit it.
        /// </summary>
        internal virtual bool RayTest(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            // A bare Collider has no shape; the kinds below override this.
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        /// <summary>Ray against a box given in the space of the matrix: slab test in that space.</summary>
        internal static bool RayBox(Matrix4x4 boxToWorld, Bounds box, Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Matrix4x4 toBox = boxToWorld.inverse;
            Vector3 o = toBox.MultiplyPoint3x4(ray.origin);
            Vector3 d = toBox.MultiplyVector(ray.direction);
            Vector3 min = box.min;
            Vector3 max = box.max;
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int enterAxis = -1;
            float enterSign = 0f;
            for (int axis = 0; axis < 3; axis++)
            {
                float origin = PenetrationMath.Axis(o, axis);
                float direction = PenetrationMath.Axis(d, axis);
                if (Mathf.Abs(direction) < 1e-12f)
                {
                    if (origin < PenetrationMath.Axis(min, axis) || origin > PenetrationMath.Axis(max, axis))
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (PenetrationMath.Axis(min, axis) - origin) / direction;
                float t2 = (PenetrationMath.Axis(max, axis) - origin) / direction;
                float sign = -1f;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                    sign = 1f;
                }
                if (t1 > enter)
                {
                    enter = t1;
                    enterAxis = axis;
                    enterSign = sign;
                }
                exit = Mathf.Min(exit, t2);
            }
            if (enterAxis < 0 || enter > exit || enter < 0f || enter > maxDistance)
            {
                return false;
            }
            distance = enter;
            // A face normal goes back to world space through the inverse transpose.
            Vector4 row = toBox.GetRow(enterAxis);
            normal = (new Vector3(row.x, row.y, row.z) * enterSign).normalized;
            return true;
        }

        /// <summary>Ray against a world-space sphere; the nearest entry in front of the origin.</summary>
        internal static bool RaySphere(Vector3 center, float radius, Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 m = ray.origin - center;
            float b = Vector3.Dot(m, ray.direction);
            float c = Vector3.Dot(m, m) - radius * radius;
            if (c < 0f)
            {
                return false;
            }
            float discriminant = b * b - c;
            if (discriminant < 0f)
            {
                return false;
            }
            float t = -b - Mathf.Sqrt(discriminant);
            if (t < 0f || t > maxDistance)
            {
                return false;
            }
            distance = t;
            normal = (ray.GetPoint(t) - center).normalized;
            return true;
        }
    }
}
