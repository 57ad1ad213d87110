// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>A box of size around center, in the object's space (so it turns and scales with it).</summary>
    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override bool RayTest(Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            return RayBox(transform.localToWorldMatrix, new Bounds(center, size), ray, maxDistance, out distance, out normal);
        }
    }
}
