// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>A sphere around center; its radius grows with the object's largest scale.</summary>
    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        internal override bool RayTest(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            return RaySphere(transform.TransformPoint(center), WorldRadius, ray, maxDistance, out distance, out normal);
        }
    }
}
