// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>
    /// A physics body's settings and velocities, kept as set (nothing is simulated). position
    /// is the object's world position.
    /// </summary>
    public sealed class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;

        public float linearDamping { get; set; }

        public float angularDamping { get; set; } = 0.05f;

        public bool isKinematic { get; set; }

        public Vector3 linearVelocity { get; set; }

        public Vector3 angularVelocity { get; set; }

        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public RigidbodyInterpolation interpolation { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }
    }
}
