// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>
    /// A particle emitter kept as settings (its modules) and a playing/emitting state. No particles
    /// are simulated.
    /// </summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed partial class ParticleSystem : Component
    {
        public MainModule main { get; } = new MainModule();

        public EmissionModule emission { get; } = new EmissionModule();

        public ShapeModule shape { get; } = new ShapeModule();

        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();

        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();

        public NoiseModule noise { get; } = new NoiseModule();

        public bool isPlaying { get; private set; }

        /// <summary>Plays this system and, with withChildren, the systems below it.</summary>
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Affected(withChildren))
            {
                system.isPlaying = true;
            }
        }

        /// <summary>
        /// Stops emitting; StopEmittingAndClear also removes what was emitted, so the system is
        /// no longer playing. With StopEmitting it plays on until its live particles would die,
        /// which, none being simulated, is at once.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in Affected(withChildren))
            {
                system.isPlaying = false;
            }
        }

        private ParticleSystem[] Affected(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        }
    }
}
