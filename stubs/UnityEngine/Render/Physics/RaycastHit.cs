// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Where a ray met a collider.</summary>
    public struct RaycastHit
    {
        internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
        {
            this.point = point;
            this.normal = normal;
            this.distance = distance;
            this.collider = collider;
        }

        public Vector3 point { get; set; }

        public Vector3 normal { get; set; }

        public float distance { get; set; }

        public Collider collider { get; }
    }
}
