// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>The module views of a particle system: each writes through to the system's settings.</summary>
    public sealed partial class ParticleSystem
    {
        /// <summary>Lifetime, speed, size, colour and playback settings.</summary>
        public struct MainModule
        {
            private readonly Settings m_Settings;

            internal MainModule(Settings settings)
            {
                m_Settings = settings;
            }

            public bool loop
            {
                get { return m_Settings.Loop; }
                set { m_Settings.Loop = value; }
            }

            public bool playOnAwake
            {
                get { return m_Settings.PlayOnAwake; }
                set { m_Settings.PlayOnAwake = value; }
            }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get { return m_Settings.SimulationSpace; }
                set { m_Settings.SimulationSpace = value; }
            }

            public ParticleSystemScalingMode scalingMode
            {
                get { return m_Settings.ScalingMode; }
                set { m_Settings.ScalingMode = value; }
            }

            public MinMaxCurve startLifetime
            {
                get { return m_Settings.StartLifetime; }
                set { m_Settings.StartLifetime = value; }
            }

            public MinMaxCurve startSpeed
            {
                get { return m_Settings.StartSpeed; }
                set { m_Settings.StartSpeed = value; }
            }

            public MinMaxCurve startSize
            {
                get { return m_Settings.StartSize; }
                set { m_Settings.StartSize = value; }
            }

            public MinMaxCurve startRotation
            {
                get { return m_Settings.StartRotation; }
                set { m_Settings.StartRotation = value; }
            }

            public MinMaxGradient startColor
            {
                get { return m_Settings.StartColor; }
                set { m_Settings.StartColor = value; }
            }

            public int maxParticles
            {
                get { return m_Settings.MaxParticles; }
                set { m_Settings.MaxParticles = value; }
            }
        }

        /// <summary>How many particles are emitted.</summary>
        public struct EmissionModule
        {
            private readonly Settings m_Settings;

            internal EmissionModule(Settings settings)
            {
                m_Settings = settings;
            }

            public MinMaxCurve rateOverTime
            {
                get { return m_Settings.RateOverTime; }
                set { m_Settings.RateOverTime = value; }
            }
        }

        /// <summary>Where particles start.</summary>
        public struct ShapeModule
        {
            private readonly Settings m_Settings;

            internal ShapeModule(Settings settings)
            {
                m_Settings = settings;
            }

            public ParticleSystemShapeType shapeType
            {
                get { return m_Settings.ShapeType; }
                set { m_Settings.ShapeType = value; }
            }

            public float radius
            {
                get { return m_Settings.ShapeRadius; }
                set { m_Settings.ShapeRadius = value; }
            }

            public Vector3 scale
            {
                get { return m_Settings.ShapeScale; }
                set { m_Settings.ShapeScale = value; }
            }
        }

        /// <summary>Colour over each particle's life.</summary>
        public struct ColorOverLifetimeModule
        {
            private readonly Settings m_Settings;

            internal ColorOverLifetimeModule(Settings settings)
            {
                m_Settings = settings;
            }

            public bool enabled
            {
                get { return m_Settings.ColorOverLifetimeEnabled; }
                set { m_Settings.ColorOverLifetimeEnabled = value; }
            }

            public MinMaxGradient color
            {
                get { return m_Settings.ColorOverLifetime; }
                set { m_Settings.ColorOverLifetime = value; }
            }
        }

        /// <summary>Size over each particle's life.</summary>
        public struct SizeOverLifetimeModule
        {
            private readonly Settings m_Settings;

            internal SizeOverLifetimeModule(Settings settings)
            {
                m_Settings = settings;
            }

            public bool enabled
            {
                get { return m_Settings.SizeOverLifetimeEnabled; }
                set { m_Settings.SizeOverLifetimeEnabled = value; }
            }

            public MinMaxCurve size
            {
                get { return m_Settings.SizeOverLifetime; }
                set { m_Settings.SizeOverLifetime = value; }
            }
        }

        /// <summary>Turbulence added to particle motion.</summary>
        public struct NoiseModule
        {
            private readonly Settings m_Settings;

            internal NoiseModule(Settings settings)
            {
                m_Settings = settings;
            }

            public bool enabled
            {
                get { return m_Settings.NoiseEnabled; }
                set { m_Settings.NoiseEnabled = value; }
            }

            public MinMaxCurve strength
            {
                get { return m_Settings.NoiseStrength; }
                set { m_Settings.NoiseStrength = value; }
            }

            public float frequency
            {
                get { return m_Settings.NoiseFrequency; }
                set { m_Settings.NoiseFrequency = value; }
            }

            public MinMaxCurve scrollSpeed
            {
                get { return m_Settings.NoiseScrollSpeed; }
                set { m_Settings.NoiseScrollSpeed = value; }
            }
        }
    }
}
