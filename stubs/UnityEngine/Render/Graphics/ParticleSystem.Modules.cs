// Stand-in for the Unity engine (not the engine's code): written from the game's calls so the game runs headless.
namespace UnityEngine
{
    /// <summary>The module views of a particle system: each is the system's own, so a copy writes through.</summary>
    public sealed partial class ParticleSystem
    {
        /// <summary>Lifetime, speed, size, colour and playback settings.</summary>
        public sealed class MainModule
        {
            public bool loop { get; set; } = true;
            public bool playOnAwake { get; set; } = true;
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public ParticleSystemScalingMode scalingMode { get; set; } = ParticleSystemScalingMode.Local;
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public MinMaxCurve startRotation { get; set; } = 0f;
            public MinMaxGradient startColor { get; set; } = Color.white;
            public int maxParticles { get; set; } = 1000;
        }

        /// <summary>How many particles are emitted.</summary>
        public sealed class EmissionModule
        {
            public MinMaxCurve rateOverTime { get; set; } = 10f;
        }

        /// <summary>Where particles start.</summary>
        public sealed class ShapeModule
        {
            public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
            public float radius { get; set; } = 1f;
            public Vector3 scale { get; set; } = Vector3.one;
        }

        /// <summary>Colour over each particle's life.</summary>
        public sealed class ColorOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxGradient color { get; set; } = Color.white;
        }

        /// <summary>Size over each particle's life.</summary>
        public sealed class SizeOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve size { get; set; } = 1f;
        }

        /// <summary>Turbulence added to particle motion.</summary>
        public sealed class NoiseModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve strength { get; set; } = 1f;
            public float frequency { get; set; } = 0.5f;
            public MinMaxCurve scrollSpeed { get; set; } = 0f;
        }
    }
}
