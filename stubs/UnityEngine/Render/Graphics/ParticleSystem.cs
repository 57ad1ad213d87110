// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>
    /// A particle emitter kept as settings (the module structs write through to this system) and
    /// a playing/emitting state. No particles are simulated.
    /// </summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed partial class ParticleSystem : Component
    {
        internal readonly Settings m_Settings = new Settings();

        public MainModule main
        {
            get { return new MainModule(m_Settings); }
        }

        public EmissionModule emission
        {
            get { return new EmissionModule(m_Settings); }
        }

        public ShapeModule shape
        {
            get { return new ShapeModule(m_Settings); }
        }

        public ColorOverLifetimeModule colorOverLifetime
        {
            get { return new ColorOverLifetimeModule(m_Settings); }
        }

        public SizeOverLifetimeModule sizeOverLifetime
        {
            get { return new SizeOverLifetimeModule(m_Settings); }
        }

        public NoiseModule noise
        {
            get { return new NoiseModule(m_Settings); }
        }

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

        /// <summary>Every module's values, shared by the module structs.</summary>
        internal sealed class Settings
        {
            public bool Loop = true;
            public bool PlayOnAwake = true;
            public ParticleSystemSimulationSpace SimulationSpace;
            public ParticleSystemScalingMode ScalingMode = ParticleSystemScalingMode.Local;
            public MinMaxCurve StartLifetime = 5f;
            public MinMaxCurve StartSpeed = 5f;
            public MinMaxCurve StartSize = 1f;
            public MinMaxCurve StartRotation = 0f;
            public MinMaxGradient StartColor = Color.white;
            public int MaxParticles = 1000;
            public MinMaxCurve RateOverTime = 10f;
            public ParticleSystemShapeType ShapeType = ParticleSystemShapeType.Cone;
            public float ShapeRadius = 1f;
            public Vector3 ShapeScale = Vector3.one;
            public bool ColorOverLifetimeEnabled;
            public MinMaxGradient ColorOverLifetime = Color.white;
            public bool SizeOverLifetimeEnabled;
            public MinMaxCurve SizeOverLifetime = 1f;
            public bool NoiseEnabled;
            public MinMaxCurve NoiseStrength = 1f;
            public float NoiseFrequency = 0.5f;
            public MinMaxCurve NoiseScrollSpeed = 0f;
        }
    }
}
