// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>Friction and bounce settings of a collider's surface, kept as set.</summary>
    public sealed class PhysicsMaterial : Object
    {
        public PhysicsMaterial(string name)
        {
            this.name = name;
        }

        public float bounciness { get; set; }

        public float dynamicFriction { get; set; } = 0.6f;

        public float staticFriction { get; set; } = 0.6f;

        public PhysicsMaterialCombine bounceCombine { get; set; }

        public PhysicsMaterialCombine frictionCombine { get; set; }
    }
}
